// The commands a person (or a file piped in) gives the start: load, click, type, call, wait, show
// and quit, one a line; they reach the game as Unity's input and inspector-wired calls would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using ChartsAndGraphs3D;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public static class Commands
{
    /// <summary>
    /// Shared by Frame and Wait. lastFrame starts at 0, so the first Frame measures from when the
    /// clock started and is capped like any other.
    /// </summary>
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static double lastFrame;

    /// <summary>One frame with the real time since the last one (times speed).</summary>
    public static void Frame(float speed = 1f)
    {
        double now = clock.Elapsed.TotalSeconds;
        // A long gap, such as waiting for the next console line, moves the game on by at most 0.1
        // s. For example, 2.5 s since the last frame gives dt 0.1, which becomes 0.2 at speed 2.
        float dt = (float)Math.Min(now - lastFrame, 0.1);
        lastFrame = now;
        EngineHost.Frame(dt * speed);
    }

    /// <summary>Lets the frames run for the given game seconds.</summary>
    public static void Wait(double seconds, float speed = 1f)
    {
        // The deadline is in real seconds, which is game seconds divided by speed. At speed 2,
        // wait 3 ends after 1.5 real seconds, and each frame gives the game twice its real time.
        double end = clock.Elapsed.TotalSeconds + seconds / speed;
        while (clock.Elapsed.TotalSeconds < end)
        {
            Thread.Sleep(15);
            Frame(speed);
        }
    }

    /// <summary>Runs one command line; false after quit.</summary>
    public static bool Run(string line)
    {
        // Splits at the first space only, so the rest keeps its spaces: "type name Ann Lee" gives
        // "type" and "name Ann Lee". A blank line gives an empty word, which does nothing.
        string[] parts = line.Trim().Split(new[] { ' ' }, 2);
        string rest = parts.Length > 1 ? parts[1].Trim() : "";
        try
        {
            switch (parts[0])
            {
                case "": break;
                case "load": SceneManager.LoadSceneAsync(rest); Frame(); break;
                case "click": Click(rest); break;
                case "type": Type(rest); break;
                case "call": Call(rest); break;
                // The invariant culture makes "0.5" read the same under any locale. A bad number
                // throws, and the catch below logs it.
                case "wait": Wait(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); break;
                case "show": Console.Write(Show()); break;
                case "quit": return false;
                default: Debug.Log("unknown command: " + parts[0]); break;
            }
        }
        catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); }
        return true;
    }

    static IEnumerable<string> Texts(GameObject go) =>
        go.GetComponentsInChildren<Text>().Select(t => t.text).Concat(go.GetComponentsInChildren<TMP_Text>().Select(t => t.text));

    static void Click(string name)
    {
        // Only active objects are searched. The first interactable button wins if its object name,
        // or any of its trimmed texts, equals the argument exactly.
        Button bt = UnityEngine.Object.FindObjectsOfType<Button>()
            .FirstOrDefault(b => b.interactable && (b.name == name || Texts(b.gameObject).Any(t => t.Trim() == name)));
        if (bt == null) { Debug.Log("no active button " + name); return; }
        bt.onClick.Invoke();
    }

    static void Type(string rest)
    {
        // The first word names the field and the rest, spaces included, is the text. With no text
        // the field is emptied. onEndEdit is then fired by hand, as if typing had ended.
        string[] parts = rest.Split(new[] { ' ' }, 2);
        InputField field = UnityEngine.Object.FindObjectsOfType<InputField>().FirstOrDefault(f => f.name == parts[0]);
        if (field == null) { Debug.Log("no active input field " + parts[0]); return; }
        field.text = parts.Length > 1 ? parts[1] : "";
        field.onEndEdit.Invoke(field.text);
    }

    /// <summary>Calls METHOD on the components of the active object OBJECT, as SendMessage does; arguments are
    /// given after it ("quoted" when they hold spaces), a callback argument logs what it is handed, and a
    /// coroutine is started on its component.</summary>
    static void Call(string rest)
    {
        // A quoted run becomes one word without its quotes; anything else splits on whitespace.
        // Board Say "good job" 3 gives Board, Say, good job and 3. An empty rest leaves no words,
        // and words[0] then throws.
        List<string> words = Regex.Matches(rest, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToList();
        GameObject go = GameObject.Find(words[0]);
        if (go == null) { Debug.Log("no active object " + words[0]); return; }
        List<string> args = words.Skip(2).ToList();
        foreach (Component c in go.GetComponents<Component>())
            foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == words[1]))
            {
                ParameterInfo[] ps = m.GetParameters();
                List<ParameterInfo> plain = ps.Where(p => !typeof(Delegate).IsAssignableFrom(p.ParameterType)).ToList();
                // A method with one plain parameter gets all arguments joined by spaces, so Say
                // hello there passes "hello there".
                if (plain.Count == 1 && args.Count > 1) args = new List<string> { string.Join(" ", args) };
                if (plain.Count != args.Count) continue;
                int next = 0;
                // Delegate parameters get a logging callback and use no argument. The others take
                // the arguments in order, converted with the invariant culture, so "3" becomes an
                // int 3. A failed conversion throws after the method was chosen, so no other
                // method is tried.
                object[] values = ps.Select(p => typeof(Delegate).IsAssignableFrom(p.ParameterType)
                    ? Logger(p.ParameterType, m.Name)
                    : Convert.ChangeType(args[next++], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                object result = m.Invoke(c, values);
                if (result is IEnumerator routine) ((MonoBehaviour)c).StartCoroutine(routine);
                else if (m.ReturnType != typeof(void)) Debug.Log(m.Name + " -> " + Describe(result));
                return;
            }
        Debug.Log("no method " + words[1] + " on " + words[0]);
    }

    static Delegate Logger(System.Type type, string method)
    {
        // Builds a delegate of the requested type that boxes each argument into an object array
        // for LogResult. For Action<int,string> this acts as (a, b) => LogResult(name, new
        // object[] { a, b }).
        ParameterExpression[] ps = type.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
        Expression body = Expression.Call(typeof(Commands).GetMethod(nameof(LogResult)), Expression.Constant(method),
            Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object)))));
        return Expression.Lambda(type, body, ps).Compile();
    }

    /// <summary>
    /// Must stay public, because Logger finds it with GetMethod by name alone, which sees only
    /// public methods.
    /// </summary>
    public static void LogResult(string method, object[] args) => Debug.Log(method + " -> " + string.Join(", ", args.Select(Describe)));

    static string Describe(object value)
    {
        switch (value)
        {
            case null: return "null";
            case Firebase.Database.DataSnapshot snap: return JsonConvert.SerializeObject(snap.Value);
            case System.Data.DataTable dt: return dt.Rows.Count + " rows";
            default: return value.ToString();
        }
    }

    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

    /// <summary>Every active text and input field, the charts, timers and tracked objects, and the active panels.</summary>
    public static string Show()
    {
        var sb = new System.Text.StringBuilder();
        // Only components on active objects are found, so texts in hidden panels are left out.
        foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>())
        {
            string value;
            switch (c)
            {
                case Text t: value = t.text; break;
                case TMP_Text t: value = t.text; break;
                case InputField f: value = f.text; break;
                case Toggle tg: value = tg.isOn ? "on" : "off"; break;
                case LineChart lc: value = lc.StaticValues.Count + " values: " + string.Join(" ", lc.StaticValues); break;
                case ValueDisplay vd: value = vd.Value.ToString(); break;
                case CircularTimer ct: value = string.Format("{0:F1}/{1:F1}s{2}", ct.elapsed, ct.duration, ct.isRunning ? " running" : ""); break;
                default: continue;
            }
            // "\r" is removed first so that "a\r\nb" prints as "a | b", keeping each component on
            // one line.
            sb.AppendLine(Path(c.transform) + ": " + value.Replace("\r", "").Replace("\n", " | "));
        }
        // The != null test uses Unity's overloaded equality, so tracked objects destroyed since
        // the scene was built are skipped.
        foreach (GameObject go in Scenes.Tracked.Where(g => g != null))
            sb.AppendLine("position " + go.name + ": " + go.transform.position + " rotation " + go.transform.localRotation);
        sb.AppendLine("panels: " + string.Join(", ", Scenes.Panels.Where(p => p != null && p.activeInHierarchy).Select(p => p.name)));
        return sb.ToString();
    }
}
