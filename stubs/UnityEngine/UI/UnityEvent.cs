// Stand-in for UnityEngine.Events (the engine is not available here): persistent calls (the Inspector's
// wiring, with their call state) run first, then runtime listeners; both are plain lists so Instantiate copies them.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

    [Serializable]
    public abstract class UnityEventBase
    {
        [Serializable]
        internal sealed class PersistentCall
        {
            public Delegate call;
            public object argument;
            public bool hasArgument;
            public UnityEventCallState callState = UnityEventCallState.RuntimeOnly;
        }

        internal List<PersistentCall> persistentCalls = new List<PersistentCall>();
        internal List<Delegate> listeners = new List<Delegate>();

        internal void AddPersistent(Delegate call, bool hasArgument, object argument)
        {
            persistentCalls.Add(new PersistentCall { call = call, hasArgument = hasArgument, argument = argument });
        }
        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            if (index >= 0 && index < persistentCalls.Count) persistentCalls[index].callState = state;
        }
        public void RemoveAllListeners() { listeners.Clear(); }

        // A call whose target is a destroyed Object is skipped, as in the engine.
        static bool Allowed(Delegate d) { return !(d.Target is Object o) || o != null; }

        protected void InvokeAll(object[] args, Action<Delegate> runtimeCall)
        {
            foreach (var p in persistentCalls.ToArray())
            {
                if (p.callState == UnityEventCallState.Off || p.call == null || !Allowed(p.call)) continue;
                int n = p.call.Method.GetParameters().Length;
                object[] a = p.hasArgument ? new[] { p.argument } : n == 0 ? new object[0] : args;
                try { p.call.DynamicInvoke(a); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
            foreach (var d in listeners.ToArray()) if (Allowed(d)) runtimeCall(d);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.RemoveAll(d => d.Equals(call)); }
        public void Invoke() { InvokeAll(new object[0], d => ((UnityAction)d)()); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.RemoveAll(d => d.Equals(call)); }
        public void Invoke(T0 arg0) { InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0)); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { listeners.RemoveAll(d => d.Equals(call)); }
        public void Invoke(T0 arg0, T1 arg1) { InvokeAll(new object[] { arg0, arg1 }, d => ((UnityAction<T0, T1>)d)(arg0, arg1)); }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    // The Inspector's event wiring, for the scene builders (persistent calls, switchable by
    // SetPersistentListenerState, with an optional fixed argument).
    public static class UnityEventTools
    {
        /// <summary>
        /// Any delegate is stored, including lambdas and calls whose target is not a
        /// UnityEngine.Object. The editor's UnityEventTools throws an ArgumentException for a
        /// target that does not derive from UnityEngine.Object.
        /// </summary>
        public static void AddPersistentListener(UnityEvent e, UnityAction call) { e.AddPersistent(call, false, null); }
        public static void AddPersistentListener<T0>(UnityEvent<T0> e, UnityAction<T0> call) { e.AddPersistent(call, false, null); }
        public static void AddPersistentListener<T0, T1>(UnityEvent<T0, T1> e, UnityAction<T0, T1> call) { e.AddPersistent(call, false, null); }
        public static void AddVoidPersistentListener(UnityEventBase e, UnityAction call) { e.AddPersistent(call, false, null); }
        public static void AddIntPersistentListener(UnityEventBase e, UnityAction<int> call, int argument) { e.AddPersistent(call, true, argument); }
        public static void AddFloatPersistentListener(UnityEventBase e, UnityAction<float> call, float argument) { e.AddPersistent(call, true, argument); }
        public static void AddBoolPersistentListener(UnityEventBase e, UnityAction<bool> call, bool argument) { e.AddPersistent(call, true, argument); }
        public static void AddStringPersistentListener(UnityEventBase e, UnityAction<string> call, string argument) { e.AddPersistent(call, true, argument); }
        public static void AddObjectPersistentListener<T>(UnityEventBase e, UnityAction<T> call, T argument) where T : UnityEngine.Object { e.AddPersistent(call, true, argument); }
    }
}
