// Stand-in for UnityEngine.Events, written for this project. Listeners added by code are runtime
// listeners; the start's wiring adds persistent calls (target, method, argument), which
// Instantiate points into the copy and RemoveAllListeners keeps, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        /// <summary>A call wired in the scene: a method of a target, with a fixed argument or the event's own.</summary>
        public class PersistentCall
        {
            public Object target;
            public string method;
            public object argument;
            public bool dynamic;
        }

        internal List<PersistentCall> persistent = new List<PersistentCall>();
        internal List<Delegate> runtime = new List<Delegate>();

        /// <summary>Wiring from the start's table: target.method(argument), or target.method(event value) when dynamic.</summary>
        public void AddPersistentListener(Object target, string method, object argument = null, bool dynamic = false)
        {
            persistent.Add(new PersistentCall { target = target, method = method, argument = argument, dynamic = dynamic });
        }
        public void RemoveAllListeners() { runtime.Clear(); }

        protected void InvokeAll(object[] args)
        {
            foreach (var call in persistent.ToArray())
            {
                if (call.target == null) continue;
                var given = call.dynamic ? args : call.argument != null ? new[] { call.argument } : new object[0];
                var m = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(x => x.Name == call.method && Fits(x.GetParameters(), given));
                if (m == null) throw new MissingMethodException(call.target.GetType().Name, call.method);
                Invoke(m, call.target, given.Length == 0 ? null : given);
            }
            foreach (var d in runtime.ToArray()) Invoke(d.Method, d.Target, args.Length == 0 ? null : args, d);
        }

        static bool Fits(ParameterInfo[] ps, object[] given)
        {
            if (ps.Length != given.Length) return false;
            for (int i = 0; i < ps.Length; i++)
                if (given[i] != null && !ps[i].ParameterType.IsInstanceOfType(given[i])) return false;
            return true;
        }

        static void Invoke(MethodInfo m, object target, object[] args, Delegate d = null)
        {
            try { if (d != null) d.DynamicInvoke(args); else m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.runtime = new List<Delegate>();
            copy.persistent = persistent.Select(p => new PersistentCall
            {
                target = p.target != null && map.TryGetValue(p.target, out var t) ? t : p.target,
                method = p.method,
                argument = p.argument is Object o && map.TryGetValue(o, out var a) ? a : p.argument,
                dynamic = p.dynamic
            }).ToList();
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// This stub has no RemoveListener for parameterless events, which Unity's UnityEvent has,
        /// so such a runtime listener can be dropped only with RemoveAllListeners.
        /// </summary>
        public void AddListener(UnityAction call) { runtime.Add(call); }
        public void Invoke() { InvokeAll(new object[0]); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { runtime.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { runtime.Remove(call); }
        public void Invoke(T0 arg0) { InvokeAll(new object[] { arg0 }); }
    }
}
