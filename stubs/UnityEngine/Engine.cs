// The stand-in's own driver (not an engine API): scene loading, the frame loop, lifecycle calls, coroutines, invokes and input injection for the host and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Each Frame advances simulated time by exactly this step, so Time.time is FrameCount
        /// times 0.02 (50 frames give 1.0), and FixedUpdate runs exactly once per Update, unlike
        /// Unity, where frame time varies and FixedUpdate may run zero or several times in a frame.
        /// </summary>
        public const float Step = 0.02f;
        public static Action<string> SceneBuilder;
        static Func<string, Type, Object> prefabLoader;
        public static Func<string, Type, Object> PrefabLoader { get => prefabLoader; set { prefabLoader = value; Resources.cache.Clear(); } }
        public static string DataPath = ".data";
        public static bool Quitting;
        public static Action<string> OnLog = Console.WriteLine;
        public static Action<string> OnSceneLoaded;
        public static string Scene { get; private set; }
        public static int FrameCount { get; private set; }
        public static double Now => FrameCount * (double)Step;
        public static UI.Selectable Selected;      // the field or button the last Select() picked

        internal static readonly List<GameObject> all = new List<GameObject>();
        internal static readonly List<Transform> roots = new List<Transform>();
        public static IReadOnlyList<GameObject> Objects => all;
        public static IEnumerable<GameObject> Roots => roots.Select(t => t.gameObject);

        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Inv> invokes = new List<Inv>();
        static readonly List<Object> doomed = new List<Object>();
        internal static string pendingScene;
        internal static int assetMode;
        static bool building;

        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static string typed = "";
        internal static bool tap;
        static readonly HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();
        static string nextTyped = "";
        static bool nextTap;

        class Inv { public MonoBehaviour m; public string name; public double due, rate; public bool dead; }

        internal static void Log(string s) => OnLog?.Invoke(s);

        // ---- scenes and frames
        public static void LoadScene(string name)
        {
            foreach (var t in roots.ToArray()) Teardown(t.gameObject, true);
            doomed.Clear(); coroutines.Clear(); invokes.Clear(); pendingScene = null;
            Scene = name;
            OnSceneLoaded?.Invoke(name);
            building = true;
            try { SceneBuilder?.Invoke(name); } finally { building = false; }
            foreach (var g in all.ToArray())
                foreach (var m in g.comps.OfType<MonoBehaviour>().ToArray())
                    if (!m.awoken && g.activeInHierarchy) Wake(m);
        }

        public static void Frame()
        {
            FrameCount++;
            keys.Clear(); keys.UnionWith(nextKeys); nextKeys.Clear();
            typed = nextTyped; nextTyped = ""; tap = nextTap; nextTap = false;
            foreach (var m in Live())
                if (!m.started && Ok(m)) { m.started = true; if (Call(m, "Start") is IEnumerator e) StartCoroutine(m, e, null); }
            foreach (var m in Live()) if (m.started && Ok(m)) Call(m, "FixedUpdate");
            foreach (var m in Live()) if (m.started && Ok(m)) Call(m, "Update");
            foreach (var c in coroutines.ToArray()) if (!c.done && Ready(c)) Run(c);
            coroutines.RemoveAll(c => c.done);
            foreach (var i in invokes.ToArray())
                if (!i.dead && i.due <= Now + 1e-6)
                {
                    if (i.rate > 0) i.due += i.rate; else i.dead = true;
                    Call(i.m, i.name);
                }
            invokes.RemoveAll(i => i.dead);
            while (doomed.Count > 0)
            {
                var d = doomed.ToArray(); doomed.Clear();
                foreach (var o in d) if (!o.destroyed) Kill(o);
            }
            if (pendingScene != null) LoadScene(pendingScene);
        }

        public static void Wait(double seconds)
        {
            for (int n = (int)Math.Round(seconds / Step); n > 0 && !Quitting; n--) Frame();
        }

        // ---- input for the next frame
        public static void PressKey(KeyCode key)
        {
            nextKeys.Add(key);
            if (key >= KeyCode.A && key <= KeyCode.Z) nextTyped += (char)key;
            else if (key == KeyCode.Space || key == KeyCode.Return || key == KeyCode.Backspace)
                nextTyped += key == KeyCode.Space ? ' ' : key == KeyCode.Return ? '\n' : '\b';
        }
        public static void TypeText(string text) => nextTyped += text;
        public static void Tap() => nextTap = true;

        public static void Reset()
        {
            foreach (var g in all) { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; }
            all.Clear(); roots.Clear(); coroutines.Clear(); invokes.Clear(); doomed.Clear();
            pendingScene = Scene = null; FrameCount = 0; Quitting = false; building = false;
            keys.Clear(); nextKeys.Clear(); typed = nextTyped = ""; tap = nextTap = false;
            PlayerPrefs.data = null; Resources.cache.Clear(); WWW.client = null;
        }

        // ---- lifecycle
        static List<MonoBehaviour> Live() =>
            all.Where(g => g.activeInHierarchy).SelectMany(g => g.comps.OfType<MonoBehaviour>()).Where(m => m.enabled && m.awoken).ToList();
        static bool Ok(MonoBehaviour m) => !m.destroyed && m.isActiveAndEnabled;

        internal static void Created(GameObject g)
        {
            if (assetMode > 0) return;
            g.live = true;
            all.Add(g);
            roots.Add(g.transform);
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour m && !building && c.gameObject.activeInHierarchy) Wake(m);
        }

        static void Wake(MonoBehaviour m)
        {
            m.awoken = true;
            Call(m, "Awake");
            if (m.enabled && m.gameObject.activeInHierarchy) Call(m, "OnEnable");
        }

        internal static void ActiveChanged(GameObject g, bool was)
        {
            if (building || !g.live) return;
            bool now = g.activeInHierarchy;
            if (was != now) Walk(g, now, true);
        }

        static void Walk(GameObject g, bool on, bool top)
        {
            if (!top && !g.selfActive) return;
            foreach (var m in g.comps.OfType<MonoBehaviour>().ToArray())
            {
                if (on && !m.awoken) Wake(m);
                else if (on && m.enabled) Call(m, "OnEnable");
                else if (!on && m.awoken && m.enabled) { Call(m, "OnDisable"); StopCoroutines(m, null); }
            }
            foreach (var c in g.transform.children.ToArray()) Walk(c.gameObject, on, false);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is MonoBehaviour m && !building && m.awoken && m.gameObject.activeInHierarchy)
                Call(m, m.enabled ? "OnEnable" : "OnDisable");
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static object Call(MonoBehaviour m, string name, object arg = null)
        {
            var t = m.GetType();
            if (!methods.TryGetValue((t, name), out var mi))
            {
                for (var x = t; x != null && mi == null; x = x.BaseType)
                    mi = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(k => k.Name == name && k.GetParameters().Length <= 1);
                methods[(t, name)] = mi;
            }
            if (mi == null) return null;
            try { return mi.Invoke(m, BindingFlags.DoNotWrapExceptions, null, mi.GetParameters().Length == 1 ? new[] { arg } : null, null); }
            catch (Exception e) { Log("Exception: " + e); return null; }
        }

        // ---- destroy and instantiate
        internal static void Destroy(Object o)
        {
            if (o != null && !doomed.Contains(o)) doomed.Add(o);
        }

        static void Kill(Object o)
        {
            if (o is GameObject g) Teardown(g, true);
            else if (o is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour m) Finish(m, c.gameObject.activeInHierarchy);
                c.gameObject.comps.Remove(c);
                c.destroyed = true;
            }
            else if (!(o is Component)) o.destroyed = true;
        }

        static void Finish(MonoBehaviour m, bool active)
        {
            if (m.awoken)
            {
                if (active && m.enabled) Call(m, "OnDisable");
                Call(m, "OnDestroy");
            }
            StopCoroutines(m, null);
            CancelInvoke(m);
        }

        static void Teardown(GameObject g, bool top)
        {
            bool active = g.activeInHierarchy;
            foreach (var m in g.comps.OfType<MonoBehaviour>().ToArray()) Finish(m, active);
            foreach (var c in g.transform.children.ToArray()) Teardown(c.gameObject, false);
            if (top) { roots.Remove(g.transform); g.transform.parent?.children.Remove(g.transform); }
            all.Remove(g);
            g.destroyed = true;
            foreach (var c in g.comps) c.destroyed = true;
        }

        internal static Object Clone(Object original)
        {
            var src = original as GameObject ?? (original as Component)?.gameObject;
            // Anything that is neither a GameObject nor a Component comes back as the same
            // instance, unlike Unity, which makes a new copy of, say, a Material.
            if (src == null) return original;
            var map = new Dictionary<Object, Object>();
            bool was = building;
            building = true;
            var copy = Copy(src, null, map);
            copy.name = src.name + "(Clone)";
            foreach (var kv in map.ToArray())
                if (kv.Key is Component s)
                    for (var t = s.GetType(); t != typeof(Component); t = t.BaseType)
                        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            // Every field not marked NonSerialized is copied, private ones
                            // included, and non-Object references such as lists or arrays end up
                            // shared by the original and the clone, unlike Unity, which copies
                            // only serialized fields and gives the clone its own copies of
                            // serialized lists and arrays.
                            if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                            var v = f.GetValue(s);
                            if (v is Object ob && map.TryGetValue(ob, out var mapped)) v = mapped;
                            else if (v is UnityEventBase) v = Activator.CreateInstance(v.GetType());
                            f.SetValue(kv.Value, v);
                        }
            building = was;
            if (!building && copy.activeInHierarchy) Walk(copy, true, true);
            return map[original];
        }

        static GameObject Copy(GameObject s, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(s.name) { tag = s.tag, selfActive = s.selfActive };
            map[s] = g;
            map[s.transform] = g.transform;
            if (parent != null) g.transform.SetParent(parent, false);
            foreach (var c in s.comps)
                if (!(c is Transform)) map[c] = g.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var ch in s.transform.children) Copy(ch.gameObject, g.transform, map);
            return g;
        }

        // ---- coroutines and invokes
        internal static Coroutine StartCoroutine(MonoBehaviour m, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            var c = new Coroutine { owner = m, name = name };
            c.stack.Push(routine);
            coroutines.Add(c);
            Run(c);
            return c;
        }

        static bool Ready(Coroutine c) =>
            c.wait is WaitForSeconds ? Now >= c.until - 1e-6 : c.wait is Coroutine o ? o.done : FrameCount > c.frame;

        // Steps a coroutine until its next yield; a yielded IEnumerator runs nested at once.
        static void Run(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Log("Exception: " + e); c.done = true; return; }
                if (c.done) return;
                if (!more) { c.stack.Pop(); c.done = c.stack.Count == 0; continue; }
                if (top.Current is IEnumerator inner) { c.stack.Push(inner); continue; }
                c.wait = top.Current;
                c.frame = FrameCount;
                c.until = Now + ((top.Current as WaitForSeconds)?.seconds ?? 0);
                return;
            }
        }

        internal static void StopCoroutines(MonoBehaviour m, string name)
        {
            foreach (var c in coroutines) if (c.owner == (object)m && (name == null || c.name == name)) c.done = true;
        }

        internal static void AddInvoke(MonoBehaviour m, string name, float time, float rate) =>
            invokes.Add(new Inv { m = m, name = name, due = Now + time, rate = rate });

        internal static void CancelInvoke(MonoBehaviour m)
        {
            foreach (var i in invokes) if (i.m == (object)m) i.dead = true;
        }
    }
}
