// Stand-in for the game engine's player loop, and the host's handle on it: the scene's objects, their
// lifecycle messages, Instantiate, Destroy, Invoke, coroutines, and one call that advances one frame.
// It is not the engine rebuilt: no rendering, no physics response, no scene files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Engine
    {
        internal const BindingFlags AnyInstance = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double at)> destroys = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();
        internal static bool building;
        internal static double time;

        internal class PendingInvoke
        {
            public MonoBehaviour target;
            public string method;
            public double at;
        }

        // ---- host side ----

        /// <summary>Drops every object and puts time, input, screen and scene back to how a fresh player starts.</summary>
        public static void Reset()
        {
            // Objects are only flagged as destroyed: no OnDisable or OnDestroy is sent, whereas
            // Unity sends both to the objects of a scene it unloads.
            foreach (var g in objects) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            objects.Clear(); invokes.Clear(); coroutines.Clear(); destroys.Clear();
            time = 0; Time.deltaTime = 0f; Time.frameCount = 0;
            Input.ResetAll();
            Screen.width = 1920; Screen.height = 1080; Screen.fullScreen = true;
            Display.main.systemWidth = 1920; Display.main.systemHeight = 1080;
            SceneManagement.SceneManager.activeScene = "";
            GUI.labels.Clear();
        }

        /// <summary>Advances one frame of <paramref name="deltaTime"/> seconds.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            // What the host destroyed between frames (an animation event, say) goes at the end of that frame.
            RunDestroys();
            Time.deltaTime = deltaTime;
            time += deltaTime;
            Time.frameCount++;
            Input.BeginFrame();
            RunStarts();
            // FixedUpdate runs exactly once a frame, with the frame's own deltaTime; Unity runs it
            // zero or more times a frame on its fixed timestep.
            ForEach("FixedUpdate");
            foreach (var rb in FindAll<Rigidbody2D>(false)) rb.Step(deltaTime);
            RunStarts();
            ForEach("Update");
            RunInvokes();
            RunCoroutines();
            ForEach("LateUpdate");
            GUI.labels.Clear();
            ForEach("OnGUI");
            RunDestroys();
            Input.EndFrame();
        }

        static void RunDestroys()
        {
            foreach (var d in destroys.Where(d => d.at <= time + 1e-6).ToList()) { destroys.Remove(d); DestroyNow(d.obj); }
        }

        public static void Frames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++) Frame(deltaTime);
        }

        /// <summary>Advances frames of <paramref name="deltaTime"/> until <paramref name="seconds"/> have passed.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f) => Frames(Mathf.CeilToInt(seconds / deltaTime - 1e-4f), deltaTime);

        public static void PressKey(KeyCode key) => Input.Press(key);
        public static void ReleaseKey(KeyCode key) => Input.Release(key);
        public static void PressMouse(int button = 0) => Input.Press(KeyCode.Mouse0 + button);
        public static void ReleaseMouse(int button = 0) => Input.Release(KeyCode.Mouse0 + button);
        public static void MoveMouse(Vector3 screenPosition) => Input.mousePosition = screenPosition;
        public static void SetScreenSize(int width, int height) { Screen.width = width; Screen.height = height; }
        public static void SetPersistentDataPath(string path) => Application.persistentDataPath = path;
        public static string ActiveSceneName => SceneManagement.SceneManager.activeScene;

        // ---- lifecycle ----

        internal static void Register(GameObject g) => objects.Add(g);

        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b) || b.destroyed) return;
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.m_Enabled && !b.destroyed && b.go.activeInHierarchy) Call(b, "OnEnable");
        }

        internal static void ActivationChanged(GameObject g, bool was)
        {
            bool now = g.activeInHierarchy;
            if (was == now || building) return;
            if (now) WakeTree(g.transform);
            else SleepTree(g.transform);
        }

        static void WakeTree(Transform t)
        {
            if (!t.go.activeInHierarchy) return;
            foreach (var c in t.go.components.ToArray()) if (t.go.activeInHierarchy) Wake(c);
            foreach (var child in t.children.ToArray()) WakeTree(child);
        }

        static void SleepTree(Transform t)
        {
            foreach (var c in t.go.components.ToArray())
                if (c is Behaviour b && b.awoken && b.m_Enabled && !b.destroyed) Call(b, "OnDisable");
            foreach (var child in t.children.ToArray()) if (child.go.activeSelfValue) SleepTree(child);
        }

        internal static void Walk(Transform t, Action<Transform> visit)
        {
            visit(t);
            foreach (var child in t.children.ToArray()) Walk(child, visit);
        }

        internal static void Broadcast(GameObject g, string method)
        {
            foreach (var c in g.components.ToArray())
                if (c is Behaviour b && b.awoken && !b.destroyed) Call(b, method);
        }

        static void RunStarts()
        {
            foreach (var g in objects.ToArray())
                foreach (var c in g.components.ToArray())
                    if (c is Behaviour b && b.awoken && !b.started && b.m_Enabled && !b.destroyed && g.activeInHierarchy)
                    {
                        b.started = true;
                        Call(b, "Start");
                    }
        }

        /// <summary>
        /// Behaviours run in the order their objects were registered and their components added;
        /// Unity's Script Execution Order settings have no effect here.
        /// </summary>
        static void ForEach(string method)
        {
            foreach (var g in objects.ToArray())
                foreach (var c in g.components.ToArray())
                    if (c is Behaviour b && b.started && b.m_Enabled && !b.destroyed && g.activeInHierarchy)
                        Call(b, method);
        }

        /// <summary>Calls a method by name, private ones too, as the engine's messages do.</summary>
        internal static bool Call(Component c, string method, object arg = null)
        {
            var key = (c.GetType(), method);
            if (!methods.TryGetValue(key, out var found))
            {
                var list = new List<MethodInfo>();
                for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    list.AddRange(t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly).Where(m => m.Name == method && m.GetParameters().Length <= 1));
                methods[key] = found = list.ToArray();
            }
            if (found.Length == 0) return false;
            var mi = found.FirstOrDefault(m => m.GetParameters().Length == (arg == null ? 0 : 1)) ?? found[0];
            object result;
            try
            {
                result = mi.Invoke(c, mi.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                // The exception leaves Frame and ends the frame at this behaviour, whereas Unity
                // logs an exception thrown in a message and goes on with the remaining behaviours.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            // Any message that returns an IEnumerator starts a coroutine here; Unity allows this
            // for Start and some event messages but reports an error for Update, LateUpdate and
            // FixedUpdate.
            if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
            return true;
        }

        // ---- invoke and coroutines ----

        static void RunInvokes()
        {
            foreach (var inv in invokes.OrderBy(i => i.at).ToList())
            {
                if (!invokes.Contains(inv) || inv.at > time + 1e-6) continue;
                if (inv.target.destroyed) { invokes.Remove(inv); continue; }
                invokes.Remove(inv);
                Call(inv.target, inv.method);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                co.done = true;
                return co;
            }
            co.stack.Push(routine);
            Step(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (co.stack.Count > 0 && !co.stopped)
            {
                var top = co.stack.Peek();
                if (!top.MoveNext()) { co.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    case Coroutine other when other.done: continue;
                    case Coroutine other: co.waitingOn = other; co.resumeAt = 0f; break;
                    case WaitForSeconds w: co.resumeAt = (float)time + w.seconds; break;
                    // Any other yielded value, WaitForEndOfFrame and WaitForFixedUpdate included,
                    // resumes after the next frame's Update; in Unity those two resume at the end
                    // of the same frame and after the next FixedUpdate.
                    default: co.resumeAt = 0f; break;
                }
                co.resumeFrame = Time.frameCount + 1;
                return;
            }
            co.done = true;
        }

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.stopped || co.done || co.owner.destroyed || !co.owner.go.activeInHierarchy) { co.done = true; coroutines.Remove(co); continue; }
                if (Time.frameCount < co.resumeFrame || (co.waitingOn != null && !co.waitingOn.done) || time + 1e-6 < co.resumeAt) continue;
                co.waitingOn = null;
                Step(co);
                if (co.done) coroutines.Remove(co);
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is null || obj.destroyed) return;
            destroys.Add((obj, time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject g)
            {
                if (g.activeInHierarchy) SleepTree(g.transform);
                var tree = new List<Transform>();
                Walk(g.transform, tree.Add);
                foreach (var t in tree)
                    foreach (var c in t.go.components.ToArray())
                        if (c is Behaviour b && b.awoken && !b.destroyed) Call(b, "OnDestroy");
                var parent = g.transform.parentValue;
                parent?.children.Remove(g.transform);
                foreach (var t in tree)
                {
                    t.go.destroyed = true;
                    foreach (var c in t.go.components) Forget(c);
                    objects.Remove(t.go);
                }
                if (parent != null && !parent.destroyed) Broadcast(parent.go, "OnTransformChildrenChanged");
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.go); return; }
                if (c is Behaviour b && b.awoken)
                {
                    if (b.m_Enabled && c.go.activeInHierarchy) Call(b, "OnDisable");
                    Call(b, "OnDestroy");
                }
                Forget(c);
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            invokes.RemoveAll(i => i.target == (object)c);
            foreach (var co in coroutines) if (co.owner == (object)c) co.stopped = true;
        }

        // ---- find ----

        internal static List<T> FindAll<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var g in objects)
            {
                if (g.destroyed || !(includeInactive || g.activeInHierarchy)) continue;
                if (g is T gt) list.Add(gt);
                foreach (var c in g.components) if (c is T ct && !c.destroyed) list.Add(ct);
            }
            return list;
        }

        // ---- UI objects carry a RectTransform ----

        internal static void MakeRectTransform(GameObject g)
        {
            var old = g.transform;
            if (old is RectTransform) return;
            var rt = new RectTransform { go = g, lp = old.lp, lr = old.lr, ls = old.ls, parentValue = old.parentValue, children = old.children };
            if (old.parentValue != null) old.parentValue.children[old.parentValue.children.IndexOf(old)] = rt;
            foreach (var child in rt.children) child.parentValue = rt;
            g.components[0] = rt;
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldPositionStays)
        {
            if (original is ScriptableObject so)
            {
                // The copy gets no Awake or OnEnable, which Unity sends to a ScriptableObject it
                // instantiates.
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                var soMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                CopyFields(so, copy, soMap);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            var root = original is GameObject og ? og : ((Component)original).go;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            building = true;
            try
            {
                GameObject CloneTree(Transform t, Transform cloneParent)
                {
                    var g = new GameObject(t.go._name, t is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
                    g.activeSelfValue = t.go.activeSelfValue;
                    g.tag = t.go.tag;
                    g.layer = t.go.layer;
                    map[t.go] = g;
                    map[t] = g.transform;
                    pairs.Add((t, g.transform));
                    foreach (var c in t.go.components.Skip(1))
                    {
                        if (c.destroyed) continue;
                        var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                        cc.go = g;
                        g.components.Add(cc);
                        map[c] = cc;
                        pairs.Add((c, cc));
                    }
                    if (cloneParent != null) { g.transform.parentValue = cloneParent; cloneParent.children.Add(g.transform); }
                    foreach (var child in t.children) CloneTree(child, g.transform);
                    return g;
                }
                var clone = CloneTree(root.transform, null);
                clone._name = root._name + "(Clone)";
                foreach (var (from, to) in pairs) CopyFields(from, to, map);
                var ct = clone.transform;
                if (parent != null) { ct.parentValue = parent; parent.children.Add(ct); }
                if (position.HasValue) { ct.position = position.Value; ct.rotation = rotation.Value; }
                else if (parent == null || worldPositionStays) { ct.position = root.transform.position; ct.rotation = root.transform.rotation; }
            }
            finally { building = false; }
            var result = (GameObject)map[root];
            if (parent != null) Broadcast(parent.go, "OnTransformChildrenChanged");
            if (result.activeInHierarchy) WakeTree(result.transform);
            return (Object)map[original];
        }

        static readonly Assembly engineAssembly = typeof(Object).Assembly;

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (var f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                    if (IsSerializedField(f)) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || !IsSerializableType(f.FieldType)) return false;
            return f.DeclaringType.Assembly == engineAssembly || f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.Assembly == engineAssembly || t.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>As the engine's serializer does for a new object: no serialized string, array, list or
        /// [Serializable] class field is left null.</summary>
        internal static void InitSerialized(object o, int depth = 0)
        {
            for (var t = o.GetType(); t != null && t.Assembly != engineAssembly && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerializedField(f) || f.GetValue(o) != null) continue;
                    var ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(o, "");
                    else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && depth < 7 && ft.GetConstructor(AnyInstance, null, Type.EmptyTypes, null) != null)
                    {
                        // Nested classes are filled only while depth is under 7; Unity's
                        // serializer goes to a depth of 10.
                        var v = Activator.CreateInstance(ft, true);
                        if (!ft.IsGenericType) InitSerialized(v, depth + 1);
                        f.SetValue(o, v);
                    }
                }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when v.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in list) copy.Add(CopyValue(item, map));
                    return copy;
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum) return v;
            object result = type.IsValueType || type.GetConstructor(AnyInstance, null, Type.EmptyTypes, null) == null
                ? RuntimeHelpers.GetUninitializedObject(type)
                : Activator.CreateInstance(type, true);
            CopyFields(v, result, map);
            return result;
        }
    }
}
