/*
 * Replaces this object's Text with TextDatabase's translation of textID on start and on every
 * language change; an empty textID leaves the text untouched.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class AutoTranslate : MonoBehaviour
{
    [SerializeField]
    private string textID;
    public string TextID { get { return textID; } }

    void Start()
    {
        Translate();
        TextDatabase.OnCurrentLanguageChanged += Translate;
    }

    void OnDestroy()
    {
        TextDatabase.OnCurrentLanguageChanged -= Translate;
    }

    void Translate()
    {
        if (textID.Length > 0)
        {
            GetComponent<Text>().text = TextDatabase.Translate(textID);
        }
    }
}
