// Stands in for the engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform and the coroutine yields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string _name;
        public virtual string name { get => _name; set => _name = value; }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Returns just the name, unlike Unity, which also appends the object's type in brackets.
        /// </summary>
        public override string ToString() => name;

        public static void Destroy(Object obj) => Engine.Destroy(obj);
        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original);
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) =>
            Engine.all.Where(g => g.activeInHierarchy).SelectMany(g => g.comps).FirstOrDefault(type.IsInstanceOfType);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool selfActive = true, live;
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform, unlike Unity, where only UI objects carry one and
            // all others get a plain Transform.
            transform = (Transform)Attach(new RectTransform());
            Engine.Created(this);
        }

        public GameObject gameObject => this;
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => live && !destroyed && selfActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            bool was = activeInHierarchy;
            selfActive = value;
            Engine.ActiveChanged(this, was);
        }

        internal Component Attach(Component c) { c.go = this; comps.Add(c); return c; }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            var c = Attach((Component)Activator.CreateInstance(type, true));
            Engine.Added(c);
            return c;
        }
        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            Collect(this, l, includeInactive);
            return l.ToArray();
        }
        static void Collect<T>(GameObject g, List<T> l, bool all)
        {
            if (!all && g.live && !g.activeInHierarchy) return;
            l.AddRange(g.comps.OfType<T>());
            foreach (var c in g.transform.children) Collect(c.gameObject, l, all);
        }

        /// <summary>
        /// Matches the whole name only, unlike Unity, which also accepts a slash-separated
        /// hierarchy path.
        /// </summary>
        public static GameObject Find(string name) => Engine.all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        /// <summary>
        /// A tag that was never defined just gives an empty array in this stub, unlike Unity, which
        /// throws for an undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.all.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; Engine.EnabledChanged(this); }
        }
        public bool isActiveAndEnabled => _enabled && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName, object value = null) =>
            Engine.StartCoroutine(this, Engine.Call(this, methodName, value) as IEnumerator, methodName);
        public void StopCoroutine(string methodName) => Engine.StopCoroutines(this, methodName);
        public void StopAllCoroutines() => Engine.StopCoroutines(this, null);
        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, 0);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Engine.CancelInvoke(this);
    }

    public class Transform : Component
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 position;
        public Vector3 localScale = Vector3.one;

        public Transform parent => _parent;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// worldPositionStays is ignored and position is a plain field that is left as it was,
        /// unlike Unity, which recomputes the local position so the world position is kept, or
        /// keeps the local position when the flag is false.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            bool was = go.activeInHierarchy;
            Siblings.Remove(this);
            _parent = p;
            Siblings.Add(this);
            Engine.ActiveChanged(go, was);
        }
        // Root objects are siblings in the scene's root list.
        List<Transform> Siblings => _parent != null ? _parent.children : go.live ? Engine.roots : new List<Transform>();
        public void SetAsLastSibling() { Siblings.Remove(this); Siblings.Add(this); }
        public int GetSiblingIndex() => Siblings.IndexOf(this);
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector3 anchoredPosition3D;
        public Vector2 anchoredPosition
        {
            get => anchoredPosition3D;
            set => anchoredPosition3D = new Vector3(value.x, value.y, anchoredPosition3D.z);
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string name;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double until;
        internal int frame;
        internal bool done;
    }
}
