// Stand-in for the engine's player loop: the scene, the lifecycle messages, coroutines, Invoke,
// destroys, level loads, cloning and the trigger step. Host is the host program's side (the example
// and the tests): register levels, make prefabs, run frames, set input, quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float resumeTime;
        internal bool done;
    }

    public static class Host
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        static readonly Dictionary<int, Action> levels = new Dictionary<int, Action>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly List<(int level, bool additive)> pendingLoads = new List<(int, bool)>();
        static readonly Dictionary<(Collider, Rigidbody), bool> inside = new Dictionary<(Collider, Rigidbody), bool>();
        static List<GameObject> building;
        internal static Vector2? click;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }
        public static int LoadedLevel { get; private set; } = -1;
        public static IEnumerable<GameObject> SceneObjects => Scene.ToArray();

        /// <summary>Forgets every object, level, time and input: a fresh engine.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Scene.Where(g => g.transform.parent == null).ToArray()) DestroyNow(go);
            Scene.Clear(); levels.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroys.Clear();
            pendingLoads.Clear(); inside.Clear(); building = null; click = null; QuitRequested = false; LoadedLevel = -1;
            Time.time = 0; Time.timeScale = 1;
            Input.Reset();
            AudioListener.pause = false; AudioListener.volume = 1;
            Application.isEditor = false; Application.platform = RuntimePlatform.Android;
        }

        public static void RegisterLevel(int index, Action builder) => levels[index] = builder;
        internal static bool HasLevel(int index) => levels.ContainsKey(index);
        internal static void QueueLoad(int index, bool additive) => pendingLoads.Add((index, additive));

        /// <summary>Loads a level at once, as the engine loads its first one.</summary>
        public static void LoadLevel(int index) { QueueLoad(index, false); ProcessLoads(); }

        /// <summary>Takes the object and its children out of the scene: a prefab, which only clones bring to life.</summary>
        public static T MakePrefab<T>(T obj) where T : Object
        {
            GameObject go = obj as GameObject ?? ((Component)(Object)obj).gameObject;
            foreach (GameObject g in Hierarchy(go)) { g.isPrefab = true; Scene.Remove(g); building?.Remove(g); }
            return obj;
        }

        /// <summary>Runs one frame, or as many as fit in the given seconds.</summary>
        public static void Step() => Frame();
        /// <summary>
        /// Every frame lasts 0.02 seconds of game time, not the engine's measured frame time, so
        /// Run(1) rounds 1 / 0.02 to 50 frames and Run(0.01) rounds 0.5 to 0 frames.
        /// </summary>
        public static void Run(float seconds) { for (int i = 0, n = (int)Math.Round(seconds / 0.02f); i < n; i++) Frame(); }

        /// <summary>Sends a message to every component of the object, as a tapped NGUI button does.</summary>
        public static void SendMessage(GameObject target, string message, object value = null) => Send(target, message, value != null, value);

        /// <summary>A click at this screen point, seen by GUI.Button in the next frame's OnGUI.</summary>
        public static void Click(float x, float y) => click = new Vector2(x, y);

        /// <summary>The host quits: OnApplicationQuit to every component, then PlayerPrefs are saved.</summary>
        public static void Quit()
        {
            foreach (Component c in Scene.ToArray().SelectMany(g => g.components.ToArray())) Call(c, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        public static void Focus(bool focus)
        {
            foreach (Component c in Scene.ToArray().SelectMany(g => g.components.ToArray())) Invoke(c, "OnApplicationFocus", true, focus, out _);
        }

        internal static void Register(GameObject go)
        {
            Scene.Add(go);
            if (building != null) building.Add(go);
            else { go.alive = true; foreach (Component c in go.components.ToArray()) Wake(c); }
        }

        static IEnumerable<GameObject> Hierarchy(GameObject go) =>
            new[] { go }.Concat(go.transform.children.ToArray().SelectMany(t => Hierarchy(t.gameObject)));

        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b) || b.awoken || !c.gameObject.alive || !c.gameObject.activeInHierarchy) return;
            b.awoken = true;
            Call(b, "Awake");
            Call(b, "Main");
            if (b.enabled && !b.destroyed) Call(b, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool before)
        {
            foreach (GameObject g in Hierarchy(go))
            {
                if (!g.alive) continue;
                // Below the changed object, the objects between keep their own state.
                bool wasActive = before && ChainActive(g, go);
                foreach (Component c in g.components.ToArray())
                {
                    if (!(c is Behaviour b)) continue;
                    if (!b.awoken) { Wake(b); continue; }
                    if (!b.enabled) continue;
                    if (!wasActive && g.activeInHierarchy) Call(b, "OnEnable");
                    else if (wasActive && !g.activeInHierarchy) Call(b, "OnDisable");
                }
            }
            if (before && !go.activeInHierarchy)
                foreach (Coroutine co in coroutines.Where(co => !co.owner.gameObject.activeInHierarchy)) co.done = true;
        }

        static bool ChainActive(GameObject g, GameObject top)
        {
            for (GameObject o = g; o != top; o = o.transform.parent.gameObject)
                if (!o.activeSelf) return false;
            return true;
        }

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        // Messages go to scripts only, not to the engine's own components.
        static MethodInfo Find(Type type, string name, int parameters)
        {
            if (!methods.TryGetValue((type, name, parameters), out MethodInfo found))
                methods[(type, name, parameters)] = found = Lookup(type, name, parameters);
            return found;
        }

        static MethodInfo Lookup(Type type, string name, int parameters)
        {
            if (!typeof(MonoBehaviour).IsAssignableFrom(type)) return null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameters);
                if (m != null) return m;
            }
            return null;
        }

        /// <summary>Calls the method of that name, starting it as a coroutine when it returns IEnumerator.</summary>
        internal static object Invoke(Component c, string name, bool hasArg, object arg, out bool found)
        {
            MethodInfo m = hasArg ? Find(c.GetType(), name, 1) ?? Find(c.GetType(), name, 0) : Find(c.GetType(), name, 0);
            found = m != null;
            if (m == null) return null;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { Convert(arg, m.GetParameters()[0].ParameterType) };
            object result;
            // As in the engine, a script's exception is logged and the frame goes on.
            try { result = m.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); return null; }
            return result is IEnumerator routine && c is MonoBehaviour mb ? StartCoroutine(mb, routine) : result;
        }

        static object Convert(object arg, Type type)
        {
            if (arg == null || type.IsInstanceOfType(arg)) return arg;
            return System.Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static void Call(Component c, string name) => Invoke(c, name, false, null, out _);

        internal static void Send(GameObject go, string name, bool hasArg, object arg)
        {
            bool any = false;
            foreach (Component c in go.components.ToArray())
            {
                if (c.destroyed) continue;
                Invoke(c, name, hasArg, arg, out bool found);
                any |= found;
            }
            if (!any) Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.Where(co => co.owner == (object)owner)) co.done = true;
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waitingOn)
            {
                case WaitForSeconds _: return Time.time >= co.resumeTime;
                case Coroutine other: return other.done;
                default: return true;
            }
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; return; }
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogError(e); co.done = true; return; }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingOn = y;
                if (y is WaitForSeconds w) co.resumeTime = Time.time + w.seconds;
                // Waiting coroutines resume in the order in which they yielded.
                coroutines.Remove(co);
                coroutines.Add(co);
                return;
            }
        }

        internal static void InvokeLater(MonoBehaviour owner, string method, float delay) => invokes.Add((owner, method, Time.time + delay));

        internal static void DestroyLater(Object obj) { if (!pendingDestroys.Contains(obj)) pendingDestroys.Add(obj); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (GameObject g in Hierarchy(go).Reverse())
                {
                    foreach (Component c in g.components.ToArray())
                        if (c is Behaviour b && b.awoken && b.enabled && g.activeInHierarchy) Call(b, "OnDisable");
                    foreach (Component c in g.components.ToArray())
                        if (c is Behaviour b && b.awoken) Call(b, "OnDestroy");
                    foreach (Component c in g.components) c.destroyed = true;
                    g.destroyed = true;
                    Scene.Remove(g);
                }
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.parentTransform = null;
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.awoken && b.enabled && c.gameObject.activeInHierarchy) Call(b, "OnDisable");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Frame()
        {
            // FixedUpdate and the trigger step below run exactly once per frame whenever timeScale
            // is above 0, unlike the engine, which runs as many fixed steps as scaled time allows,
            // so at timeScale 0.5 it would skip about every other frame.
            Time.deltaTime = 0.02f * Time.timeScale;
            Time.time += Time.deltaTime;
            Behaviour[] all = Scene.ToArray().SelectMany(g => g.components).OfType<Behaviour>().ToArray();
            foreach (Behaviour b in all)
                if (b.awoken && !b.started && b.Runs) { b.started = true; Call(b, "Start"); }
            if (Time.timeScale > 0)
            {
                ForEach("FixedUpdate");
                Triggers();
            }
            ForEach("Update");
            foreach (var inv in invokes.Where(i => Time.time >= i.time).ToArray())
            {
                invokes.Remove(inv);
                if (!inv.owner.destroyed) Call(inv.owner, inv.method);
            }
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && Ready(co)) Advance(co);
            coroutines.RemoveAll(co => co.done);
            ForEach("LateUpdate");
            ForEach("OnGUI");
            click = null;
            foreach (Object o in pendingDestroys.ToArray()) DestroyNow(o);
            pendingDestroys.Clear();
            ProcessLoads();
            Input.EndFrame();
        }

        static void ForEach(string message)
        {
            foreach (Behaviour b in Scene.ToArray().SelectMany(g => g.components.ToArray()).OfType<Behaviour>())
                if (b.started && b.Runs) Call(b, message);
        }

        static void ProcessLoads()
        {
            while (pendingLoads.Count > 0)
            {
                var (level, additive) = pendingLoads[0];
                pendingLoads.RemoveAt(0);
                if (!levels.TryGetValue(level, out Action builder)) { Debug.LogError("Level " + level + " is not registered"); continue; }
                if (!additive)
                    foreach (GameObject go in Scene.Where(g => g.transform.parent == null && !g.keepOnLoad).ToArray()) DestroyNow(go);
                building = new List<GameObject>();
                builder();
                List<GameObject> created = building;
                building = null;
                foreach (GameObject go in created) go.alive = true;
                foreach (GameObject go in created) foreach (Component c in go.components.ToArray()) Wake(c);
                if (!additive) LoadedLevel = level;
            }
        }

        /// <summary>
        /// Unlike the engine, which tracks overlap between colliders, sends OnTriggerEnter to both
        /// objects and also sends OnTriggerStay and OnTriggerExit, this tests only each rigidbody's
        /// position point against enabled, active BoxCollider triggers of another root, and sends
        /// OnTriggerEnter only to the body's object, on the step the point first goes inside.
        /// </summary>
        static void Triggers()
        {
            var triggers = Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components)
                .OfType<BoxCollider>().Where(c => c.isTrigger && c.enabled).ToArray();
            foreach (Rigidbody body in Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Rigidbody>().ToArray())
                foreach (BoxCollider trigger in triggers)
                {
                    if (trigger.transform.root == body.transform.root) continue;
                    bool now = trigger.Contains(body.transform.position);
                    inside.TryGetValue((trigger, body), out bool was);
                    inside[(trigger, body)] = now;
                    if (now && !was && !body.destroyed) Send(body.gameObject, "OnTriggerEnter", true, trigger);
                }
        }

        internal static GameObject Clone(GameObject source, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            List<GameObject> saved = building;
            building = new List<GameObject>();
            GameObject root = CloneTree(source, null, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map) CopyFields(pair.Key, pair.Value, map);
            root.transform.localPosition = position;
            root.transform.localRotation = rotation;
            List<GameObject> created = building;
            building = saved;
            if (building != null) { building.AddRange(created); return root; }
            foreach (GameObject go in created) go.alive = true;
            foreach (GameObject go in created) foreach (Component c in go.components.ToArray()) Wake(c);
            return root;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.activeSelf = source.activeSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.parentTransform = parent;
            parent?.children.Add(go.transform);
            foreach (Component c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType());
                copy.go = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children) CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        /// <summary>
        /// Unlike the engine's Instantiate, which copies only serialized fields, this copies
        /// private and public fields alike, skipping only NonSerialized and readonly ones; arrays
        /// of references are copied with their references remapped to the clone, but a List or any
        /// other collection stays shared with the source.
        /// </summary>
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            if (from is GameObject) return;
            if (from is Behaviour fb) ((Behaviour)to).enabled = fb.enabled;
            for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly) f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array array && !(array.GetType().GetElementType().IsValueType))
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is Array values) return values.Clone();
            return value;
        }
    }
}
