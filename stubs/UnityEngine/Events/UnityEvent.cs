// Stand-in for the Unity engine: UnityEvents with persistent listeners (set by a scene) kept apart from runtime ones.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// Persistent calls are looked up by name through reflection each time the event fires and run
    /// before runtime listeners, both over copies of their lists; an exception thrown inside a
    /// listener is logged and the remaining calls still run.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase : IInstantiateCopy
    {
        // A call that a scene file holds: target object, method name and an optional fixed argument.
        internal sealed class PersistentCall
        {
            public Object target; public string method; public object argument; public bool hasArgument;
        }
        internal List<PersistentCall> m_persistent = new List<PersistentCall>();
        [NonSerialized] internal List<Delegate> m_runtime = new List<Delegate>();

        /// <summary>Adds a call as a scene file would (not a Unity runtime API): the method is found by name on the target.</summary>
        public void AddPersistentListener(Object target, string method) => m_persistent.Add(new PersistentCall { target = target, method = method });
        public void AddPersistentListener(Object target, string method, object argument) =>
            m_persistent.Add(new PersistentCall { target = target, method = method, argument = argument, hasArgument = true });

        protected void AddDelegate(Delegate d) { if (d != null) m_runtime.Add(d); }
        protected void RemoveDelegate(Delegate d) { int i = m_runtime.FindLastIndex(x => x.Equals(d)); if (i >= 0) m_runtime.RemoveAt(i); }

        protected void InvokeAll(object[] args)
        {
            foreach (var call in m_persistent.ToArray())
            {
                if (call.target == null) continue;
                var ms = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == call.method).ToArray();
                MethodInfo mi = call.hasArgument ? ms.FirstOrDefault(m => m.GetParameters().Length == 1)
                    : ms.FirstOrDefault(m => m.GetParameters().Length == args.Length) ?? ms.FirstOrDefault(m => m.GetParameters().Length == 0);
                if (mi == null) { Debug.LogError("Persistent call " + call.method + " not found on " + call.target.name); continue; }
                object[] callArgs = call.hasArgument ? new[] { call.argument } : mi.GetParameters().Length == 0 ? null : args;
                try { mi.Invoke(call.target, callArgs); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
            foreach (var d in m_runtime.ToArray())
            {
                try { d.DynamicInvoke(args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        object IInstantiateCopy.CopyForInstantiate(Func<object, object> copy)
        {
            var clone = (UnityEventBase)MemberwiseClone();
            clone.m_runtime = new List<Delegate>();
            clone.m_persistent = m_persistent.Select(p => new PersistentCall { target = (Object)copy(p.target), method = p.method, argument = p.argument, hasArgument = p.hasArgument }).ToList();
            return clone;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);
        public void Invoke() => InvokeAll(new object[0]);
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 });
    }
}
