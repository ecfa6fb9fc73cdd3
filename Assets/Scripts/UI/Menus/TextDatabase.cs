/*
 * Loads a semicolon-separated text table from StreamingAssets once into a map from text ID to one
 * translation per language, and returns texts for the current language. It also saves and restores
 * the language choice in a small versioned binary file. Load must run before Translate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class TextDatabase
{
    public enum Language { English, French, German, Polish, Russian, Spanish, Chinese, Czech, Slovak, Dutch, Portuguese, Italian }

    /// <summary>
    /// Holds one slot per Language value, indexed by the enum's integer value. It stays null until
    /// Load runs, so calling Translate earlier throws.
    /// </summary>
    static Dictionary<string, string[]> database;

    public static event Action OnCurrentLanguageChanged;
    public static Language currentLanguage;
    public static Language CurrentLanguage
    {
        get => currentLanguage;
        set
        {
            if (value == currentLanguage) return;

            currentLanguage = value;
            OnCurrentLanguageChanged?.Invoke();
        }
    }

    public static void Load()
    {
        if (database != null) return;

        database = new Dictionary<string, string[]>();

        int languages = Enum.GetValues(typeof(Language)).Length;

        string csv = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "TextDatabase.csv"));
        // The Trim below also strips a trailing '\r' from Windows line endings, and blank lines
        // then give an empty key and are skipped.
        string[] lines = csv.Split('\n');

        foreach (string line in lines)
        {
            string[] values = line.Trim().Split(';');

            if (values.Length == 0) continue;

            string key = values[0];

            if (key.Length == 0) continue;

            string[] texts = new string[languages];

            // Columns after the key fill the slots in enum order. With 12 languages,
            // "menu.play;Play;Jouer" copies two texts, and the next loop sets slots 2 to 11 to "".
            // Columns beyond the last language are dropped.
            for (int i=0, l=Mathf.Min(values.Length - 1, languages); i<l; i++)
                texts[i] = values[i + 1];

            for (int i = values.Length - 1, l = languages; i < l; i++)
                texts[i] = "";

            // A repeated key makes Add throw, and the exception leaves Load.
            database.Add(key, texts);
        }
    }

    public static string Translate(string textID)
    {
        if (database.TryGetValue(textID, out string[] texts))
            return texts[(int)currentLanguage].Replace("\\n", "\n");

        return "!!!" + textID + "!!!";
    }

    public static void SaveCurrentLanguage()
    {
        string savePath = Serializer.SavePath + "/Language.lng";

        try
        {
            Directory.CreateDirectory(Serializer.SavePath);
            FileStream file = File.Exists(savePath) ? File.OpenWrite(savePath) : File.Create(savePath);

            BinaryWriter writer = new BinaryWriter(file);
            // The file holds an Int32 format version 0 followed by the enum name as a
            // length-prefixed string, which LoadCurrentLanguage reads back in the same order.
            writer.Write(0); // version
            writer.Write(currentLanguage.ToString());

            file.Close();
        }
        catch(Exception)
        {
        }
    }

    public static bool LoadCurrentLanguage()
    {
        string savePath = Serializer.SavePath + "/Language.lng";

        try
        {
            FileStream file = File.OpenRead(savePath);

            BinaryReader reader = new BinaryReader(file);
            int version = reader.ReadInt32();

            if (version < 0 || version > 0)
            {
                file.Close();
                return false;
            }

            string language = reader.ReadString();
            bool success = false;

            if (Enum.TryParse(language, out Language lang))
            {
                // This assigns the field rather than the property, so no change event fires. An
                // unknown name returns false and leaves the language as it was.
                currentLanguage = lang;
                success = true;
            }

            file.Close();
            return success;
        }
        catch(Exception)
        {
            return false;
        }
    }
}
