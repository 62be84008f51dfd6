// Stand-in for UnityEngine.Events (UnityEvent, UnityAction): plain engine replacement so the game's scripts run on .NET.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal object owner;
        internal List<Delegate> calls = new List<Delegate>();
        protected void Add(Delegate d) { if (d != null) calls.Add(d); }
        public void RemoveAllListeners() { calls.Clear(); }
        protected Delegate[] Snapshot() { return calls.ToArray(); }
        internal static T Own<T>(ref T e, object o) where T : UnityEventBase, new()
        {
            if (e == null) e = new T { owner = o };
            else if (e.owner == null) e.owner = o;
            else if (!ReferenceEquals(e.owner, o)) { var c = new T { owner = o }; c.calls.AddRange(e.calls); e = c; }
            return e;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }
}
