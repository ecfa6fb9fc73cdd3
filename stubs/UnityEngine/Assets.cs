// Stand-in for the Unity engine (UnityEngine): serialized fields as a scene or asset holds them, copies for Instantiate, and Resources loading the data assets shipped as JSON files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serialized
    {
        /// <summary>
        /// Filling nested plain classes and blank objects stops at five levels here, where Unity's
        /// serializer allows ten.
        /// </summary>
        const int MaxDepth = 5;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        static bool IsEngineBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(object);

        internal static FieldInfo[] Of(Type type)
        {
            if (cache.TryGetValue(type, out FieldInfo[] result))
                return result;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    // Auto-property backing fields of game types are skipped even when marked
                    // [field: SerializeField], which Unity does serialize.
                    if (f.IsLiteral || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsDefined(typeof(CompilerGeneratedAttribute)) && t.Assembly != engine)
                        continue;
                    if (t.Assembly == engine ? !(t == typeof(Transform) && f.FieldType != typeof(Vector3) && f.FieldType != typeof(Quaternion)) : (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly)
                        list.Add(f);
                }
            return cache[type] = list.ToArray();
        }

        static bool IsPlainSerializable(Type t) => t.IsClass && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && t.IsDefined(typeof(SerializableAttribute)) && !t.IsAbstract
            && !typeof(IEnumerable).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(string).Assembly;

        /// How many blank placeholders an array of art (sprites, textures, sounds) holds where the scene's art is missing.
        const int ArtCount = 10;

        static bool IsArt(Type t) => t == typeof(Sprite) || t == typeof(Texture2D) || t == typeof(AudioClip);

        static bool IsTemplateField(string name)
        {
            string n = name.ToLowerInvariant();
            return n.Contains("prototype") || n.Contains("prefab") || n.Contains("template");
        }

        internal static void FillScene(Component c) => Fill(c, c.gameObject, c.GetType().Name, 0, new HashSet<Type> { c.GetType() });

        internal static void FillAsset(object asset) => Fill(asset, null, asset.GetType().Name, 0, new HashSet<Type>());

        static void Fill(object owner, GameObject ownerObject, string ownerName, int depth, HashSet<Type> chain)
        {
            foreach (FieldInfo f in Of(owner.GetType()))
            {
                if (owner is Component && f.DeclaringType.Assembly == engine && (!f.IsPublic || !typeof(Component).IsAssignableFrom(f.FieldType)))
                    continue;
                object value = f.GetValue(owner);
                if (value is Object o ? o : value != null)
                {
                    if (IsPlainSerializable(f.FieldType) && depth < MaxDepth)
                        Fill(value, ownerObject, ownerName, depth + 1, chain);
                    continue;
                }
                // Unity leaves an unassigned object reference null, but here an empty field gets
                // whatever Make builds, such as a blank child object, placeholder art or an asset
                // loaded by name, so such fields are rarely null.
                object made = Make(f.FieldType, f.Name, ownerObject, ownerName, depth, chain);
                if (made != null)
                    f.SetValue(owner, made);
            }
        }

        static object Make(Type type, string field, GameObject ownerObject, string ownerName, int depth, HashSet<Type> chain)
        {
            if (type == typeof(string))
                return "";
            if (type.IsArray && IsArt(type.GetElementType()))
            {
                Array art = Array.CreateInstance(type.GetElementType(), ArtCount);
                for (int i = 0; i < ArtCount; i++)
                    art.SetValue(Named((Object)Activator.CreateInstance(type.GetElementType(), true), field + i), i);
                return art;
            }
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return Activator.CreateInstance(type);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return Resources.Load(ownerName + "." + field, type) ?? Resources.Load(type.Name, type);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                return Blank(type, field, ownerObject, depth, chain);
            if (typeof(Object).IsAssignableFrom(type))
                return type.IsAbstract || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null ? null : Named((Object)Activator.CreateInstance(type, true), field);
            if (IsPlainSerializable(type) && depth < MaxDepth && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object plain = Activator.CreateInstance(type, true);
                Fill(plain, ownerObject, ownerName, depth + 1, chain);
                return plain;
            }
            return null;
        }

        static Object Named(Object o, string name)
        {
            o.name = name;
            return o;
        }

        static object Blank(Type type, string field, GameObject ownerObject, int depth, HashSet<Type> chain)
        {
            if (type.IsAbstract || chain.Contains(type) || depth >= MaxDepth)
                return null;
            bool template = ownerObject == null || ownerObject.isTemplate || IsTemplateField(field);
            // Unity keeps whatever reference the scene assigned; here, while a scene is being
            // built and the owner is not a template, an empty GameObject field takes the scene
            // root whose name matches the field (a leading "ui" dropped, case ignored, so uiScore
            // finds Score), and a component field of a game type takes that component from a root
            // named after its type.
            if (!template && Engine.Building != null)
            {
                string rootName = field.StartsWith("ui") ? field.Substring(2) : field;
                GameObject[] roots = Engine.RootObjects().Where(o => o.scene == Engine.Building.Value).ToArray();
                if (type == typeof(GameObject))
                {
                    GameObject named = roots.FirstOrDefault(o => string.Equals(o.name, rootName, StringComparison.OrdinalIgnoreCase));
                    if (named != null)
                        return named;
                }
                else if (type.Assembly != engine)
                {
                    Component shared = roots.Where(o => o.name == type.Name).SelectMany(o => o.components).FirstOrDefault(c => c.GetType() == type);
                    if (shared != null)
                        return shared;
                }
            }
            var go = new GameObject(field, template) { isBlank = true };
            if (ownerObject != null && !IsTemplateField(field))
                go.transform.SetParent(ownerObject.transform, false);
            if (type == typeof(GameObject))
                return go;
            Component c = go.AddComponent(type);
            Fill(c, go, type.Name, depth + 1, new HashSet<Type>(chain) { type });
            return c;
        }

        internal static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Of(source.GetType()))
                f.SetValue(target, Map(f.GetValue(source), map));
            if (source is Behaviour b)
                ((Behaviour)target).enabled = b.enabled;
        }

        internal static object Copy(object source, Dictionary<object, object> map)
        {
            object copy = source is Object ? Activator.CreateInstance(source.GetType(), true) : RuntimeHelpers.GetUninitializedObject(source.GetType());
            if (source is Object so)
                ((Object)copy).name = so.name;
            CopyFields(source, copy, map);
            return copy;
        }

        static object Map(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object m) ? m : o;
                case string _:
                    return value;
                case Array a:
                    Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                        arr.SetValue(Map(a.GetValue(i), map), i);
                    return arr;
                case UnityEventBase e:
                    var wired = (UnityEventBase)Activator.CreateInstance(value.GetType());
                    wired.persistentCalls.AddRange(e.persistentCalls.Select(p => ((Object)Map(p.target, map), p.method)));
                    return wired;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                        copy.Add(Map(item, map));
                    return copy;
            }
            return IsPlainSerializable(value.GetType()) ? Copy(value, map) : value;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        static string Key(string path) => path.Replace('\\', '/').Trim('/');

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type type)
        {
            string key = Key(path);
            if (!loaded.TryGetValue(key, out Object asset))
            {
                string file = Path.Combine(Root, key + ".json");
                if (File.Exists(file))
                    asset = Read(file);
                else if (typeof(Sprite).IsAssignableFrom(type) || typeof(AudioClip).IsAssignableFrom(type) || typeof(Texture2D).IsAssignableFrom(type))
                {
                    string dir = Path.GetDirectoryName(Path.Combine(Root, key));
                    string art = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(key) + ".*").FirstOrDefault() : null;
                    if (art != null)
                        asset = Blank(art, type);
                }
                if (asset == null)
                    return null;
                loaded[key] = asset;
            }
            // One object is cached per path, so after Load<Texture2D>("x") a later
            // Load<Sprite>("x") gets null here, while Unity returns the sprite of a texture
            // imported as one.
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, Key(path));
            if (!Directory.Exists(dir))
                return new T[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Path.GetRelativePath(Root, f).Replace('\\', '/'))
                .Select(f => Path.GetExtension(f) == ".json" ? Load(f.Substring(0, f.Length - 5), typeof(T)) : Load(f.Substring(0, f.Length - Path.GetExtension(f).Length), typeof(T)))
                .OfType<T>().ToArray();
        }

        static Object Blank(string file, Type type)
        {
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = Path.GetFileNameWithoutExtension(file);
            return o;
        }

        internal static void Clear() => loaded.Clear();

        static Object Read(string file)
        {
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            var asset = (Object)ReadObject(doc.RootElement, typeof(Object), file);
            asset.name = Path.GetFileNameWithoutExtension(file);
            return asset;
        }

        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type t))
                return t;
            Type[] all = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.FullName.StartsWith("System") && !a.FullName.StartsWith("Microsoft"))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } }).ToArray();
            t = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name);
            return types[name] = t ?? throw new InvalidDataException("Unknown asset type " + name);
        }

        static object ReadObject(JsonElement e, Type declared, string file)
        {
            Type type = e.TryGetProperty("$type", out JsonElement typeName) ? FindType(typeName.GetString()) : declared;
            object obj = typeof(Object).IsAssignableFrom(type) ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            if (!typeof(Object).IsAssignableFrom(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                obj = Activator.CreateInstance(type, true);
            FieldInfo[] fields = Serialized.Of(type);
            foreach (JsonProperty p in e.EnumerateObject())
            {
                if (p.Name == "$type")
                    continue;
                FieldInfo f = fields.FirstOrDefault(x => x.Name == p.Name);
                // An entry with no matching serialized field stops the load with an error, whereas
                // Unity silently skips serialized data that no longer matches a field.
                if (f == null)
                    throw new InvalidDataException(file + ": " + type.Name + " has no serialized field " + p.Name);
                f.SetValue(obj, ReadValue(p.Value, f.FieldType, file));
            }
            if (obj is Object o)
            {
                o.name = type.Name;
                Serialized.FillAsset(o);
                if (o is ScriptableObject)
                    Engine.Call(o, "OnEnable");
            }
            return obj;
        }

        static object ReadValue(JsonElement e, Type type, string file)
        {
            if (e.ValueKind == JsonValueKind.Null)
                return null;
            if (type == typeof(string))
                return e.GetString();
            if (type == typeof(bool))
                return e.GetBoolean();
            if (type.IsEnum)
                return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString()) : Enum.ToObject(type, e.GetInt64());
            if (type.IsPrimitive || type == typeof(decimal))
                return Convert.ChangeType(e.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                JsonElement[] items = e.EnumerateArray().ToArray();
                Array arr = Array.CreateInstance(element, items.Length);
                for (int i = 0; i < items.Length; i++)
                    arr.SetValue(ReadValue(items[i], element, file), i);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in e.EnumerateArray())
                    list.Add(ReadValue(item, type.GetGenericArguments()[0], file));
                return list;
            }
            if (typeof(Object).IsAssignableFrom(type) && e.ValueKind == JsonValueKind.String)
                return Load(e.GetString(), type) ?? throw new InvalidDataException(file + ": no asset " + e.GetString());
            if (type.IsValueType)
            {
                object boxed = Activator.CreateInstance(type);
                foreach (JsonProperty p in e.EnumerateObject())
                {
                    FieldInfo f = type.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?? throw new InvalidDataException(file + ": " + type.Name + " has no field " + p.Name);
                    f.SetValue(boxed, ReadValue(p.Value, f.FieldType, file));
                }
                return boxed;
            }
            return ReadObject(e, type, file);
        }
    }
}
