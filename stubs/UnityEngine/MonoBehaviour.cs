// Stand-in for UnityEngine (MonoBehaviour, coroutines, yield instructions): plain engine replacement so the game's scripts run on .NET.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enabledState;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (!gameObject.activeInHierarchy) { Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!"); return null; }
            var co = new Coroutine(this, routine);
            EngineHost.coroutines.Add(co);
            co.Step();
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.done = true; }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in EngineHost.coroutines) if (c.owner == this && c.routine == routine) c.done = true; }
        public void StopAllCoroutines() { foreach (var c in EngineHost.coroutines) if (c.owner == this) c.done = true; }

        public void Invoke(string methodName, float time) => EngineHost.invokes.Add(new EngineHost.Invocation { owner = this, name = methodName, time = Time.timeAsDouble + time, rate = -1 });
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineHost.invokes.Add(new EngineHost.Invocation { owner = this, name = methodName, time = Time.timeAsDouble + time, rate = repeatRate });
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object wait;
        internal int waitFrame, waitFixed;
        internal double resumeAt;
        internal long waitSeq;
        static long yields;

        static readonly object NextFrame = new object();
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; stack.Push(routine); }

        internal void Step()
        {
            wait = null;
            while (!done)
            {
                if (owner.destroyed) { done = true; return; }
                var top = stack.Peek(); bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { done = true; Debug.LogException(e); return; }
                if (done) return;
                if (!moved) { stack.Pop(); if (stack.Count == 0) done = true; continue; }
                var y = top.Current;
                if (y is CustomYieldInstruction cy) { if (!cy.keepWaiting) continue; }
                else if (y is IEnumerator e) { stack.Push(e); continue; }
                wait = y ?? NextFrame; waitFrame = Time.frameCount; waitFixed = EngineHost.fixedSteps; waitSeq = ++yields;
                if (y is WaitForSeconds w) resumeAt = Time.timeAsDouble + w.seconds;
                return;
            }
        }

        internal bool ReadyAfterUpdate() => wait switch
        {
            WaitForEndOfFrame or WaitForFixedUpdate => false,
            WaitForSeconds => Time.frameCount > waitFrame && Time.time_ >= resumeAt - 1e-6,
            CustomYieldInstruction c => Time.frameCount > waitFrame && !c.keepWaiting,
            Coroutine c => c.done,
            _ => Time.frameCount > waitFrame,
        };
    }

    public class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    /// <summary>
    /// AsyncOperation has no members in this stub, while Unity's exposes isDone and progress.
    /// Yielding one here therefore falls to the default case of ReadyAfterUpdate and resumes on the
    /// next frame.
    /// </summary>
    public class AsyncOperation : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        float until = -1;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until - 1e-6f) return true;
                until = -1; return false;
            }
        }
    }
    public sealed class WaitUntil : CustomYieldInstruction { readonly Func<bool> p; public WaitUntil(Func<bool> predicate) { p = predicate; } public override bool keepWaiting => !p(); }
}
