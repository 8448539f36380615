// Stand-in for the Unity engine (not the engine): objects, components and the few engine rules that
// the editor's scripts rely on. Awake/OnEnable run while an object is active in the hierarchy,
// Destroy waits for the end of the frame, Instantiate copies. No renderer, no physics.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Does not override == as Unity does, so a destroyed object still compares unequal to null
    /// here, and checks such as obj != null in Destroy see only a real null.
    /// </summary>
    public class Object
    {
        internal static readonly List<Object> s_pendingDestroy = new List<Object>();
        internal bool m_destroyed;

        public virtual string name { get; set; }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                T copy = (T)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject clone = source.Clone(parent, copies);
            clone.name = source.name + "(Clone)";
            clone.Refresh();
            return (T)copies[original];
        }

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                s_pendingDestroy.Add(obj);
            }
        }

        internal virtual void DestroyNow() => m_destroyed = true;
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_activeSelf = true;

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            // Any thread may build an object here; the call only makes that thread's
            // synchronization context the frame queue, unlike Unity, which throws off the main
            // thread.
            Application.UseMainThread();
            this.name = name;
            s_all.Add(this);
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type type in components.Where(type => !typeof(Transform).IsAssignableFrom(type)))
            {
                AddComponent(type);
            }
        }

        public Transform transform => (Transform)m_components[0];

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy => m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Matches only the exact name, unlike Unity, which also takes a slash-separated hierarchy
        /// path.
        /// </summary>
        public static GameObject Find(string name) => s_all.FirstOrDefault(go => go.name == name && go.activeInHierarchy);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().mesh = new Mesh { name = type.ToString() };
            // Adds no collider, unlike Unity, whose primitives also get one.
            go.AddComponent<MeshRenderer>().material = new Material { name = "Default-Material" };
            return go;
        }

        public void SetActive(bool value)
        {
            m_activeSelf = value;
            Refresh();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = Attach((Component)Activator.CreateInstance(type));
            (component as MonoBehaviour)?.Refresh(activeInHierarchy);
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();

        private Component Attach(Component component)
        {
            component.gameObject = this;
            m_components.Add(component);
            return component;
        }

        internal GameObject Clone(Transform parent, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(name) { m_activeSelf = false };
            copy.m_components.Clear();
            copies[this] = copy;
            foreach (Component component in m_components)
            {
                copies[component] = copy.Attach(component.Copy());
            }
            copy.transform.SetParent(parent);
            foreach (Transform child in transform)
            {
                child.gameObject.Clone(copy.transform, copies);
            }
            copy.m_activeSelf = m_activeSelf;
            return copy;
        }

        internal void Refresh()
        {
            bool active = activeInHierarchy;
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                behaviour.Refresh(active);
            }
            foreach (Transform child in transform)
            {
                child.gameObject.Refresh();
            }
        }

        internal override void DestroyNow()
        {
            if (m_destroyed)
            {
                return;
            }
            foreach (Transform child in transform)
            {
                child.gameObject.DestroyNow();
            }
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                behaviour.DestroyNow();
            }
            transform.SetParent(null);
            s_all.Remove(this);
            m_destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal virtual Component Copy() => (Component)MemberwiseClone();

        internal override void DestroyNow()
        {
            m_destroyed = true;
            gameObject.m_components.Remove(this);
        }
    }

    public class Transform : Component, IEnumerable
    {
        private List<Transform> m_children = new List<Transform>();

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Transform parent { get; private set; }

        public void SetParent(Transform parent)
        {
            this.parent?.m_children.Remove(this);
            this.parent = parent;
            parent?.m_children.Add(this);
            gameObject.Refresh();
        }

        public void SetAsFirstSibling()
        {
            // A root object keeps its place here, unlike Unity, which moves it first among the
            // scene's roots.
            if (parent != null)
            {
                parent.m_children.Remove(this);
                parent.m_children.Insert(0, this);
            }
        }

        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

        internal override Component Copy()
        {
            Transform copy = (Transform)base.Copy();
            copy.parent = null;
            copy.m_children = new List<Transform>();
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    public class MonoBehaviour : Component
    {
        private bool m_awake;
        private bool m_enabled;
        private bool m_started;

        internal void Refresh(bool active)
        {
            if (m_destroyed)
            {
                return;
            }
            if (active && !m_awake)
            {
                m_awake = true;
                Send("Awake");
            }
            if (active != m_enabled && m_awake)
            {
                m_enabled = active;
                Send(active ? "OnEnable" : "OnDisable");
                if (active && !m_started)
                {
                    Application.s_starting.Add(this);
                }
            }
        }

        internal void Start()
        {
            if (m_enabled && !m_started && !m_destroyed)
            {
                m_started = true;
                // A Start that returns IEnumerator runs none of its body here, since the iterator
                // is never stepped, unlike Unity, which runs it as a coroutine.
                Send("Start");
            }
        }

        internal void Quit()
        {
            if (m_enabled)
            {
                Send("OnApplicationQuit");
            }
        }

        internal override Component Copy()
        {
            MonoBehaviour copy = (MonoBehaviour)base.Copy();
            copy.m_awake = copy.m_enabled = copy.m_started = false;
            return copy;
        }

        internal override void DestroyNow()
        {
            if (m_destroyed)
            {
                return;
            }
            Refresh(false);
            if (m_awake)
            {
                Send("OnDestroy");
            }
            base.DestroyNow();
        }

        private void Send(string message)
        {
            for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method != null)
                {
                    // Exceptions from a message reach the caller unwrapped and stop it, for
                    // example AddComponent or EndFrame, unlike Unity, which logs them and goes on.
                    method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public static class Application
    {
        internal static readonly List<MonoBehaviour> s_starting = new List<MonoBehaviour>();
        private static readonly MainThreadContext s_mainThread = new MainThreadContext();

        /// <summary>
        /// Has a setter and a fixed path under the local application data folder, unlike Unity's
        /// read-only, platform-chosen path.
        /// </summary>
        public static string persistentDataPath { get; set; } = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RuntimeEditor");

        /// <summary>
        /// Stand-in only: ends one frame. Start for new behaviours, then the continuations that
        /// awaits posted to the main thread, then the pending Destroy calls.
        /// </summary>
        public static void EndFrame()
        {
            UseMainThread();
            MonoBehaviour[] starting = s_starting.ToArray();
            s_starting.Clear();
            foreach (MonoBehaviour behaviour in starting)
            {
                behaviour.Start();
            }
            while (s_mainThread.Posted.TryDequeue(out Action action))
            {
                action();
            }
            while (Object.s_pendingDestroy.Count > 0)
            {
                Object obj = Object.s_pendingDestroy[0];
                Object.s_pendingDestroy.RemoveAt(0);
                obj.DestroyNow();
            }
        }

        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in GameObject.s_all.SelectMany(go => go.GetComponents<MonoBehaviour>()).ToArray())
            {
                behaviour.Quit();
            }
            foreach (GameObject go in GameObject.s_all.Where(go => go.transform.parent == null).ToArray())
            {
                Object.Destroy(go);
            }
            EndFrame();
        }

        internal static void UseMainThread()
        {
            if (SynchronizationContext.Current != s_mainThread)
            {
                SynchronizationContext.SetSynchronizationContext(s_mainThread);
            }
        }

        private class MainThreadContext : SynchronizationContext
        {
            public readonly ConcurrentQueue<Action> Posted = new ConcurrentQueue<Action>();

            public override void Post(SendOrPostCallback callback, object state) => Posted.Enqueue(() => callback(state));
        }
    }
}
