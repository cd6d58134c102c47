using System;

namespace BraviNo.FS.CyvaTor.Common
{
    public static class ReflectionHelper
    {
        /// <summary>A new instance of t (public parameterless constructor), as T.</summary>
        public static T createInstance<T>(Type t)
        {
            return (T)Activator.CreateInstance(t);
        }

        /// <summary>Whether t implements the interface iface.</summary>
        public static bool typeImplementsInterface(Type iface, Type t)
        {
            return iface.IsInterface && iface.IsAssignableFrom(t);
        }
    }
}
