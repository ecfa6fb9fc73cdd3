/*
 * Reads or writes a binary save file with one sequence of calls: each Serialize overload writes
 * its value when a writer exists and otherwise reads into the ref argument, so a single Serialize
 * method per game object serves both directions. References to SerializableObject instances are
 * stored as indices into a shared object table. On save, objects join the table when first
 * referenced, and Close writes their bodies, appends a table of type names and patches the header
 * offsets. On load, the constructor reads that type table first and creates every object. It then
 * deserializes each one in table order, so any index can resolve. Victory conditions use a
 * separate table with their bodies written inline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Serializer
{
    /// <summary>
    /// Its single value is passed to Activator.CreateInstance during load, so each saved type must
    /// have a constructor taking this enum.
    /// </summary>
    public enum LoadConstructor { LoadConstructor };

    internal interface SerializableObject
    {
        void Serialize(Serializer serializer);
    }

    private const string fileMagic = "TransportIncSaveFile";

    /// <summary>
    /// Written into every new save; loading accepts versions from minVersion through currentVersion
    /// inclusive, so 24 and 41 pass and 23 and 42 are rejected.
    /// </summary>
    private const int currentVersion = 41;
    private const int minVersion = 24;

    internal enum SerializationType { Save, Load }

    private readonly Stream stream;
    private readonly BinaryWriter writer;
    private readonly BinaryReader reader;
    /// <summary>
    /// Each reference is written as an index into this list. On save the order is order of first
    /// reference; on load the order comes from the type table at the end of the file.
    /// </summary>
    private readonly List<SerializableObject> objects = new List<SerializableObject>();
    /// <summary>
    /// Indexed the same way as objects, but a condition's body is written at its first reference
    /// rather than in Close.
    /// </summary>
    private readonly List<VictoryCondition> victoryConditions = new List<VictoryCondition>();
    /// <summary>
    /// Offset of the two placeholder longs (object-body start and end) that Close overwrites.
    /// </summary>
    private readonly long headerPosition;
    private readonly int version;

    public bool IsLoading { get { return reader != null; } }
    public int Version { get { return version; } }

    public static string SavePath => Application.persistentDataPath + "/saves";

    /// <summary>
    /// Checks only the magic string and version of a file at the given path, not a path under
    /// SavePath. Opening happens outside the try, so a missing file still throws to the caller.
    /// Read errors inside the try return false.
    /// </summary>
    public static bool CheckSaveVersion(string filename)
    {
        var stream = File.OpenRead(filename);
        var reader = new BinaryReader(stream);

        int saveVersion;
        try
        {
            if (reader.ReadString() != fileMagic)
            {
                stream.Close();
                return false;
            }
            saveVersion = reader.ReadInt32();
        }
        catch (Exception)
        {
            stream.Close();
            return false;
        }
        stream.Close();

        if (saveVersion < minVersion || saveVersion > currentVersion)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Saving creates the saves directory if needed, creates a new file, or opens an existing one
    /// for writing.
    /// </summary>
    private static Stream CreateStream(string filename, SerializationType type)
    {
        string path = SavePath + "/" + filename;
        if (type == SerializationType.Save)
        {
            Directory.CreateDirectory(SavePath);
            if (!File.Exists(path))
                return File.Create(path);
            return File.OpenWrite(path);
        }
        return File.OpenRead(path);
    }

    internal Serializer(string filename, SerializationType type) : this(CreateStream(filename, type), type)
    { }

    internal Serializer(Stream stream, SerializationType type)
    {
        this.stream = stream;

        // File layout after a save: magic, version, start and end offsets, caller data, object
        // bodies from start to end, then the object count and type names.
        if (type == SerializationType.Save)
        {
            writer = new BinaryWriter(stream);
            writer.Write(fileMagic);
            writer.Write(currentVersion);
            headerPosition = stream.Position;
            writer.Write((long)0);
            writer.Write((long)0);
            version = currentVersion;
        }
        else
        {
            reader = new BinaryReader(stream);
            if (reader.ReadString() != fileMagic)
                throw new IOException("Wrong file type");
            version = reader.ReadInt32();
            if (version < minVersion || version > currentVersion)
                throw new IOException("Unsupported version");
            // start and end bound the object bodies written by Close; end is also where the type
            // table begins.
            long start = reader.ReadInt64();
            long end = reader.ReadInt64();
            // The caller's own data follows the header, so the stream returns here after the
            // object table is loaded.
            long returnPoint = stream.Position;
            stream.Seek(end, SeekOrigin.Begin);
            int serializableCount = ReadCount();
            for (int i = 0; i < serializableCount; i++)
            {
                Type objType = Type.GetType(reader.ReadString());
                if (objType == null || objType.IsAbstract || !typeof(SerializableObject).IsAssignableFrom(objType))
                    throw new IOException("Unknown object type");
                // Every object is constructed before any is deserialized, so a body can refer by
                // index to an object that appears later in the table.
                SerializableObject obj = (SerializableObject)Activator.CreateInstance(objType, LoadConstructor.LoadConstructor);
                objects.Add(obj);
            }
            stream.Seek(start, SeekOrigin.Begin);
            for (int i = 0; i < serializableCount; i++)
            {
                // Runs in the same order Close wrote the bodies, which keeps the reads aligned.
                objects[i].Serialize(this);
            }
            stream.Seek(returnPoint, SeekOrigin.Begin);
        }
    }

    /// <summary>
    /// Rejects negative counts and counts larger than the bytes left; with 10 bytes remaining, 11
    /// throws and 10 passes.
    /// </summary>
    private int ReadCount()
    {
        int len = reader.ReadInt32();
        if (len < 0 || len > stream.Length - stream.Position)
            throw new IOException("Invalid length");
        return len;
    }

    /// <summary>
    /// On save, the caller must already have written all root data, because object bodies go after
    /// it. On load, this only closes the stream.
    /// </summary>
    internal void Close()
    {
        if (writer != null)
        {
            long start = stream.Position;
            // objects.Count is re-read on each pass, so objects first referenced while another is
            // serialized are appended and serialized in the same loop.
            for (int i = 0; i < objects.Count; i++)
            {
                objects[i].Serialize(this);
            }
            long end = stream.Position;
            writer.Write(objects.Count);
            for (int i = 0; i < objects.Count; i++)
            {
                // FullName matches the Type.GetType lookup in the load constructor.
                writer.Write(objects[i].GetType().FullName);
            }
            // Jumps back to the placeholders reserved in the constructor; the offset is narrowed
            // to int for BinaryWriter.Seek.
            writer.Seek((int)headerPosition, SeekOrigin.Begin);
            writer.Write(start);
            writer.Write(end);
        }
        if (stream != null)
            stream.Close();
    }

    internal void Serialize(ref bool v)
    {
        if (writer != null)
            writer.Write(v);
        else
            v = reader.ReadBoolean();
    }

    internal void Serialize(ref int v)
    {
        if (writer != null)
            writer.Write(v);
        else
            v = reader.ReadInt32();
    }

    internal void Serialize(ref long v)
    {
        if (writer != null)
            writer.Write(v);
        else
            v = reader.ReadInt64();
    }

    internal void Serialize(ref float v)
    {
        if (writer != null)
            writer.Write(v);
        else
            v = reader.ReadSingle();
    }

    internal void Serialize(ref Vector2 v)
    {
        if (writer != null)
        {
            writer.Write(v.x);
            writer.Write(v.y);
        }
        else
        {
            v.x = reader.ReadSingle();
            v.y = reader.ReadSingle();
        }
    }

    internal void Serialize(ref Vector3 v)
    {
        if (writer != null)
        {
            writer.Write(v.x);
            writer.Write(v.y);
            writer.Write(v.z);
        }
        else
        {
            v.x = reader.ReadSingle();
            v.y = reader.ReadSingle();
            v.z = reader.ReadSingle();
        }
    }

    /// <summary>
    /// A null string is written as empty, so it loads back as "" rather than null.
    /// </summary>
    internal void Serialize(ref string v)
    {
        if (writer != null)
            writer.Write(v ?? "");
        else
            v = reader.ReadString();
    }

    /// <summary>
    /// A null array is written as length 0 and loads back as an empty array.
    /// </summary>
    internal void Serialize(ref byte[] data)
    {
        if (writer != null)
        {
            writer.Write(data?.Length ?? 0);
            if (data != null)
                writer.Write(data);
        }
        else
        {
            int len = ReadCount();
            data = new byte[len];
            reader.Read(data, 0, len);
        }
    }

    /// <summary>
    /// Enums in this file are stored as their int value, so reordering enum members changes what
    /// older saves load as.
    /// </summary>
    internal void Serialize(ref TravelType v)
    {
        if (writer != null)
            writer.Write((int)v);
        else
            v = (TravelType)reader.ReadInt32();
    }

    /// <summary>
    /// Stored as the index in the vehicle list, so saves depend on that list's order. A null or
    /// unlisted vehicle writes -1, and any negative index loads as null.
    /// </summary>
    internal void Serialize(ref VehicleType v)
    {
        if (writer != null)
        {
            for (int i = 0; i < GameData.Data.Vehicles.Vehicles.Length; i++)
            {
                if (GameData.Data.Vehicles.Vehicles[i] == v)
                {
                    writer.Write(i);
                    return;
                }
            }
            writer.Write(-1);
        }
        else
        {
            int index = reader.ReadInt32();
            if (index >= GameData.Data.Vehicles.Vehicles.Length)
                throw new IOException("Invalid vehicle index");
            v = index >= 0 ? GameData.Data.Vehicles.Vehicles[index] : null;
        }
    }

    /// <summary>
    /// Tags are stored by name and resolved again through the tag data on load.
    /// </summary>
    internal void Serialize(ref TagData v)
    {
        if (writer != null)
            writer.Write(GameData.Data.Tags.GetName(v));
        else
        {
            string name = reader.ReadString();
            v = GameData.Data.Tags.GetTag(name);
        }
    }

    /// <summary>
    /// Five fixed data objects are written under their own names with set index 0. Any other event
    /// is written as the name and set index from Events.GetNameIndex.
    /// </summary>
    internal void Serialize(ref BaseEventData v)
    {
        if (writer != null)
        {
            if (v == GameData.Data.BusDrivers)
            {
                writer.Write("BusDrivers");
                writer.Write(0);
                return;
            }
            if (v == GameData.Data.TrainDrivers)
            {
                writer.Write("TrainDrivers");
                writer.Write(0);
                return;
            }
            if (v == GameData.Data.Pilots)
            {
                writer.Write("Pilots");
                writer.Write(0);
                return;
            }
            if (v == GameData.Data.Vehicles.VehicleBrokenData)
            {
                writer.Write("VehicleBrokenData");
                writer.Write(0);
                return;
            }
            if (v == GameData.Data.Vehicles.VehicleCrashData)
            {
                writer.Write("VehicleCrashData");
                writer.Write(0);
                return;
            }
            var (name, setIndex) = GameData.Data.Events.GetNameIndex(v);
            writer.Write(name);
            writer.Write(setIndex);
        }
        else
        {
            string name = reader.ReadString();
            // The set index is read even for the fixed names so the stream stays aligned with what
            // was written.
            int setIndex = reader.ReadInt32();
            if (name == "BusDrivers")
            {
                v = GameData.Data.BusDrivers;
                return;
            }
            if (name == "TrainDrivers")
            {
                v = GameData.Data.TrainDrivers;
                return;
            }
            if (name == "Pilots")
            {
                v = GameData.Data.Pilots;
                return;
            }
            if (name == "VehicleBrokenData")
            {
                v = GameData.Data.Vehicles.VehicleBrokenData;
                return;
            }
            if (name == "VehicleCrashData")
            {
                v = GameData.Data.Vehicles.VehicleCrashData;
                return;
            }
            v = GameData.Data.Events.GetEventData(name, setIndex);
        }
    }

    internal void Serialize(ref BaseDirtyAction v)
    {
        if (writer != null)
            writer.Write(GameData.Data.DirtyActions.GetName(v));
        else
        {
            string name = reader.ReadString();
            v = GameData.Data.DirtyActions.GetData(name);
        }
    }

    /// <summary>
    /// Roads write 0 and any other graph, including null, writes 1; on load any nonzero value
    /// yields rails.
    /// </summary>
    internal void Serialize(ref Map.Graph v)
    {
        if (writer != null)
            writer.Write((v == Map.roads) ? 0 : 1);
        else
            v = reader.ReadInt32() == 0 ? Map.roads : Map.rails;
    }

    internal void Serialize(ref Vehicle.VisualState v)
    {
        if (writer != null)
            writer.Write((int)v);
        else
            v = (Vehicle.VisualState)reader.ReadInt32();
    }

    internal void Serialize(ref Vehicle.SmileState v)
    {
        if (writer != null)
            writer.Write((int)v);
        else
            v = (Vehicle.SmileState)reader.ReadInt32();
    }

    internal void Serialize(ref GameSettings.Difficulty v)
    {
        if (writer != null)
            writer.Write((int)v);
        else
            v = (GameSettings.Difficulty)reader.ReadInt32();
    }

    internal void Serialize(ref GameSettings.Mode v)
    {
        if (writer != null)
            writer.Write((int)v);
        else
            v = (GameSettings.Mode)reader.ReadInt32();
    }

    internal void Serialize(ref Vehicle.Feedback.PassengerType v)
    {
        if (writer != null)
            writer.Write((int)v);
        else
            v = (Vehicle.Feedback.PassengerType)reader.ReadInt32();
    }

    internal void Serialize(ref Vehicle.Feedback.ItemType v)
    {
        if (writer != null)
            writer.Write((int)v);
        else
            v = (Vehicle.Feedback.ItemType)reader.ReadInt32();
    }

    internal void Serialize(ref CompoundVictoryCondition.Type v)
    {
        if (writer != null)
            writer.Write((int)v);
        else
            v = (CompoundVictoryCondition.Type)reader.ReadInt32();
    }

    /// <summary>
    /// The first time a condition is written, its new index (the current count) is followed by its
    /// class name and body. Later references write only the index, and null writes -1. For example,
    /// the first condition writes 0, its name and body, and a second reference to it writes just 0.
    /// </summary>
    internal void Serialize(ref VictoryCondition victoryCondition)
    {
        if (writer != null)
        {
            if (victoryCondition != null)
            {
                int index = victoryConditions.IndexOf(victoryCondition);
                if (index < 0)
                {
                    writer.Write(victoryConditions.Count);
                    // Type.Name is stored because ScriptableObject.CreateInstance looks the class
                    // up by name on load.
                    writer.Write(victoryCondition.GetType().Name);
                    victoryCondition.Serialize(this);
                    victoryConditions.Add(victoryCondition);
                }
                else
                {
                    writer.Write(index);
                }
            }
            else
            {
                writer.Write(-1);
            }
        }
        else
        {
            int index = reader.ReadInt32();
            if (index >= 0)
            {
                // An index already in the table is a repeat reference; any higher index means a
                // name and body follow inline.
                if (index < victoryConditions.Count)
                    victoryCondition = victoryConditions[index];
                else
                {
                    var className = reader.ReadString();
                    var victoryConditionObj = ScriptableObject.CreateInstance(className);
                    victoryCondition = (VictoryCondition)victoryConditionObj;
                    victoryCondition.Serialize(this);
                    victoryConditions.Add(victoryCondition);
                }
            }
        }
    }

    /// <summary>
    /// Only the index is written here. A new object gets the next index, so with 3 objects already
    /// present it writes 3 and becomes entry 3, and its body is written later by Close. On load the
    /// index must fall inside the table built by the constructor, and any negative value gives
    /// default.
    /// </summary>
    internal void Serialize<T>(ref T obj) where T : SerializableObject
    {
        if (writer != null)
        {
            if (obj != null)
            {
                int index = objects.IndexOf(obj);
                if (index < 0)
                {
                    writer.Write(objects.Count);
                    objects.Add(obj);
                }
                else
                {
                    writer.Write(index);
                }
            }
            else
            {
                writer.Write(-1);
            }
        }
        else
        {
            int index = reader.ReadInt32();
            if (index >= objects.Count)
                throw new IOException("Invalid object index");
            obj = index >= 0 ? (T)objects[index] : default(T);
        }
    }

    internal void Serialize<T>(ref T[] array) where T : SerializableObject
    {
        if (writer != null)
        {
            int len = array?.Length ?? 0;
            writer.Write(len);
            for (int i = 0; i < len; i++)
            {
                // Casting to SerializableObject routes each element through the reference overload
                // with T = SerializableObject.
                var v = (SerializableObject)array[i];
                Serialize(ref v);
            }
        }
        else
        {
            // A null array is written as 0 and loads back as an empty array.
            int len = ReadCount();
            array = new T[len];
            for (int i = 0; i < len; i++)
            {
                SerializableObject v = null;
                Serialize(ref v);
                array[i] = (T)v;
            }
        }
    }

    /// <summary>
    /// On load, items are appended to a list the caller passes in, so an existing list keeps its
    /// old entries ahead of the loaded ones.
    /// </summary>
    internal void Serialize<T>(ref List<T> list) where T : SerializableObject
    {
        if (writer != null)
        {
            int len = list?.Count ?? 0;
            writer.Write(len);
            for (int i = 0; i < len; i++)
            {
                var v = (SerializableObject)list[i];
                Serialize(ref v);
            }
        }
        else
        {
            int len = ReadCount();
            if (list == null)
            {
                list = new List<T>(len);
            }
            for (int i = 0; i < len; i++)
            {
                SerializableObject v = null;
                Serialize(ref v);
                list.Add((T)v);
            }
        }
    }

    internal void Serialize<T>(ref IReadOnlyList<T> list) where T : SerializableObject
    {
        if (writer != null)
        {
            int len = list?.Count ?? 0;
            writer.Write(len);
            for (int i = 0; i < len; i++)
            {
                var v = (SerializableObject)list[i];
                Serialize(ref v);
            }
        }
        else
        {
            // The count is read without ReadCount; zero or a negative count leaves a new empty
            // list.
            int len = reader.ReadInt32();
            var datas = new List<T>();
            list = datas;
            if (len > 0)
            {
                for (int i = 0; i < len; i++)
                {
                    SerializableObject v = null;
                    Serialize(ref v);
                    datas.Add((T)v);
                }
            }
        }
    }

    internal delegate void SerializationFunc<T>(ref T value);

    internal delegate void SerializationFuncDict<K, V>(ref K key, ref V value);

    /// <summary>
    /// Each element is written or read by the caller's func. On save, func receives a copy of the
    /// element, so its changes do not reach the list. On load, items are appended to an existing
    /// list as in the reference-list overload.
    /// </summary>
    internal void SerializeList<T>(ref List<T> list, SerializationFunc<T> func)
    {
        if (writer != null)
        {
            int len = list?.Count ?? 0;
            writer.Write(len);
            for (int i = 0; i < len; i++)
            {
                T item = list[i];
                func(ref item);
            }
        }
        else
        {
            int len = reader.ReadInt32();
            if (list == null)
            {
                list = new List<T>();
            }
            for (int i = 0; i < len; i++)
            {
                T v = default;
                func(ref v);
                list.Add(v);
            }
        }
    }

    /// <summary>
    /// Entries are written in the dictionary's enumeration order. On load, Dictionary.Add throws if
    /// func produces the same key twice.
    /// </summary>
    internal void SerializeDictionary<K, V>(ref Dictionary<K, V> dict, SerializationFuncDict<K, V> func)
    {
        if (writer != null)
        {
            int len = dict?.Count ?? 0;
            writer.Write(len);
            if (len > 0)
            {
                foreach (var item in dict)
                {
                    K key = item.Key;
                    V value = item.Value;
                    func(ref key, ref value);
                }
            }
        }
        else
        {
            int len = reader.ReadInt32();
            if (dict == null)
            {
                dict = new Dictionary<K, V>();
            }
            for (int i = 0; i < len; i++)
            {
                K key = default;
                V value = default;
                func(ref key, ref value);
                dict.Add(key, value);
            }
        }
    }

    /// <summary>
    /// Unlike SerializeList, func receives a ref to the array slot itself, so on load it fills the
    /// new array in place.
    /// </summary>
    internal void SerializeArray<T>(ref T[] array, SerializationFunc<T> func)
    {
        if (writer != null)
        {
            int len = array?.Length ?? 0;
            writer.Write(len);
            for (int i = 0; i < len; i++)
            {
                func(ref array[i]);
            }
        }
        else
        {
            int len = ReadCount();
            array = new T[len];
            for (int i = 0; i < len; i++)
            {
                func(ref array[i]);
            }
        }
    }
}
