// Stand-in for UnityEngine.Events: UnityEvent keeps its listeners and Invoke calls them in order.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            _listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            _listeners.Remove(call);
        }

        /// <summary>Calls every listener (the host's way to click a button).</summary>
        public void Invoke()
        {
            foreach (UnityAction call in _listeners.ToArray())
            {
                call();
            }
        }
    }
}
