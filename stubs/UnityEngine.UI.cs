// Stand-in for Unity's UI and events (not the engine's): a button that calls its listeners, and an
// image that only marks a background.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => m_listeners.Add(call);

        /// <summary>
        /// As in the engine, a listener whose target object is destroyed is not called.
        /// </summary>
        public void Invoke()
        {
            foreach (UnityAction call in m_listeners.ToArray())
            {
                if (!(call.Target is Object target && target.m_destroyed))
                {
                    call();
                }
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour { }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}
