// Stand-in for UnityEngine (Object, Instantiate, Destroy, ScriptableObject): plain engine replacement so the game's scripts run on .NET.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int m_InstanceID = Interlocked.Increment(ref nextId);
        string m_Name = "";
        internal bool destroyed;
        public string name
        {
            get => this is Component c && c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name;
            set { if (this is Component c && c.m_GameObject != null) c.m_GameObject.m_Name = value; else m_Name = value ?? ""; }
        }
        internal static bool Alive(Object o) => (object)o != null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => (object)a == null ? (object)b == null || b.destroyed : (object)b == null ? a.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object x ? this == x : o == null && !Alive(this);
        public override int GetHashCode() => m_InstanceID;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, true, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static void Destroy(Object obj) => Destroy(obj, 0);
        public static void Destroy(Object obj, float t) { if (Alive(obj) && !Required(obj)) EngineHost.QueueDestroy(obj, t); }
        static bool Required(Object obj)
        {
            if (!(obj is Component c) || c is Transform) return false;
            foreach (var o in c.gameObject.GetComponents<Component>())
                if (o != c) foreach (RequireComponent r in o.GetType().GetCustomAttributes(typeof(RequireComponent), true))
                    if (r.m_Type0.IsInstanceOfType(c)) { Debug.LogError($"Can't remove {c.GetType().Name} because {o.GetType().Name} (Script) depends on it"); return true; }
            return false;
        }
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub. Unity refuses, and logs an error, when
        /// the flag is false and the object is an asset.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (Alive(obj)) EngineHost.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // For a child object this stub marks its hierarchy root. Unity accepts only root
            // GameObjects, or components on them, and warns for anything else.
            if (go != null) go.transform.root.gameObject.dontDestroy = true;
        }
        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type, bool includeInactive) => EngineHost.SceneObjects(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => EngineHost.SceneObjects(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => EngineHost.SceneObjects(type, includeInactive).ToArray();
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineHost.Send(so, "Awake"); EngineHost.Send(so, "OnEnable");
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }

    internal static class Cloner
    {
        static readonly HashSet<Type> core = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject), typeof(ScriptableObject), typeof(object), typeof(ValueType) };
        static readonly ConcurrentDictionary<Type, FieldInfo[]> fields = new ConcurrentDictionary<Type, FieldInfo[]>();
        static readonly ConcurrentDictionary<Type, bool> walk = new ConcurrentDictionary<Type, bool>();

        /// <summary>
        /// Every instance field is gathered here, public or private, serialized or not, so a clone
        /// also copies private and [NonSerialized] state. Unity's Instantiate carries only the
        /// fields its serializer handles.
        /// </summary>
        internal static FieldInfo[] Fields(Type t) => fields.GetOrAdd(t, k =>
        {
            var l = new List<FieldInfo>();
            for (var x = k; x != null && !core.Contains(x); x = x.BaseType)
                l.AddRange(x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return l.ToArray();
        });

        static bool NeedsWalk(Type t) => walk.GetOrAdd(t, k => !k.IsPrimitive && !k.IsEnum && Fields(k).Any(f => f.FieldType.IsValueType ? f.FieldType != k && NeedsWalk(f.FieldType) : f.FieldType != typeof(string)));

        internal static object CreateWithCtor(Type t)
        {
            var o = RuntimeHelpers.GetUninitializedObject(t);
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(o, null);
            return o;
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, CloneValue(f.GetValue(src), map));
        }

        static object CloneValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Type || v is MemberInfo) return v;
            // Delegates whose targets were cloned are rebound to the clones in this stub. Unity's
            // serializer does not serialize plain delegate fields.
            if (v is Delegate d) return Remap(d, map);
            if (t.IsValueType)
            {
                if (!NeedsWalk(t)) return v;
                var b = RuntimeHelpers.GetUninitializedObject(t); CopyFields(v, b, map); return b;
            }
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a && t.GetArrayRank() == 1)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length); map[v] = n;
                var et = t.GetElementType();
                if (et.IsPrimitive || et.IsEnum || et == typeof(string)) Array.Copy(a, n, a.Length);
                else for (int i = 0; i < a.Length; i++) n.SetValue(CloneValue(a.GetValue(i), map), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v; var l = (IList)Activator.CreateInstance(t, src.Count); map[v] = l;
                foreach (var e in src) l.Add(CloneValue(e, map));
                return l;
            }
            if (t.Namespace != null && t.Namespace.StartsWith("System"))
            {
                // Dictionaries and HashSets are copied through their copy constructors here,
                // though Unity's serializer carries neither type. Every other System type is
                // shared by reference with the original.
                if (t.IsGenericType && (v is IDictionary || t.GetGenericTypeDefinition() == typeof(HashSet<>)))
                    try { var n = Activator.CreateInstance(t, v); map[v] = n; return n; } catch { }
                return v;
            }
            if (t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t))
            {
                var n = RuntimeHelpers.GetUninitializedObject(t); map[v] = n; CopyFields(v, n, map); return n;
            }
            return v;
        }

        static Delegate Remap(Delegate d, Dictionary<object, object> map)
        {
            var list = d.GetInvocationList();
            if (!list.Any(x => x.Target is Object o && map.ContainsKey(o))) return d;
            return Delegate.Combine(list.Select(x => x.Target is Object o && map.TryGetValue(o, out var n) && !x.Method.IsStatic ? Delegate.CreateDelegate(x.GetType(), n, x.Method) : x).ToArray());
        }

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                var n = (Object)CreateWithCtor(original.GetType()); map[original] = n;
                CopyFields(original, n, map); n.name = original.name + "(Clone)";
                if (n is ScriptableObject) { EngineHost.Send(n, "Awake"); EngineHost.Send(n, "OnEnable"); }
                return n;
            }
            GameObject root;
            EngineHost.defer++;
            try
            {
                root = Tree(go, map);
                foreach (var kv in map.ToArray())
                    if (kv.Key is Component c && !(c is Transform)) { CopyFields(c, kv.Value, map); if (c is Behaviour b) ((Behaviour)kv.Value).m_Enabled = b.m_Enabled; }
                root.name = go.name + "(Clone)";
                var t = root.transform; var src = go.transform;
                if (parent != null) t.SetParent(parent, false);
                if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
                else if (parent == null || worldStays) { t.position = src.position; t.rotation = src.rotation; }
            }
            finally { EngineHost.defer--; }
            if (EngineHost.defer == 0 && root.IsSceneObject) EngineHost.Activate(root);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject Tree(GameObject src, Dictionary<object, object> map)
        {
            var st = src.transform;
            var g = st is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            g.m_Tag = src.m_Tag; g.m_Layer = src.m_Layer; g.m_Active = src.m_Active; g.isStatic = src.isStatic;
            var t = g.transform; map[src] = g; map[st] = t;
            CopyFields(st, t, map);
            t.m_LocalPosition = st.m_LocalPosition; t.m_LocalRotation = st.m_LocalRotation; t.m_LocalScale = st.m_LocalScale;
            foreach (var c in src.components) if (!(c is Transform)) map[c] = g.Attach(c.GetType());
            foreach (var ch in st.m_Children.ToArray()) { var cg = Tree(ch.gameObject, map); cg.transform.SetParent(t, false); }
            return g;
        }
    }
}
