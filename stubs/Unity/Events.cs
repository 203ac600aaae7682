// Stands in for Unity: UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>). Listeners added at
// run time are called in the order added, after the persistent ones (wired in a view file: "$listeners" in
// Core/Resources.cs), which Instantiate keeps; an exception in one stops the call, as in Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Calls = new List<Delegate>();
        internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        // A call wired in a view: the target's method with its static arguments, or (args null) the event's own.
        [Serializable]
        internal class PersistentCall
        {
            internal Object target;
            internal MethodInfo method;
            internal object[] args;
        }

        // A destroyed target is skipped, as in Unity.
        internal void InvokePersistent(object[] eventArgs)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.target) call.method.Invoke(call.target, BindingFlags.DoNotWrapExceptions, null, call.args ?? eventArgs, null);
            }
        }

        public void RemoveAllListeners() { m_Calls.Clear(); }

        internal Delegate[] Snapshot() { return m_Calls.ToArray(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { m_Calls.Add(call); }
        public void RemoveListener(UnityAction call) { m_Calls.Remove(call); }

        public void Invoke()
        {
            InvokePersistent(null);
            foreach (Delegate d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { m_Calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { m_Calls.Remove(call); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
