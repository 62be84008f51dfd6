// Stand-in for UnityEngine (GameObject, Component, Behaviour): plain engine replacement so the game's scripts run on .NET.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform m_Transform;
        internal string m_Tag = "Untagged";
        internal int m_Layer;
        internal bool m_Active = true, isAsset, dontDestroy;
        public bool isStatic { get; set; }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            this.components.Add(m_Transform);
            EngineHost.roots.Add(this);
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted and stored as the tag in this stub, unlike Unity, which throws a
        /// UnityException when the tag is not defined in the project's tag list.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value; }
        /// <summary>
        /// Any int is stored as the layer here, unlike Unity, which accepts only 0 to 31 and logs
        /// an error for other values.
        /// </summary>
        public int layer { get => m_Layer; set => m_Layer = value; }
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);
        internal bool IsSceneObject => !m_Transform.root.m_GameObject.isAsset;
        public bool CompareTag(string tag) => m_Tag == tag;

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool was = activeInHierarchy; m_Active = value;
            if (was != activeInHierarchy) EngineHost.ActiveChanged(this, !was);
        }

        internal Component Attach(Type t)
        {
            var c = (Component)RuntimeHelpers.GetUninitializedObject(t);
            c.m_GameObject = this;
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(c, null);
            components.Add(c);
            if (c is MonoBehaviour mb) EngineHost.behaviours.Add(mb);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (t == typeof(Transform)) return m_Transform;
            if (t == typeof(RectTransform)) return m_Transform as RectTransform ?? ToRect();
            if (t.IsAbstract || !typeof(Component).IsAssignableFrom(t)) throw new ArgumentException($"AddComponent: '{t.Name}' is not a concrete Component type");
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null && !r.m_Type0.IsAbstract) AddComponent(r.m_Type0);
            var c = Attach(t);
            if (c is MonoBehaviour mb && EngineHost.defer == 0 && activeInHierarchy && IsSceneObject) EngineHost.AwakeEnable(mb);
            return c;
        }

        RectTransform ToRect()
        {
            var o = m_Transform; var r = new RectTransform { m_GameObject = this, m_LocalPosition = o.m_LocalPosition, m_LocalRotation = o.m_LocalRotation, m_LocalScale = o.m_LocalScale, m_Parent = o.m_Parent };
            r.m_Children.AddRange(o.m_Children);
            foreach (var ch in r.m_Children) ch.m_Parent = r;
            if (o.m_Parent != null) o.m_Parent.m_Children[o.m_Parent.m_Children.IndexOf(o)] = r;
            components[components.IndexOf(o)] = r; m_Transform = r; o.destroyed = true;
            return r;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component[] GetComponents(Type type) => components.Where(type.IsInstanceOfType).ToArray();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        IEnumerable<GameObject> Down(bool inactive)
        {
            if (!inactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var c in m_Transform.m_Children.ToArray())
                if (inactive || c.m_GameObject.m_Active) foreach (var g in c.m_GameObject.Down(inactive)) yield return g;
        }
        IEnumerable<GameObject> Up(bool inactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent) if (inactive || t.m_GameObject.activeInHierarchy) yield return t.m_GameObject;
        }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => Down(includeInactive).SelectMany(g => g.components).FirstOrDefault(type.IsInstanceOfType);
        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Down(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray();
        public Component GetComponentInParent(Type type, bool includeInactive = false) => Up(includeInactive).SelectMany(g => g.components).FirstOrDefault(type.IsInstanceOfType);
        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            foreach (var mb in components.OfType<MonoBehaviour>().ToArray())
                any |= EngineHost.Call(mb, methodName, value, true);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool abs = name[0] == '/'; var parts = name.Trim('/').Split('/');
            foreach (var r in EngineHost.roots.ToArray())
            {
                if (!r.m_Active || r.destroyed) continue;
                foreach (var g in r.Down(false))
                {
                    if (g.name != parts[parts.Length - 1]) continue;
                    var t = g.m_Transform.m_Parent; int i = parts.Length - 2;
                    for (; i >= 0 && t != null && t.name == parts[i]; i--) t = t.m_Parent;
                    if (i < 0 && (!abs || t == null)) return g;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_GameObject.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set { if (m_Enabled != value) { m_Enabled = value; EngineHost.EnabledChanged(this); } } }
        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }
}
