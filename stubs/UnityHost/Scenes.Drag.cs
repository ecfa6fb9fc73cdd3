// Stand-in for the Unity host's part: what the scenes hold for these jobs beyond blank objects.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    /// The component's public handler taking the event's data: a drag handler X(DragItem.Item), or Drop(DropArea.DropEventData).
    static MethodInfo Handler<T>(Component c, string name = null) => c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
        .FirstOrDefault(m => (name == null || m.Name == name) && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(T));

    /// Each thing a player drags holds a DragItem, each place things are dropped a DropArea, on a child wired in the inspector to the handler the code names;
    /// in the scene's objects and in the prefabs their fields hold, so that each copy holds them too.
    static void Drag(string scene)
    {
        var seen = new HashSet<GameObject>();
        foreach (GameObject root in Engine.RootObjects().ToArray())
            Wire(root, seen);
    }

    static void Wire(GameObject go, HashSet<GameObject> seen)
    {
        if (!seen.Add(go))
            return;
        foreach (Component c in go.GetComponents<Component>())
        {
            MethodInfo drag = Handler<DragItem.Item>(c), drop = Handler<DropArea.DropEventData>(c, "Drop");
            if (drag != null)
                UnityEventTools.AddPersistentListener(Engine.AddFilled<DragItem>(Child(c, "DragItem", typeof(CanvasGroup))).onDragEvent,
                    (UnityAction<DragItem.Item>)drag.CreateDelegate(typeof(UnityAction<DragItem.Item>), c));
            if (drop != null)
                UnityEventTools.AddPersistentListener(Engine.AddFilled<DropArea>(Child(c, "DropArea", typeof(Image))).onDropEvent,
                    (UnityAction<DropArea.DropEventData>)drop.CreateDelegate(typeof(UnityAction<DropArea.DropEventData>), c));
            foreach (GameObject held in Held(c))
                Wire(held, seen);
        }
        foreach (Transform child in go.transform)
            Wire(child.gameObject, seen);
    }

    /// The objects a component's serialized fields hold: objects of the scene and prefabs.
    static IEnumerable<GameObject> Held(Component c)
    {
        for (System.Type t = c.GetType(); t.Assembly != typeof(Component).Assembly; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                {
                    object value = f.GetValue(c);
                    foreach (object o in value is IEnumerable list && !(value is Object) && !(value is string) ? list : new[] { value })
                    {
                        GameObject g = o as GameObject ?? (o as Component)?.gameObject;
                        if (g)
                            yield return g;
                    }
                }
    }
}
