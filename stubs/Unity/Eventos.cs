// Stand-in de UnityEngine.Events (no es Unity): UnityEvent y UnityAction con solo lo que usa el programa.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> oyentes = new List<UnityAction>();
        public void AddListener(UnityAction accion) => oyentes.Add(accion);
        /// <summary>
        /// This stub removes only the first matching registration, whereas Unity removes every
        /// registration of that listener.
        /// </summary>
        public void RemoveListener(UnityAction accion) => oyentes.Remove(accion);
        public void RemoveAllListeners() => oyentes.Clear();
        public void Invoke() { foreach (var o in oyentes.ToArray()) o(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> oyentes = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> accion) => oyentes.Add(accion);
        public void RemoveListener(UnityAction<T0> accion) => oyentes.Remove(accion);
        public void RemoveAllListeners() => oyentes.Clear();
        public void Invoke(T0 arg0) { foreach (var o in oyentes.ToArray()) o(arg0); }
    }
}
