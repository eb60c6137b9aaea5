// Stand-in for UnityEngine.Events.UnityEvent and UnityEvent<T...>: real listener lists; Invoke calls the listeners added at that moment, in order.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        // Listeners added from code are not serialized, so Instantiate's copy of an event starts
        // without them, as in Unity: they are kept beside the event object, not in its fields.
        private static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> runtimeListeners = new ConditionalWeakTable<UnityEventBase, List<Delegate>>();

        private List<Delegate> listeners
        {
            get { return runtimeListeners.GetValue(this, _ => new List<Delegate>()); }
        }

        protected void Add(Delegate listener)
        {
            if (listener != null)
                listeners.Add(listener);
        }

        protected void Remove(Delegate listener)
        {
            // Every registration of the listener goes, as in Unity.
            listeners.RemoveAll(l => l.Equals(listener));
        }

        protected Delegate[] Snapshot()
        {
            return listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (var l in Snapshot())
                ((UnityAction)l)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var l in Snapshot())
                ((UnityAction<T0>)l)(arg0);
        }
    }
}
