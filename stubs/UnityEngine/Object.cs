// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Transform,
// MonoBehaviour, coroutines): objects live in memory and get their messages from Engine.Step.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public class Object
    {
        string m_Name = "";
        internal bool destroyed;
        public virtual string name { get => m_Name; set => m_Name = value; }
        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object => (T)Clone(original, parent, true, position, rotation);

        // Copies the hierarchy with its components and their serialized fields; references into the copied hierarchy point to the copies.
        static Object Clone(Object original, Transform parent, bool placed, Vector3 pos, Quaternion rot)
        {
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if (src == null) { var a = (Object)original.MemberwiseClone(); a.name = original.name + "(Clone)"; return a; }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            bool was = Engine.loading; Engine.loading = true;
            GameObject root;
            try
            {
                root = CloneTree(src, map, pairs);
                foreach (var p in pairs) Serial.CopyFields(p.Key, p.Value, map, 0);
            }
            finally { Engine.loading = was; }
            root.name = src.name + "(Clone)";
            Transform t = root.transform;
            t.Link(parent);
            if (placed) { t.position = pos; t.rotation = rot; }
            else if (parent == null) { t.position = src.transform.position; t.rotation = src.transform.rotation; }
            if (!was) foreach (var p in pairs) (p.Value as MonoBehaviour)?.Refresh();
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name) { tag = src.tag, m_Active = src.m_Active };
            if (src.transform is RectTransform) go.Add(typeof(RectTransform));
            map[src] = go;
            foreach (var c in src.components)
            {
                var n = c is Transform ? go.transform : go.Add(c.GetType());
                map[c] = n; pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            foreach (var ch in src.transform.kids.ToList()) CloneTree(ch.go, map, pairs).transform.Link(go.transform);
            return go;
        }

        public static void Destroy(Object o)
        {
            if (Dead(o)) return;
            if (o is GameObject g) Engine.Kill(g);
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (o is Component c) Engine.Kill(c);
            else o.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object o)
        {
            GameObject g = o as GameObject ?? (o as Component)?.go;
            if (ReferenceEquals(g, null)) return;
            if (g.transform.m_Parent != null) Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            else g.keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        /// <summary>
        /// Only components of active objects are searched, so asking for GameObject itself finds
        /// nothing here, whereas Unity's FindObjectOfType can return an active GameObject.
        /// </summary>
        public static Object FindObjectOfType(System.Type t) => Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).FirstOrDefault(t.IsInstanceOfType);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_Active = true, keep;
        /// <summary>
        /// Any string is accepted here, whereas Unity throws when a tag that is not defined in the
        /// project's tag list is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params System.Type[] types)
        {
            this.name = name; Add(typeof(Transform)); Engine.objects.Add(this);
            foreach (var t in types) AddComponent(t);
        }
        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && (transform.m_Parent == null || transform.m_Parent.go.activeInHierarchy);
        public void SetActive(bool value) { if (m_Active == value) return; m_Active = value; Engine.RefreshTree(transform); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(System.Type t)
        {
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            if (t == typeof(RectTransform) && transform is RectTransform) return transform;
            var c = Add(t);
            (c as MonoBehaviour)?.Refresh();
            return c;
        }
        internal Component Add(System.Type t)
        {
            var c = (Component)System.Activator.CreateInstance(t, true);
            c.go = this;
            if (c is Transform n)
            {
                if (components.Count == 0) { components.Add(n); return n; }
                var old = transform; components[0] = n;
                n.m_Pos = old.m_Pos; n.m_Rot = old.m_Rot; n.m_Scale = old.m_Scale;
                if (old.m_Parent != null) { old.m_Parent.kids[old.m_Parent.kids.IndexOf(old)] = n; n.m_Parent = old.m_Parent; }
                foreach (var k in old.kids) { k.m_Parent = n; n.kids.Add(k); }
                old.destroyed = true;
                return n;
            }
            components.Add(c);
            if (c is MonoBehaviour b) Engine.behaviours.Add(b);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(System.Type t) => components.FirstOrDefault(t.IsInstanceOfType);
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            return components.OfType<T>().Concat(transform.kids.Select(k => k.go.GetComponentInChildren<T>(includeInactive))).FirstOrDefault(c => c != null);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(System.Type t) => go.GetComponent(t);
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        internal virtual string Info() => null;
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set { if (m_Enabled == value) return; m_Enabled = value; (this as MonoBehaviour)?.Refresh(); } }
        public bool isActiveAndEnabled => m_Enabled && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awake, live, started;

        // Brings Awake / OnEnable / OnDisable in line with the object's state, as Unity does.
        internal void Refresh()
        {
            if (destroyed) return;
            if (go.activeInHierarchy && !awake && !Engine.loading) { awake = true; Engine.Send(this, "Awake"); }
            bool want = awake && !destroyed && enabled && go.activeInHierarchy;
            if (want && !live) { live = true; Engine.Send(this, "OnEnable"); }
            else if (!want && live) { live = false; Engine.Send(this, "OnDisable"); }
            if (!go.activeInHierarchy) StopAllCoroutines();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!"); return null; }
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            Engine.routines.Add(c);
            c.Advance();
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines() { foreach (var c in Engine.routines) if (c.owner == this) c.done = true; }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float s; public WaitForSeconds(float seconds) { s = seconds; } }
    /// <summary>
    /// Unlike Unity, where WaitForSecondsRealtime is a CustomYieldInstruction that a coroutine
    /// enumerates, this class is a plain holder of the time, and Coroutine.Advance recognises it by
    /// type.
    /// </summary>
    public class WaitForSecondsRealtime { public float waitTime; public WaitForSecondsRealtime(float time) { waitTime = time; } }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal int kind, frame; // kind: 0 next frame / seconds, 1 end of frame, 2 another coroutine
        internal double until;
        internal Coroutine other;
        internal bool done;

        internal bool Ready(bool eof) => kind == 1 ? eof && Engine.frames >= frame
            : !eof && (kind == 2 ? other.done : Engine.frames >= frame && Engine.frames * (double)Time.deltaTime >= until - 1e-9);

        internal void Advance()
        {
            while (stack.Count > 0 && !done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (System.Exception e) { Debug.LogException(e); break; }
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                until = 0; other = y as Coroutine; kind = other != null ? 2 : y is WaitForEndOfFrame ? 1 : 0;
                frame = Engine.frames + (kind == 1 ? (Engine.inEof ? 1 : 0) : (Engine.inStep ? 1 : 0));
                double now = Engine.frames * (double)Time.deltaTime;
                if (y is WaitForSeconds w) until = now + w.s;
                // The wait is measured on the same simulated clock as WaitForSeconds, frames times
                // Time.deltaTime, so time scale and real elapsed time play no part here, whereas
                // Unity's WaitForSecondsRealtime counts unscaled real time.
                if (y is WaitForSecondsRealtime r) until = now + r.waitTime;
                return;
            }
            done = true;
        }
    }

    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        [SerializeField] internal Vector3 m_Pos;
        [SerializeField] internal Quaternion m_Rot = Quaternion.identity;
        [SerializeField] internal Vector3 m_Scale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> kids = new List<Transform>();

        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, s = lossyScale; Quaternion rot = rotation;
            Link(p);
            if (worldPositionStays) { position = pos; rotation = rot; localScale = p == null ? s : Div(s, p.lossyScale); }
            Engine.RefreshTree(this);
        }
        internal void Link(Transform p) { m_Parent?.kids.Remove(this); m_Parent = p; p?.kids.Add(this); }

        public Vector3 localPosition { get => m_Pos; set => m_Pos = value; }
        public Quaternion localRotation { get => m_Rot; set => m_Rot = value; }
        public Vector3 localScale { get => m_Scale; set => m_Scale = value; }
        public Vector3 localEulerAngles { get => m_Rot.eulerAngles; set => m_Rot = Quaternion.Euler(value); }
        public Vector3 position { get => m_Parent == null ? m_Pos : m_Parent.TransformPoint(m_Pos); set => m_Pos = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        public Quaternion rotation { get => m_Parent == null ? m_Rot : m_Parent.rotation * m_Rot; set => m_Rot = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => m_Parent == null ? m_Scale : Vector3.Scale(m_Parent.lossyScale, m_Scale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 TransformPoint(Vector3 p) { var v = m_Pos + m_Rot * Vector3.Scale(m_Scale, p); return m_Parent == null ? v : m_Parent.TransformPoint(v); }
        public Vector3 InverseTransformPoint(Vector3 p) { if (m_Parent != null) p = m_Parent.InverseTransformPoint(p); return Div(Quaternion.Inverse(m_Rot) * (p - m_Pos), m_Scale); }
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) => Turn(Quaternion.Euler(eulers), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => Turn(Quaternion.AngleAxis(angle, axis), relativeTo);
        void Turn(Quaternion q, Space s) { if (s == Space.Self) m_Rot = (m_Rot * q).normalized; else rotation = (q * rotation).normalized; }

        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/')) { t = t.kids.FirstOrDefault(k => k.name == part); if (t == null) return null; }
            return t;
        }
        public IEnumerator GetEnumerator() => kids.ToList().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        [field: SerializeField] public Vector2 anchoredPosition { get; set; }
        [field: SerializeField] public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        [field: SerializeField] public Vector2 anchorMin { get; set; } = new Vector2(.5f, .5f);
        [field: SerializeField] public Vector2 anchorMax { get; set; } = new Vector2(.5f, .5f);
        internal override string Info() => "anchoredPosition=" + anchoredPosition + ", sizeDelta=" + sizeDelta;
    }

    // Unity's serialization rules, shared by Instantiate and JsonUtility: public or [SerializeField]
    // fields of serializable types; [Serializable] classes, lists and arrays are copied deeply.
    internal static class Serial
    {
        internal static IEnumerable<FieldInfo> Fields(System.Type t, bool json)
        {
            for (; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Ok(f.FieldType, json))
                        yield return f;
        }

        static bool Ok(System.Type t, bool json)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Ok(t.GetElementType(), json);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Ok(t.GetGenericArguments()[0], json);
            if (typeof(Object).IsAssignableFrom(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t)) return !json;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.IsValueType && t.Namespace == "UnityEngine")
                || (t.IsSerializable && !t.IsAbstract && !typeof(System.Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System"));
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(from.GetType(), false)) f.SetValue(to, Copy(f.GetValue(from), map, depth));
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Events.UnityEventBase e: return e.Clone();
                case System.Array a:
                    var r = System.Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth), i);
                    return r;
                case IList l:
                    var n = (IList)System.Activator.CreateInstance(v.GetType());
                    foreach (var e in l) n.Add(Copy(e, map, depth));
                    return n;
            }
            var t = v.GetType();
            if (t.IsValueType || t == typeof(string) || depth > 7) return v;
            var c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null) != null
                ? System.Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
            CopyFields(v, c, map, depth + 1);
            return c;
        }
    }
}
