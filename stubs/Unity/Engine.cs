// Stand-in for the Unity engine's player loop: scenes, messages (Awake, OnEnable, Start, Update),
// coroutines, time, the console, PlayerPrefs and Application. The host program registers scenes and
// runs frames through EngineHost; Unity itself is not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> toDestroy = new List<Object>();
        static string pendingScene;
        static AsyncOperation pendingLoad;
        internal static bool loading;

        public static string ActiveScene { get; private set; } = "";

        /// <summary>Registers the code that builds a scene; LoadSceneAsync builds it at the next frame.</summary>
        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Keeps the object out of the scene, as a prefab asset is: it gets no messages and can be instantiated.</summary>
        public static GameObject AsPrefab(GameObject go)
        {
            RemoveRoot(go);
            go.isAsset = true;
            return go;
        }

        internal static AsyncOperation RequestScene(string name)
        {
            pendingScene = name;
            return pendingLoad = new AsyncOperation();
        }

        public static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out Action build)) { Debug.LogError("Scene '" + name + "' couldn't be loaded: it is not registered."); return; }
            foreach (GameObject root in roots.ToList()) DestroyNow(root);
            roots.Clear();
            ActiveScene = name;
            loading = true;
            try { build(); }
            finally { loading = false; }
            foreach (GameObject root in roots.ToList())
                if (root.activeInHierarchy) Enable(root);
        }

        /// <summary>Runs one frame: a pending scene load, Start, Update, coroutines, then destruction.</summary>
        public static void Frame(float deltaTime)
        {
            if (pendingScene != null)
            {
                string name = pendingScene;
                AsyncOperation op = pendingLoad;
                pendingScene = null;
                LoadScene(name);
                op.isDone = true;
            }
            // deltaTime and unscaledDeltaTime are always equal, because this stub has no time
            // scale like Unity's Time.timeScale.
            Time.deltaTime = Time.unscaledDeltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            List<MonoBehaviour> live = AllObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in live)
            {
                if (b.started || b.destroyed || !b.gameObject.activeInHierarchy) continue;
                b.started = true;
                Message(b, "Start");
            }
            foreach (MonoBehaviour b in live)
                if (!b.destroyed && b.gameObject.activeInHierarchy) Message(b, "Update");
            foreach (Coroutine c in coroutines.ToList()) c.Step();
            coroutines.RemoveAll(c => c.done);
            foreach (Object o in toDestroy.ToList()) DestroyNow(o);
            toDestroy.Clear();
        }

        internal static IEnumerable<GameObject> AllObjects() => roots.ToList().SelectMany(r => r.Subtree());

        internal static void AddRoot(GameObject go) { if (!go.isAsset && !roots.Contains(go)) roots.Add(go); }
        internal static void RemoveRoot(GameObject go) => roots.Remove(go);

        internal static void MarkDestroy(Object o) { if (o != null && !toDestroy.Contains(o)) toDestroy.Add(o); }

        /// <summary>
        /// Destroying here only unlinks objects and marks them and their components destroyed;
        /// OnDisable and OnDestroy are never sent, unlike Unity, which calls both before an object
        /// goes away.
        /// </summary>
        static void DestroyNow(Object o)
        {
            if (o is Component c)
            {
                c.gameObject?.components.Remove(c);
                c.destroyed = true;
                return;
            }
            var go = (GameObject)o;
            if (go.destroyed) return;
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            else RemoveRoot(go);
            foreach (GameObject g in go.Subtree().ToList())
            {
                g.destroyed = true;
                foreach (Component comp in g.components) comp.destroyed = true;
            }
        }

        /// <summary>Awake (once) and OnEnable for every active component under the object.</summary>
        internal static void Enable(GameObject go)
        {
            foreach (GameObject g in go.Subtree().ToList())
                if (g.activeInHierarchy)
                    foreach (Component c in g.components.ToList()) Wake(c);
        }

        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour b)) return;
            if (!b.awoken) { b.awoken = true; Message(b, "Awake"); }
            Message(b, "OnEnable");
        }

        static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();

        internal static MethodInfo[] Methods(Type type, string name)
        {
            if (!methodCache.TryGetValue((type, name), out MethodInfo[] found))
            {
                var list = new List<MethodInfo>();
                for (Type t = type; t != null; t = t.BaseType)
                    list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == name));
                methodCache[(type, name)] = found = list.ToArray();
            }
            return found;
        }

        static void Message(MonoBehaviour b, string name)
        {
            MethodInfo m = Methods(b.GetType(), name).FirstOrDefault(x => x.GetParameters().Length == 0);
            if (m != null) Invoke(b, m, null);
        }

        /// <summary>Calls a method as Unity delivers a message: an exception is logged and the frames go on.</summary>
        internal static void Invoke(object target, MethodInfo m, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }

        static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f)) yield return f;
        }

        /// <summary>A scene-loaded component starts with its serialized strings "" and its lists and arrays empty.</summary>
        internal static void FillDefaults(Component c)
        {
            foreach (FieldInfo f in SerializedFields(c.GetType()))
            {
                if (f.GetValue(c) != null) continue;
                if (f.FieldType == typeof(string)) f.SetValue(c, "");
                else if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(f.FieldType));
            }
        }

        /// <summary>Copies serialized fields as Instantiate does, pointing references into the copied tree at the copies.</summary>
        internal static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                Type t = f.FieldType;
                object v = f.GetValue(from);
                if (typeof(Events.UnityEventBase).IsAssignableFrom(t))
                {
                    if (f.GetValue(to) == null) f.SetValue(to, Activator.CreateInstance(t));
                }
                else if (v == null || t == typeof(string) || t.IsValueType) f.SetValue(to, v);
                else if (v is Object o) f.SetValue(to, map.TryGetValue(o, out Object mapped) ? mapped : o);
                else if (v is IList list && (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))))
                {
                    Type el = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                    var items = list.Cast<object>().Select(x => x is Object xo && map.TryGetValue(xo, out Object m) ? m : x).ToList();
                    if (t.IsArray)
                    {
                        Array arr = Array.CreateInstance(el, items.Count);
                        for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                        f.SetValue(to, arr);
                    }
                    else
                    {
                        var copy = (IList)Activator.CreateInstance(t);
                        foreach (object x in items) copy.Add(x);
                        f.SetValue(to, copy);
                    }
                }
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() => throw new NotSupportedException();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        float resumeTime;
        int resumeFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        bool Waiting()
        {
            switch (waitingOn)
            {
                case WaitForSeconds _: return Time.time < resumeTime;
                case CustomYieldInstruction y: return y.keepWaiting;
                case AsyncOperation op: return !op.isDone;
                case Coroutine c: return !c.done;
                default: return Time.frameCount < resumeFrame;
            }
        }

        /// <summary>Resumes the routine when what it waits for is done, up to its next yield.</summary>
        internal void Step()
        {
            if (done) return;
            // Only the destruction of the owner's object ends a coroutine in this stub; Unity also
            // stops a MonoBehaviour's coroutines when its GameObject is deactivated.
            if (owner?.gameObject != null && owner.gameObject.destroyed) { done = true; return; }
            if (Waiting()) return;
            while (true)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { done = true; return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); continue; }
                waitingOn = y;
                resumeFrame = Time.frameCount + 1;
                if (y is WaitForSeconds w) resumeTime = Time.time + w.seconds;
                return;
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        static readonly object gate = new object();
        public static void Log(object message) { lock (gate) Console.WriteLine(message); }
        /// <summary>
        /// Errors reach the console exactly as Log writes them, with no error level, unlike Unity,
        /// whose console marks them as errors.
        /// </summary>
        public static void LogError(object message) => Log(message);
        public static void LogException(Exception exception) => Log(exception.GetType().FullName + ": " + exception.Message + "\n" + exception.StackTrace);
    }

    public static class Application
    {
        /// <summary>The folder the host sets for the game's saved files.</summary>
        public static string persistentDataPath { get; set; } = ".";
        /// <summary>
        /// Only logs the address, unlike Unity, which hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Prefs live only in this process's memory and are gone when it exits, unlike Unity, which
        /// keeps PlayerPrefs on disk between runs.
        /// </summary>
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static void DeleteAll() => values.Clear();
    }

    public static class JsonUtility
    {
        /// <summary>The object's public fields as JSON.</summary>
        public static string ToJson(object obj)
        {
            var json = new Newtonsoft.Json.Linq.JObject();
            // Only public fields are written; Unity's JsonUtility also writes private fields
            // marked SerializeField.
            foreach (FieldInfo f in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                json[f.Name] = f.GetValue(obj) == null ? null : Newtonsoft.Json.Linq.JToken.FromObject(f.GetValue(obj));
            return json.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName) => EngineHost.RequestScene(sceneName);
    }
}
