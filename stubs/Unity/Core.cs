// Stand-in for the Unity engine (UnityEngine): objects, components, transforms and MonoBehaviour.
// Unity itself is not rebuilt; this is the plain part of it that lets the game's scripts run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }

    public class Object
    {
        [NonSerialized] string m_Name = "";
        [NonSerialized] internal bool destroyed;

        public virtual string name { get => m_Name; set => m_Name = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static GameObject Instantiate(GameObject original) => GameObject.CloneTree(original);

        /// <summary>The object goes at the end of the frame.</summary>
        public static void Destroy(Object obj) => EngineHost.MarkDestroy(obj);

        /// <summary>
        /// Only components are searched here, so FindObjectsOfType&lt;GameObject&gt;() returns
        /// nothing, whereas Unity returns the active GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineHost.AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

    }

    public class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] bool m_Active = true;
        [NonSerialized] internal bool isAsset;
        [NonSerialized] readonly Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here, while Unity gives a plain GameObject a
            // Transform.
            m_Transform = new RectTransform();
            Attach(m_Transform);
            EngineHost.AddRoot(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && !destroyed && (transform.parent == null ? !isAsset : transform.parent.gameObject.activeInHierarchy);
        public bool active { get => activeInHierarchy; set => SetActive(value); }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool was = activeInHierarchy;
            m_Active = value;
            // Only activation is passed on here; deactivating calls nothing, whereas Unity calls
            // OnDisable on the object's enabled behaviours.
            if (!was && activeInHierarchy) EngineHost.Enable(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            EngineHost.FillDefaults(c);
            Attach(c);
            if (activeInHierarchy && !EngineHost.loading) EngineHost.Wake(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            components.Add(c);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        /// <summary>
        /// Inactive children are included here. Unity's GetComponentsInChildren&lt;T&gt;() without
        /// arguments skips inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => Subtree().SelectMany(g => g.components).OfType<T>().ToArray();

        internal IEnumerable<GameObject> Subtree()
        {
            yield return this;
            foreach (Transform child in transform.children.ToList())
                foreach (GameObject g in child.gameObject.Subtree()) yield return g;
        }

        /// <summary>
        /// Matches the object name only, while Unity also accepts a path such as "Canvas/tts".
        /// </summary>
        public static GameObject Find(string name) => EngineHost.AllObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        internal static GameObject CloneTree(GameObject source)
        {
            var map = new Dictionary<Object, Object>();
            GameObject root = CopyObjects(source, null, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component).ToList())
                EngineHost.CopyFields((Component)pair.Key, (Component)pair.Value, map);
            if (root.activeInHierarchy && !EngineHost.loading) EngineHost.Enable(root);
            return root;
        }

        static GameObject CopyObjects(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { m_Active = source.m_Active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
            }
            if (parent != null) copy.transform.SetParent(parent, false);
            foreach (Transform child in source.transform.children.ToList())
                CopyObjects(child.gameObject, copy.transform, map);
            return copy;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public override string name { get => m_GameObject != null ? m_GameObject.name : base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;

        public Transform parent => m_Parent;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 position
        {
            // World position is the sum of local positions up the parent chain. Parent rotation
            // and scale are ignored here, unlike Unity.
            get => m_Parent == null ? m_LocalPosition : m_Parent.position + m_LocalPosition;
            set => m_LocalPosition = m_Parent == null ? value : value - m_Parent.position;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Vector3 world = position;
            if (m_Parent != null) m_Parent.children.Remove(this);
            else EngineHost.RemoveRoot(gameObject);
            m_Parent = newParent;
            if (newParent != null) newParent.children.Add(this);
            else EngineHost.AddRoot(gameObject);
            if (worldPositionStays) position = world;
            if (!was && gameObject.activeInHierarchy && !EngineHost.loading) EngineHost.Enable(gameObject);
        }

        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null) return;
            m_Parent.children.Remove(this);
            m_Parent.children.Insert(Math.Max(0, Math.Min(index, m_Parent.children.Count)), this);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        [SerializeField] Vector2 m_SizeDelta;
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
    }

    public class ScriptableObject : Object { }
}
