// Stand-in for the Unity engine (UnityEngine): the object model (Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform, ScriptableObject), with only the members the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        readonly int instanceId = nextId++;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value ?? ""; }

        public int GetInstanceID() => instanceId;

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
                return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => instanceId;

        public override string ToString() => name + " (" + GetType().Name + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, true);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, true);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Engine.Clone(original, parent, worldPositionStays);

        /// <summary>
        /// The rotation argument is ignored in this stub; Unity sets the copy's rotation too.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            T copy = (T)Engine.Clone(original, parent, true);
            Transform t = copy is GameObject g ? g.transform : (copy as Component)?.transform;
            if (t != null)
                t.position = position;
            return copy;
        }

        public static void Destroy(Object obj) => Engine.Destroy(obj);

        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
                go.transform.root.gameObject.scene = Scene.DontDestroyOnLoad;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>
        /// Only components are searched, so asking for GameObject yields an empty array here,
        /// unlike Unity.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.LiveObjects().Where(o => o.activeInHierarchy)
            .SelectMany(o => o.components).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isTemplate;
        internal bool isBlank;
        internal Scene rootScene;
        bool isActive = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            rootScene = Engine.Building ?? SceneManager.GetActiveScene();
            Engine.Register(this);
            // Every object gets a RectTransform here, where Unity gives a plain Transform.
            Add(typeof(RectTransform));
            foreach (Type t in components)
                AddComponent(t);
        }

        internal GameObject(string name, bool template)
        {
            this.name = name;
            isTemplate = template;
            if (!template)
            {
                rootScene = Engine.Building ?? SceneManager.GetActiveScene();
                Engine.Register(this);
            }
            Add(typeof(RectTransform));
        }

        public Transform transform => (Transform)components[0];

        public Scene scene
        {
            get => transform.parent == null ? rootScene : transform.root.gameObject.rootScene;
            internal set => transform.root.gameObject.rootScene = value;
        }

        /// <summary>
        /// Any string is accepted here; Unity throws when the tag is not defined.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => isActive;

        public bool active { get => activeInHierarchy; set => SetActive(value); }

        public bool activeInHierarchy => isActive && !destroyed && (transform.parent == null ? !isTemplate : transform.parent.gameObject.activeInHierarchy);

        public GameObject gameObject => this;

        internal Component Add(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return transform;
            Component c = Add(type);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)) ?? Materialize(type);

        /// A blank object stands for what the scene's object held: asked for an engine component it lacks, it gets a blank one.
        Component Materialize(Type type)
        {
            if (!isBlank || type.IsAbstract || type.Assembly != typeof(GameObject).Assembly || !typeof(Component).IsAssignableFrom(type))
                return null;
            Component c = AddComponent(type);
            Serialized.FillScene(c);
            return c;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
            return component != null;
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T found = GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
            return found != null ? found : (T)(object)Materialize(typeof(T));
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(transform, result, includeInactive);
            return result.ToArray();
        }

        static void Collect<T>(Transform t, List<T> result, bool includeInactive)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy && !t.gameObject.isTemplate)
                return;
            if (!includeInactive && !t.gameObject.activeSelf)
                return;
            result.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t.children.ToArray())
                Collect(child, result, includeInactive);
        }

        /// <summary>
        /// Inactive objects up the chain are included here; Unity's parameterless overload skips
        /// them.
        /// </summary>
        public T[] GetComponentsInParent<T>()
        {
            var result = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                result.AddRange(t.gameObject.GetComponents<T>());
            return result.ToArray();
        }

        public void SetActive(bool value)
        {
            if (isActive == value)
                return;
            bool was = activeInHierarchy;
            isActive = value;
            if (was != activeInHierarchy)
                Engine.HierarchyActiveChanged(this, !was);
        }

    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public Component GetComponent(Type type) => gameObject.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T[] GetComponentsInParent<T>() => gameObject.GetComponentsInParent<T>();
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnableCalled;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);

        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.Routine == routine);

    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>
        /// A name matching no type makes First throw here, where Unity logs an error and returns
        /// null.
        /// </summary>
        public static ScriptableObject CreateInstance(string className) => CreateInstance(AppDomain.CurrentDomain.GetAssemblies()
            .Select(a => a.GetType(className)).First(t => t != null));

        /// <summary>
        /// Only OnEnable is called here; Unity calls Awake first.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = type.Name;
            Engine.Call(so, "OnEnable");
            return so;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        /// <summary>
        /// Parent rotation is ignored; Unity's rotation is the world rotation.
        /// </summary>
        public Quaternion rotation { get => localRotation; set => localRotation = value; }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        /// <summary>
        /// Rotation is ignored here and in InverseTransformPoint and worldToLocalMatrix, unlike
        /// Unity.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, d = p - position;
            return new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Vector3 s = lossyScale, inv = new Vector3(1f / s.x, 1f / s.y, 1f / s.z);
                return Matrix4x4.TRS(-Vector3.Scale(position, inv), Quaternion.identity, inv);
            }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>
        /// Moves along world axes; Unity's default moves along local axes.
        /// </summary>
        public void Translate(Vector3 translation) => position += translation;

        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        /// <summary>
        /// Only world position is kept here; Unity also keeps world rotation and scale.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform)
                return;
            Vector3 world = position;
            bool was = gameObject.activeInHierarchy;
            Scene scene = gameObject.scene;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            gameObject.rootScene = scene;
            if (worldPositionStays)
                position = world;
            if (was != gameObject.activeInHierarchy)
                Engine.HierarchyActiveChanged(gameObject, !was);
        }

        /// <summary>
        /// A root object is left unmoved here; Unity reorders it among the scene's roots.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null)
                return;
            parentTransform.children.Remove(this);
            parentTransform.children.Insert(Math.Clamp(index, 0, parentTransform.children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
                if (t == other)
                    return true;
            return false;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>
        /// Anchors are ignored, so this matches Unity only when anchorMin equals anchorMax.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }
}
