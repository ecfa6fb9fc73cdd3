// Stand-in for the Unity host's part: opens the main menu, runs frames and takes typed commands from standard input, one a line (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
    public static void Main()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Start();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            Console.Write(Run(line));
    }

    public static void Start()
    {
        Scenes.Register();
        Engine.LoadFirstScene("MainMenu");
        Engine.RunFrame();
    }

    /// Runs one command line and returns what it prints.
    public static string Run(string line)
    {
        string[] words = Split(line.Trim());
        if (words.Length == 0 || words[0].StartsWith("#"))
            return "";
        try
        {
            switch (words[0])
            {
                case "frames":
                    Frames(int.Parse(words[1]));
                    return "";
                case "seconds":
                    Frames((int)Math.Ceiling(float.Parse(words[1]) / Engine.FrameTime));
                    return "";
                case "key":
                    Input.Press(words[1].Split('+').Select(k => Enum.Parse<KeyCode>(k, true)).ToArray());
                    Engine.RunFrame();
                    return "";
                case "call":
                    object result = Call(Find(words[1]), words[2], words.Skip(3).ToArray());
                    Engine.RunFrame();
                    return result == null ? "" : "=> " + Describe(result) + "\n";
                case "click":
                    Click(Find(words[1]).gameObject, words.Length > 2 ? int.Parse(words[2]) : 1);
                    Engine.RunFrame();
                    return "";
                case "drag":
                    bool dropped = Drag(Find(words[1]), Find(words[2]));
                    Engine.RunFrame();
                    return dropped ? "" : "no active DropArea on " + words[2] + "\n";
                case "get":
                    return Describe(Member(Find(words[1]), words[2])) + "\n";
                case "type":
                    Type((InputField)Find("InputField@" + words[1]), words.Length > 2 ? words[2] : "");
                    Engine.RunFrame();
                    return "";
                case "find":
                    return string.Concat(Live().Where(c => c.GetType().Name == words[1]).Select(c => Path(c.transform) + "\n"));
                case "screen":
                    return Screen(words.Length > 1 ? words[1] : null);
                case "quit":
                    Application.Quit();
                    return "";
            }
            return "unknown command: " + words[0] + "\n";
        }
        catch (Exception e)
        {
            Exception inner = e is TargetInvocationException t ? t.InnerException : e;
            return "error: " + inner.GetType().Name + ": " + inner.Message + "\n";
        }
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n && !Engine.QuitRequested; i++)
            Engine.RunFrame();
    }

    static string[] Split(string line)
    {
        var words = new List<string>();
        var word = new StringBuilder();
        bool quoted = false, any = false;
        foreach (char c in line)
        {
            if (c == '"')
            {
                quoted = !quoted;
                any = true;
            }
            else if (c == ' ' && !quoted)
            {
                if (any)
                    words.Add(word.ToString());
                word.Clear();
                any = false;
            }
            else
            {
                word.Append(c);
                any = true;
            }
        }
        if (any)
            words.Add(word.ToString());
        return words.ToArray();
    }

    static IEnumerable<Component> Live() => Engine.RootObjects().SelectMany(o => o.GetComponentsInChildren<Component>()).Where(c => c.gameObject.activeInHierarchy);

    /// Type, Type@objectName or Type#index: an active component of the scene.
    public static Component Find(string spec)
    {
        string[] parts = spec.Split('@', '#');
        IEnumerable<Component> found = Live().Where(c => c.GetType().Name == parts[0] || c.GetType().FullName == parts[0]);
        if (spec.Contains('@'))
            found = found.Where(c => c.name == parts[1]);
        Component[] list = found.ToArray();
        int index = spec.Contains('#') ? int.Parse(parts[1]) : 0;
        if (index >= list.Length)
            throw new ArgumentException("no active " + spec);
        return list[index];
    }

    static object Call(object target, string method, string[] args)
    {
        MethodInfo m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .Where(x => x.Name == method && x.GetParameters().Count(p => !p.IsOptional) <= args.Length && x.GetParameters().Length >= args.Length)
            .OrderBy(x => x.GetParameters().Length).FirstOrDefault()
            ?? throw new ArgumentException(target.GetType().Name + " has no public method " + method + " taking " + args.Length + " arguments");
        ParameterInfo[] ps = m.GetParameters();
        object[] values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        return m.Invoke(target, values);
    }

    /// What a left click on the object does: pointer down, up and click to each of its handlers.
    static void Click(GameObject target, int clickCount)
    {
        // Unity's event system raycasts and lets pointer events bubble up to the nearest parent
        // with a handler, but here down, up and click go straight to the target's own components
        // only, so a click on a child whose parent holds the handler reaches nothing.
        var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = clickCount, pointerPress = target };
        foreach (IPointerDownHandler h in target.GetComponents<IPointerDownHandler>())
            h.OnPointerDown(data);
        foreach (IPointerUpHandler h in target.GetComponents<IPointerUpHandler>())
            h.OnPointerUp(data);
        foreach (IPointerClickHandler h in target.GetComponents<IPointerClickHandler>())
            h.OnPointerClick(data);
    }

    /// What a player's mouse does dragging the first component's DragItem onto the second: begin the drag, move over the second and drop it on the DropArea
    /// over it (its own or its parent's) when that shows, else on the map at the second's position, then end the drag. False when the DropArea over a window or panel is hidden.
    static bool Drag(Component source, Component target)
    {
        DragItem item = source.transform.Find("DragItem")?.GetComponent<DragItem>() ?? throw new ArgumentException(source.GetType().Name + " has no DragItem");
        Transform area = null;
        for (Transform t = target.transform; t != null && area == null; t = t.parent)
            area = t.Find("DropArea");
        bool onMap = target.GetComponentsInParent<WorldView>().Length > 0 || area == null;
        var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, dragging = true };
        // In Unity the event system raycasts at the pointer to pick what receives the drop, but
        // here the DropArea or the WorldView gets OnDrop directly, chosen by the hierarchy and not
        // by what lies under the position.
        item.OnBeginDrag(data);
        data.position = onMap ? Camera.main.WorldToScreenPoint(target.transform.position) : target.transform.position;
        item.OnDrag(data);
        bool dropped = true;
        if (area != null && area.gameObject.activeInHierarchy)
        {
            area.GetComponent<DropArea>().OnPointerEnter(data);
            area.GetComponent<DropArea>().OnDrop(data);
        }
        else if (onMap)
            UnityEngine.Object.FindObjectOfType<WorldView>().OnDrop(data);
        else
            dropped = false;
        item.OnEndDrag(data);
        return dropped;
    }

    static object Member(object target, string path)
    {
        foreach (string name in path.Split('.'))
        {
            Type t = target.GetType();
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            PropertyInfo p = t.GetProperty(name, all);
            FieldInfo f = null;
            for (Type b = t; p == null && f == null && b != null; b = b.BaseType)
                f = b.GetField(name, all | BindingFlags.DeclaredOnly);
            target = p != null ? p.GetValue(target) : f != null ? f.GetValue(target) : throw new ArgumentException(t.Name + " has no member " + name);
        }
        return target;
    }

    static object Convert(string text, Type type)
    {
        if (type == typeof(string))
            return text;
        if (type.IsEnum)
            return Enum.Parse(type, text, true);
        if (typeof(Component).IsAssignableFrom(type))
            return Find(text);
        Type underlying = Nullable.GetUnderlyingType(type);
        if (underlying != null)
            return text == "null" ? null : Convert(text, underlying);
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    static void Type(InputField field, string text)
    {
        field.Select();
        field.text = "";
        foreach (char ch in text)
        {
            // Unity's InputField falls back on its characterValidation when there is no
            // onValidateInput and stops at its characterLimit, but here, without onValidateInput,
            // every character is kept whatever those settings are.
            char c = field.onValidateInput != null ? field.onValidateInput(field.text, field.text.Length, ch) : ch;
            if (c != '\0')
                field.text += c;
        }
        // Unity raises onEndEdit when the field is submitted or loses focus, while here it is
        // invoked directly once all characters are in.
        field.onEndEdit.Invoke(field.text);
    }

    static string Describe(object value)
    {
        if (value is System.Collections.IEnumerable list && !(value is string))
            return "[" + string.Join(", ", list.Cast<object>().Select(Describe)) + "]";
        return System.Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

    /// The active objects with their texts: each active Text, InputField, Toggle and Dropdown, by its path.
    static string Screen(string under)
    {
        var sb = new StringBuilder();
        foreach (Component c in Live())
        {
            string path = Path(c.transform);
            if (under != null && !path.StartsWith(under))
                continue;
            string shown = c switch
            {
                Text t when t.text.Length > 0 => t.text.Replace("\n", " | "),
                InputField i => "[" + i.text + "]",
                Toggle g => g.isOn ? "(on)" : "(off)",
                Dropdown d => "<" + (d.value < d.options.Count ? d.options[d.value].text : "") + ">",
                _ => null,
            };
            if (shown != null)
                sb.Append(path).Append(": ").Append(shown).Append('\n');
        }
        return sb.ToString();
    }
}
