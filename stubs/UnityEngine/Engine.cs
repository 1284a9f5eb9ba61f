// Stand-in for the Unity player loop: scene loading, messages, cloning, coroutines and the frame step that the host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal double resumeAt;
        internal int frame;
        internal Coroutine waitFor;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>
    /// What the host program does in Unity's place: loads a scene, steps frames, feeds input.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<(Object obj, double at)> pendingDestroy = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool loading;

        /// <summary>Exceptions thrown by the game's messages and coroutines; Unity logs them and goes on.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static bool HasQuit { get; private set; }

        internal static IEnumerable<GameObject> SceneObjects() => objects.ToArray().Where(g => g.InScene);

        /// <summary>Every component in the scene, also on inactive objects.</summary>
        public static IEnumerable<Component> SceneComponents() => SceneObjects().SelectMany(g => g.components).ToArray();

        /// <summary>Makes an object that lives outside the scene, as a prefab asset does.</summary>
        public static GameObject Prefab(string name) => new GameObject(name) { prefab = true };

        /// <summary>
        /// Replaces the scene: everything but DontDestroyOnLoad objects goes, build() makes the new objects,
        /// then they wake (Awake, OnEnable) in the order they were made.
        /// </summary>
        public static void Load(Action build)
        {
            foreach (var go in objects.ToArray().Where(g => g.transform.parent == null && !g.keep)) DestroyNow(go);
            // Unity keeps Time.timeScale across scene loads, but here each Load sets it back to 1.
            Time.timeScale = 1f;
            HasQuit = false;
            loading = true;
            try { build(); }
            finally { loading = false; }
            foreach (var go in objects.ToArray().Where(g => g.transform.parent == null)) Refresh(go);
        }

        /// <summary>One frame: Start, Update, coroutines, tweens, LateUpdate, physics contacts, due destroys, screen captures.</summary>
        public static void Step()
        {
            Time.Advance();
            foreach (var b in Live()) if (!b.started && b.live) { b.started = true; Call(b, "Start"); }
            foreach (var b in Live()) if (b.started && b.live) Call(b, "Update");
            foreach (var co in routines.ToArray())
            {
                if (co.done || co.frame == Time.frameCount || (co.waitFor != null && !co.waitFor.done) || Time.timeD + 1e-9 < co.resumeAt) continue;
                Advance(co);
            }
            routines.RemoveAll(co => co.done);
            DG.Tweening.TweenRunner.Step(Time.deltaTime);
            foreach (var b in Live()) if (b.started && b.live) Call(b, "LateUpdate");
            // Contacts are resolved after LateUpdate here, while Unity runs physics and its
            // collision messages before Update, at a fixed timestep.
            Physics.Step();
            foreach (var d in pendingDestroy.ToArray())
                if (d.at <= Time.timeD + 1e-9) { pendingDestroy.Remove(d); DestroyNow(d.obj); }
            ScreenCapture.EndFrame();
            Input.EndFrame();
        }

        public static void Key(KeyCode key) => Input.keysDown.Add(key);

        public static void Touch(float x, float y)
        {
            Input.SetTouch(new Vector2(x, y), TouchPhase.Began);
            // Every live pointer-down handler gets the touch wherever it lands, whereas Unity's
            // EventSystem sends it only to the object its raycast hits.
            foreach (var h in Live().OfType<IPointerDownHandler>())
                h.OnPointerDown(new PointerEventData { pointerId = 0, position = new Vector2(x, y) });
        }

        public static void Move(float x, float y) => Input.SetTouch(new Vector2(x, y), TouchPhase.Moved);

        public static void Release()
        {
            var pos = Input.mousePosition;
            Input.SetTouch(pos, TouchPhase.Ended);
            // Pointer-up also goes to every live handler, not only to the object that was pressed.
            foreach (var h in Live().OfType<IPointerUpHandler>())
                h.OnPointerUp(new PointerEventData { pointerId = 0, position = pos });
        }

        /// <summary>Sends a message such as OnApplicationFocus to every MonoBehaviour of the scene.</summary>
        public static void SendToAll(string message, object arg = null)
        {
            foreach (var b in Live().OfType<MonoBehaviour>()) Call(b, message, arg);
        }

        internal static void Quit()
        {
            SendToAll("OnApplicationQuit");
            PlayerPrefs.Save();
            HasQuit = true;
        }

        static List<Behaviour> Live() => SceneComponents().OfType<Behaviour>().Where(b => b.live).ToList();

        /// <summary>Brings an object's behaviours in line with its state: Awake once active, OnEnable/OnDisable.</summary>
        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!(c is Behaviour b) || b.destroyed) continue;
                if (!b.awoken && Awake(go)) { b.awoken = true; Call(b, "Awake"); }
                bool live = b.awoken && Awake(go) && b.enabled && !b.destroyed;
                if (live != b.live) { b.live = live; Call(b, live ? "OnEnable" : "OnDisable"); }
            }
            if (!go.activeInHierarchy)
                foreach (var mb in go.components.OfType<MonoBehaviour>()) StopRoutines(mb);
            foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        static bool Awake(GameObject go) => !loading && go.InScene && go.activeInHierarchy;

        /// <summary>Calls a message method (any visibility, none or one parameter) if the behaviour has it.</summary>
        internal static bool Call(Component c, string name, object arg = null)
        {
            var key = (c.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = c.GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                methods[key] = m;
            }
            if (m == null) return false;
            try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Report(e.InnerException); }
            return true;
        }

        static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogError(e);
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            routines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopRoutines(MonoBehaviour owner)
        {
            foreach (var co in routines) if (co.owner == owner) co.done = true;
        }

        static void Advance(Coroutine co)
        {
            co.waitFor = null;
            co.resumeAt = 0;
            co.frame = Time.frameCount;
            while (!co.done)
            {
                if (co.stack.Count == 0) { co.done = true; return; }
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); co.done = true; return; }
                if (!more) { co.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    case WaitForSeconds w: co.resumeAt = Time.timeD + w.seconds; return;
                    case Coroutine other: co.waitFor = other; return;
                    // A yielded WaitForFixedUpdate falls here like null, so it just waits one
                    // frame; Unity resumes it after the next physics step.
                    default: return;
                }
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj) pendingDestroy.Add((obj, Time.timeD + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyComponent(c);
                go.destroyed = true;
                go.transform.SetParent(null, false);
                objects.Remove(go);
            }
            else if (obj is Component c) DestroyComponent(c);
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                if (b.live) { b.live = false; Call(b, "OnDisable"); }
                if (b.awoken) Call(b, "OnDestroy");
                if (b is MonoBehaviour mb) StopRoutines(mb);
            }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }

        /// <summary>
        /// Instantiate: copies a GameObject with its children and components; references inside the copy point at
        /// the copies. Fields are copied the way Unity serializes them (public or [SerializeField]).
        /// </summary>
        internal static Object Clone(Object original, Transform parent, (Vector3 pos, Quaternion rot)? place)
        {
            var src = (original as GameObject) ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var copy = original.Copy();
                copy.destroyed = false;
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(src, map);
            root.name = src.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component).ToArray()) CopyFields(pair.Key, pair.Value, map);
            root.transform.SetParent(parent, false);
            if (place != null)
            {
                root.transform.position = place.Value.pos;
                root.transform.rotation = place.Value.rot;
            }
            Refresh(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(src.name, src.transform.GetType()) { tag = src.tag, layer = src.layer };
            copy.SetActiveRaw(src.activeSelf);
            map[src] = copy;
            map[src.transform] = copy.transform;
            foreach (var c in src.components.Where(c => !(c is Transform))) map[c] = copy.AddRaw(c.GetType());
            foreach (var child in src.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != typeof(Object) && t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))
                        yield return f;
        }

        /// <summary>
        /// Jagged arrays and lists of lists pass this test and get copied, though Unity's
        /// serializer skips such fields.
        /// </summary>
        static bool Serializable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || (t.IsArray && Serializable(t.GetElementType()))
            || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]))
            || (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t));

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType())) f.SetValue(to, CloneValue(f.GetValue(from), f.FieldType, map));
        }

        static object CloneValue(object v, Type t, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                // A null field stays null in the copy, whereas Unity's serializer gives a field of
                // a [Serializable] class a new default instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(t.GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CloneValue(a.GetValue(i), t.GetElementType(), map), i);
                    return arr;
                case IList list when t.IsGenericType:
                    var copy = (IList)Activator.CreateInstance(t);
                    foreach (var e in list) copy.Add(CloneValue(e, t.GetGenericArguments()[0], map));
                    return copy;
            }
            if (t.IsValueType) return v;
            // The copy takes the value's runtime type, whereas Unity's serializer, without
            // SerializeReference, rebuilds it as the field's declared type.
            var obj = Activator.CreateInstance(v.GetType(), true);
            CopyFields(v, obj, map);
            return obj;
        }
    }
}
