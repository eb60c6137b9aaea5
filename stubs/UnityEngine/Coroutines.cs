// Stand-in for Unity's coroutine machinery: Coroutine, the yield instructions and the scheduler that EngineLoop drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;   // ran to its end
        internal bool stopped;    // stopped or ended; no longer runs
        internal object waitingOn;
        internal int yieldFrame;
        internal double resumeTime;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double until;
        public float waitTime { get; set; }
        /// <summary>
        /// The deadline is fixed here from Time.realtime and never reset, so setting waitTime later
        /// changes nothing and a reused instance stops waiting at once. Unity starts the timer when
        /// the wait is first checked and resets it when the wait ends, so one instance can be
        /// yielded again.
        /// </summary>
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.realtime + time; }
        public override bool keepWaiting { get { return Time.realtime < until; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool done;
        internal float progressValue;
        internal Action<AsyncOperation> completedHandlers;
        public bool isDone { get { return done; } }
        public float progress { get { return done ? 1f : progressValue; } }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (done) value(this); else completedHandlers += value; }
            remove { completedHandlers -= value; }
        }
        internal void Complete()
        {
            if (done) return;
            done = true;
            progressValue = 1f;
            Action<AsyncOperation> h = completedHandlers;
            completedHandlers = null;
            h?.Invoke(this);
        }
    }

    // The coroutine scheduler. A coroutine runs at once up to its first yield, then resumes in
    // later frames after Update (or at the end of the frame for WaitForEndOfFrame).
    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly object NextFrame = new object();

        internal static void Clear() { foreach (Coroutine c in running) c.stopped = true; running.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("Coroutine couldn't be started: routine is null"); return null; }
            if (Object.IsNull(owner) || owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner == null ? "null" : owner.name) + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return;
            foreach (Coroutine c in running.ToArray())
                if (c.owner == (object)owner && c.root == routine) End(c);
        }
        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine == null) { Debug.LogError("StopCoroutine: coroutine is null"); return; }
            if (routine.owner == (object)owner) End(routine);
        }
        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in running.ToArray())
                if (c.owner == (object)owner && c.methodName != null && c.methodName == methodName) End(c);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running.ToArray())
                if (c.owner == (object)owner) End(c);
        }

        static void End(Coroutine c)
        {
            c.stopped = true;
            running.Remove(c);
        }

        // Runs a coroutine until it waits for something or ends.
        static void Advance(Coroutine c)
        {
            while (!c.stopped)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); End(c); return; }
                if (c.stopped) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { c.finished = true; End(c); return; }
                    continue;
                }
                object y = top.Current;
                c.yieldFrame = Time.frameCount;
                c.waitingOn = null;
                switch (y)
                {
                    case null:
                        c.waitingOn = NextFrame;
                        return;
                    case CustomYieldInstruction cy:
                        if (!cy.keepWaiting) continue;
                        c.waitingOn = cy;
                        return;
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.finished) continue;
                        c.waitingOn = other;
                        return;
                    case WaitForSeconds w:
                        c.resumeTime = Time.timeValue + w.seconds;
                        c.waitingOn = w;
                        return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        c.waitingOn = op;
                        return;
                    default:
                        // WaitForFixedUpdate also lands here and resumes like yield null, after
                        // the next frame's Update. Unity resumes it after the next FixedUpdate, so
                        // here it is not tied to the physics step.
                        c.waitingOn = y is WaitForEndOfFrame ? y : NextFrame;
                        return;
                }
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c.waitingOn;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w == NextFrame) return Time.frameCount > c.yieldFrame;
            if (w is WaitForSeconds) return Time.frameCount > c.yieldFrame && Time.timeValue >= c.resumeTime - 1e-9;
            if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
            if (w is Coroutine other) return other.finished;
            if (w is AsyncOperation op) return op.isDone;
            return true;
        }

        // Called by EngineLoop after Update (endOfFrame false) and at the end of the frame (true).
        internal static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.stopped || Object.IsNull(c.owner)) continue;
                bool ready;
                try { ready = Ready(c, endOfFrame); }
                catch (Exception e) { Debug.LogException(e); End(c); continue; }
                if (ready) Advance(c);
            }
        }

        internal static bool Any(MonoBehaviour owner) { return running.Any(c => c.owner == (object)owner); }
    }

    // Timed Invoke / InvokeRepeating calls.
    internal static class Invokes
    {
        class Entry { public MonoBehaviour owner; public string method; public double at; public float repeat; }
        static readonly List<Entry> entries = new List<Entry>();

        internal static void Clear() { entries.Clear(); }
        internal static void Add(MonoBehaviour owner, string method, float time, float repeat)
        {
            entries.Add(new Entry { owner = owner, method = method, at = Time.timeValue + time, repeat = repeat });
        }
        internal static void Cancel(MonoBehaviour owner, string method)
        {
            entries.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
        }
        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return entries.Any(e => e.owner == (object)owner && (method == null || e.method == method));
        }
        internal static void Run()
        {
            foreach (Entry e in entries.ToArray())
            {
                if (!entries.Contains(e) || Time.timeValue < e.at - 1e-9) continue;
                if (Object.IsNull(e.owner)) { entries.Remove(e); continue; }
                if (e.repeat > 0) e.at += e.repeat; else entries.Remove(e);
                EngineLoop.CallMessage(e.owner, e.method);
            }
        }
    }
}
