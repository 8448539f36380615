/*
 * Keeps one process-wide object per name, where the default name is the type's full name.
 * Registering again under a name replaces the earlier object, and resolving an unknown name gives
 * default(T).
 */
using System.Collections.Generic;

namespace Battlehub.RTCommon
{
    public static class IOC
    {
        private static readonly Dictionary<string, object> s_registered = new Dictionary<string, object>();

        public static void Register<T>(T obj) => Register(typeof(T).FullName, obj);

        public static void Register<T>(string name, T obj) => s_registered[name] = obj;

        public static void Unregister<T>(T obj) => Unregister(typeof(T).FullName, obj);

        public static void Unregister<T>(string name, T obj)
        {
            // Removes the entry only while it still holds this object, so a replaced owner cannot
            // unregister the object that replaced it.
            if (Equals(Resolve<object>(name), obj))
            {
                s_registered.Remove(name);
            }
        }

        public static T Resolve<T>() => Resolve<T>(typeof(T).FullName);

        /// <summary>
        /// A registered object of another type makes the cast throw InvalidCastException.
        /// </summary>
        public static T Resolve<T>(string name) => s_registered.TryGetValue(name, out object obj) ? (T)obj : default(T);
    }
}
