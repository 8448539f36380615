using System.Collections.Generic;

namespace Battlehub.RTCommon
{
    /// <summary>
    /// One object per type, or per name, for the parts of the editor to find each other.
    /// </summary>
    public static class IOC
    {
        private static readonly Dictionary<string, object> s_registered = new Dictionary<string, object>();

        public static void Register<T>(T obj)
        {
            Register(typeof(T).FullName, obj);
        }

        public static void Register<T>(string name, T obj)
        {
            s_registered[name] = obj;
        }

        public static void Unregister<T>(T obj)
        {
            Unregister(typeof(T).FullName, obj);
        }

        /// <summary>
        /// Only the object that is registered under the name is removed.
        /// </summary>
        public static void Unregister<T>(string name, T obj)
        {
            if (Equals(Resolve<object>(name), obj))
            {
                s_registered.Remove(name);
            }
        }

        public static T Resolve<T>()
        {
            return Resolve<T>(typeof(T).FullName);
        }

        public static T Resolve<T>(string name)
        {
            return s_registered.TryGetValue(name, out object obj) ? (T)obj : default(T);
        }
    }
}
