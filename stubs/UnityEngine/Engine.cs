// Stand-in for the Unity engine (UnityEngine): the player loop (messages in Unity's order, coroutines, Destroy, Instantiate, scene loading), Time, Input, with the host's handle on them (Engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Runs a frame loop in the order of Unity's own. Each RunFrame advances Time and Input, calls
    /// Start, Update and LateUpdate by reflection, and steps coroutines. It then carries out
    /// deferred destroys and opens any requested scene. While a scene is built or a copy is cloned,
    /// the Building scene and the suppress counter hold back Awake and OnEnable until serialized
    /// fields are filled. Flags on each MonoBehaviour keep OnEnable and OnDisable paired.
    /// </summary>
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int suppress;
        static (string name, AsyncOperation operation)? pendingScene;

        /// The scenes the host can open, by name: each builds the scene's root objects.
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

        /// Raised when a scene's objects are built and their serialized fields filled, before their Awake: what the scene itself holds beyond blank objects is set here.
        public static event Action<string> SceneFilled;

        /// Real seconds one frame stands for.
        public static float FrameTime = 1f / 30f;

        public static string PersistentDataPath = Environment.GetEnvironmentVariable("TRANSPORTINC_DATA")
            ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TransportInc");

        public static bool QuitRequested { get; internal set; }

        internal static Scene? Building { get; private set; }

        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(o => !o.destroyed).ToArray();

        public static IEnumerable<GameObject> RootObjects() => LiveObjects().Where(o => o.transform.parent == null);

        internal static void Register(GameObject go) => objects.Add(go);

        /// Adds a component the way a scene or prefab holds it: its empty serialized references filled as on scene load.
        public static T AddFilled<T>(GameObject go) where T : Component
        {
            T c = go.AddComponent<T>();
            Serialized.FillScene(c);
            return c;
        }

        public static void LoadFirstScene(string name)
        {
            SceneManager.LoadScene(name);
            LoadPendingScene();
        }

        /// <summary>
        /// Unlike Unity's player loop, no FixedUpdate, OnGUI or physics step ever runs here. A
        /// frame is only Start, Update, coroutines, LateUpdate, destroys, end-of-frame coroutines
        /// and a scene switch.
        /// </summary>
        public static void RunFrame()
        {
            Time.Advance(FrameTime);
            Input.BeginFrame();
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.isActiveAndEnabled && !mb.started)
                    CallStart(mb);
            foreach (MonoBehaviour mb in Behaviours().Where(m => m.isActiveAndEnabled && m.started).ToArray())
                if (mb.isActiveAndEnabled)
                    Call(mb, "Update");
            RunCoroutines(false);
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.isActiveAndEnabled)
                    Call(mb, "LateUpdate");
            foreach (Object o in pendingDestroys.ToArray())
            {
                pendingDestroys.Remove(o);
                DestroyNow(o);
            }
            RunCoroutines(true);
            LoadPendingScene();
        }

        static MonoBehaviour[] Behaviours() => LiveObjects().SelectMany(o => o.components).OfType<MonoBehaviour>().Where(m => !m.destroyed).ToArray();

        static void CallStart(MonoBehaviour mb)
        {
            mb.started = true;
            if (Call(mb, "Start") is IEnumerator routine)
                StartCoroutine(mb, routine);
        }

        internal static object Call(object target, string method, params object[] args)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, method), out MethodInfo info))
            {
                for (Type t = type; t != null && info == null; t = t.BaseType)
                    info = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length);
                messages[(type, method)] = info;
            }
            if (info == null)
                return null;
            try
            {
                return info.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        static void Awake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.onEnableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.onEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.onEnableCalled)
                return;
            mb.onEnableCalled = false;
            Call(mb, "OnDisable");
        }

        static IEnumerable<GameObject> Tree(GameObject go) => new[] { go }.Concat(go.transform.children.ToArray().SelectMany(c => Tree(c.gameObject)));

        static void Activate(GameObject go)
        {
            foreach (GameObject o in Tree(go).ToArray())
                if (o.activeInHierarchy)
                    foreach (MonoBehaviour mb in o.components.OfType<MonoBehaviour>().ToArray())
                        if (o.activeInHierarchy)
                            Awake(mb);
        }

        internal static void ComponentAdded(Component c)
        {
            if (suppress == 0 && Building == null && c is MonoBehaviour mb && c.gameObject.activeInHierarchy)
                Awake(mb);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            if (suppress > 0 || Building != null)
                return;
            if (nowActive)
                Activate(go);
            else
                foreach (GameObject o in Tree(go).ToArray())
                    foreach (MonoBehaviour mb in o.components.OfType<MonoBehaviour>().ToArray())
                        Disable(mb);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.awoken || !mb.gameObject.activeInHierarchy || suppress > 0)
                return;
            if (mb.enabled)
                Awake(mb);
            else
                Disable(mb);
        }

        internal static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed)
                return;
            if (obj is GameObject || obj is Component)
                pendingDestroys.Add(obj);
            else
                obj.destroyed = true;
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                foreach (GameObject o in Tree(go).Reverse().ToArray())
                    foreach (Component c in o.components.ToArray())
                        DestroyComponent(c);
                foreach (GameObject o in Tree(go).ToArray())
                    o.destroyed = true;
                go.transform.SetParent(null);
                objects.RemoveAll(o => o.destroyed);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
                obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                if (mb.awoken)
                    Call(mb, "OnDestroy");
                coroutines.RemoveAll(r => r.owner == mb);
            }
            c.destroyed = true;
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original is ScriptableObject so)
                return (Object)Serialized.Copy(so, new Dictionary<object, object>());
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            suppress++;
            GameObject copy;
            try
            {
                copy = CloneTree(source, map);
                copy.name = source.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component c)
                        Serialized.CopyFields(c, (Component)pair.Value, map);
                copy.transform.SetParent(parent, worldPositionStays);
            }
            finally
            {
                suppress--;
            }
            if (Building == null)
                Activate(copy);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, false);
            copy.tag = source.tag;
            copy.isBlank = source.isBlank;
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Skip(1))
                map[c] = copy.Add(c.GetType());
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            if (routine != null)
            {
                Step(c);
                if (!c.done)
                    coroutines.Add(c);
            }
            return c;
        }

        static void Step(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.stack.Clear();
                    break;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = current;
                c.deadline = current is WaitForSeconds w ? Time.time + w.seconds
                    : current is WaitForSecondsRealtime r ? Time.realtimeSinceStartup + r.seconds : 0f;
                return;
            }
            c.done = true;
        }

        static bool Ready(Coroutine c) => c.wait switch
        {
            WaitForSeconds _ => Time.time >= c.deadline,
            WaitForSecondsRealtime _ => Time.realtimeSinceStartup >= c.deadline,
            Coroutine other => other.done,
            AsyncOperation op => op.isDone,
            CustomYieldInstruction y => !y.keepWaiting,
            _ => true,
        };

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
                {
                    c.done = true;
                    coroutines.Remove(c);
                    continue;
                }
                if ((c.wait is WaitForEndOfFrame) != endOfFrame || !Ready(c))
                    continue;
                Step(c);
                if (c.done)
                    coroutines.Remove(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == owner && which(c)).ToArray())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        internal static AsyncOperation RequestScene(string name)
        {
            var op = new AsyncOperation();
            pendingScene = (name, op);
            return op;
        }

        static void LoadPendingScene()
        {
            if (pendingScene == null || !pendingScene.Value.operation.allowSceneActivation)
                return;
            var (name, op) = pendingScene.Value;
            pendingScene = null;
            if (!Scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            Scene old = SceneManager.GetActiveScene();
            foreach (GameObject go in RootObjects().Where(o => o.scene == old).ToArray())
                DestroyNow(go);
            pendingDestroys.RemoveAll(o => o.destroyed);
            Scene scene = SceneManager.Open(name);
            int first = objects.Count;
            Building = scene;
            try
            {
                build();
                foreach (GameObject go in objects.Skip(first).ToArray())
                    foreach (Component c in go.components.ToArray())
                        Serialized.FillScene(c);
                SceneFilled?.Invoke(name);
            }
            finally
            {
                Building = null;
            }
            foreach (GameObject go in objects.Skip(first).Where(o => o.transform.parent == null).ToArray())
                Activate(go);
            op.Complete();
        }

        /// Destroys every object and clears the loop, for a fresh start of the program in the same process.
        public static void Reset()
        {
            foreach (GameObject go in RootObjects().ToArray())
                DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            pendingScene = null;
            QuitRequested = false;
            Time.Reset();
            Input.Release();
            Resources.Clear();
            PlayerPrefs.Reload();
        }
    }

    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator Routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float deadline;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            Routine = routine;
            if (routine != null)
                stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) => seconds = time;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        /// <summary>
        /// Before completion, progress is fixed at 0.9. Unity instead reports loading progress
        /// rising from 0, and holds at 0.9 only while allowSceneActivation is false.
        /// </summary>
        public float progress => isDone ? 1f : 0.9f;
        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            isDone = true;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }

        internal static void Advance(float frame)
        {
            // realtimeSinceStartup grows by the fixed frame length rather than by wall-clock time
            // as in Unity, so WaitForSecondsRealtime counts frames. There is no timeScale either,
            // so time and realtimeSinceStartup advance by the same step.
            realtimeSinceStartup += frame;
            deltaTime = frame;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = 0f;
        }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), queued = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// The host presses these keys together during the next frame; they are released the frame after.
        public static void Press(params KeyCode[] keys) => queued.UnionWith(keys);

        internal static void BeginFrame()
        {
            held.Clear();
            down.Clear();
            held.UnionWith(queued);
            down.UnionWith(queued);
            queued.Clear();
        }

        internal static void Release()
        {
            held.Clear();
            down.Clear();
            queued.Clear();
        }
    }
}
