// Part of a plain stand-in of the Unity engine for running the scripts without Unity: objects, game objects, components, cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type[] types;
        public RequireComponent(params Type[] types) { this.types = types; }
    }

    public class Object
    {
        [NonSerialized] internal bool dead;
        string m_Name = "";
        public virtual string name { get => m_Name; set => m_Name = value; }
        public HideFlags hideFlags { get; set; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.dead;
        public static bool operator ==(Object a, Object b) { bool x = !a, y = !b; return x || y ? x && y : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object x ? this == x : o == null && !this;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => dead ? "null" : name + " (" + GetType().FullName + ")";

        internal virtual Object Copy() => (Object)MemberwiseClone();

        public static Object Instantiate(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject g) return Cloner.Tree(g, out _);
            if (original is Component c) { Cloner.Tree(c.gameObject, out var map); return (Object)map[c]; }
            // The clone is a shallow member-by-member copy that shares every object it refers to,
            // whereas Unity copies such an object through its serializer.
            var o = original.Copy();
            o.dead = false;
            o.name = original.name + "(Clone)";
            return o;
        }
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        /// <summary>
        /// Queued objects are destroyed at the end of Player.Step, after rendering, whereas Unity
        /// destroys them after the current Update loop and before rendering.
        /// </summary>
        public static void Destroy(Object obj) { if (obj) Player.destroyQueue.Add(obj); }
        public static void DestroyImmediate(Object obj) => Player.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            var go = (target as GameObject) ?? (target as Component)?.gameObject;
            // For a child object this marks the root, so the whole hierarchy survives a scene
            // load, whereas Unity keeps only root objects this way and warns for any other object.
            if (go) go.transform.root.gameObject.ddol = true;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            var res = new List<Object>();
            foreach (var go in Player.objects)
            {
                if (go.dead || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) res.Add(go);
                foreach (var c in go.comps) if (!c.dead && type.IsInstanceOfType(c)) res.Add(c);
            }
            return res.ToArray();
        }
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> comps = new List<Component>();
        [NonSerialized] internal Transform tr;
        [NonSerialized] internal bool ddol, asset;
        bool m_Active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components) : this(name, typeof(Transform), true) { foreach (var t in components) AddComponent(t); }
        internal GameObject(string name, Type transformType, bool _)
        {
            this.name = name;
            tr = transformType == typeof(RectTransform) ? new RectTransform() : new Transform();
            tr.go = this;
            comps.Add(tr);
            Player.objects.Add(this);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && !asset && !dead && (tr.m_Parent == null || tr.m_Parent.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool was = activeInHierarchy;
            m_Active = value;
            if (was != activeInHierarchy) Player.Activation(this);
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in rc.types) if (t != null && t != type && GetComponent(t) == null) AddComponent(t);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(tr is RectTransform)) tr.ReplaceWith(new RectTransform());
                return tr;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            if (activeInHierarchy) Player.Awaken(c);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => comps.FirstOrDefault(c => !c.dead && type.IsInstanceOfType(c));
        public T GetComponent<T>() { foreach (var c in comps) if (!c.dead && c is T t) return t; return default; }
        public T[] GetComponents<T>() => comps.Where(c => !c.dead).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var res = new List<T>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.activeInHierarchy) return;
                res.AddRange(g.GetComponents<T>());
                foreach (var k in g.tr.kids) Walk(k.go);
            }
            Walk(this);
            return res.ToArray();
        }

        /// <summary>
        /// The argument is compared with whole names only, so a path such as "Parent/Child" finds
        /// nothing here, unlike Unity, which follows such a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Player.objects.FirstOrDefault(g => !g.dead && g.name == name && g.activeInHierarchy);
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.tr;
        public override string name { get => go.name; set => go.name = value; }
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; if (this is MonoBehaviour m && m.awoken) Player.Refresh(m); }
        }
        public bool isActiveAndEnabled => m_Enabled && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, isOn;
    }

    // Instantiate: copies a hierarchy the way Unity's serialisation would.
    static class Cloner
    {
        public static GameObject Tree(GameObject src, out Dictionary<object, object> map)
        {
            var m = map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(object, object)>();
            GameObject root;
            Player.building++;
            try
            {
                GameObject Make(GameObject s, Transform parent)
                {
                    var d = new GameObject(s.name, s.tr.GetType(), true);
                    d.SetActive(s.activeSelf);
                    d.hideFlags = s.hideFlags;
                    m[s] = d;
                    if (parent != null) { d.tr.m_Parent = parent; parent.kids.Add(d.tr); }
                    foreach (var c in s.comps)
                    {
                        if (c.dead) continue;
                        var n = c is Transform ? d.tr : (Component)Activator.CreateInstance(c.GetType(), true);
                        if (!(c is Transform)) { n.go = d; d.comps.Add(n); }
                        m[c] = n;
                        pairs.Add((c, n));
                    }
                    foreach (var k in s.tr.kids.ToArray()) Make(k.go, d.tr);
                    return d;
                }
                root = Make(src, null);
                root.name = src.name + "(Clone)";
                foreach (var (s, d) in pairs) Fields(s, d, m, 0);
            }
            finally { Player.building--; }
            Player.Activation(root);
            return root;
        }

        static bool Engine(Type t) => t.Assembly == typeof(Object).Assembly;

        // Fields Unity would serialise: for engine types all but [NonSerialized]; for scripts public or [SerializeField] ones of serialisable types.
        public static void Fields(object s, object d, Dictionary<object, object> map, int depth)
        {
            for (var t = s.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!Engine(t) && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !Serializable(f.FieldType))) continue;
                    f.SetValue(d, Remap(f.GetValue(s), map, depth));
                }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || Engine(t)) return true;
            // Arrays of arrays and lists of lists pass this check, so jagged or nested container
            // fields are copied, whereas Unity's serializer skips such fields.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        static object Remap(object v, Dictionary<object, object> map, int depth)
        {
            // A null reference stays null, so a null field of a plain [Serializable] class is
            // still null in the clone, whereas Unity's serializer fills such a field with a new
            // instance.
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o) return map.TryGetValue(o, out var n) ? n : o;
            var t = v.GetType();
            if (v is Array a && t.GetArrayRank() == 1)
            {
                var b = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) b.SetValue(Remap(a.GetValue(i), map, depth), i);
                return b;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) l.Add(Remap(e, map, depth));
                return l;
            }
            if (depth < 10 && t.IsDefined(typeof(SerializableAttribute), false) && (Engine(t) || !(t.Namespace ?? "").StartsWith("System")))
            {
                object c;
                try { c = Activator.CreateInstance(t, true); }
                catch (MissingMethodException) { c = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
                Fields(v, c, map, depth + 1);
                return c;
            }
            return v;
        }
    }
}
