// Stand-in for the Unity engine: the Java bridge. It reaches the Android side stand-in
// (Android/) by the Java class names that the game uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AndroidSide;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private static readonly Dictionary<string, Type> classes_ = new Dictionary<string, Type>()
        {
            { "com.unity3d.player.UnityPlayer", typeof(UnityPlayer) },
            { "android.os.Environment", typeof(AndroidSide.Environment) },
        };

        private readonly Type type_;
        private readonly object instance_;

        internal AndroidJavaObject(Type type, object instance)
        {
            type_ = type;
            instance_ = instance;
        }

        internal static Type find_class(string className)
        {
            Type type;
            if (!classes_.TryGetValue(className, out type))
            {
                throw new Exception("java.lang.ClassNotFoundException: " + className);
            }
            return type;
        }

        public void Call(string methodName, params object[] args)
        {
            invoke(instance_, methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return wrap<T>(invoke(instance_, methodName, args));
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return wrap<T>(invoke(null, methodName, args));
        }

        public T GetStatic<T>(string fieldName)
        {
            return wrap<T>(type_.GetField(fieldName, BindingFlags.Public | BindingFlags.Static).GetValue(null));
        }

        /// <summary>
        /// Does nothing here, whereas Unity's Dispose releases the Java object reference.
        /// </summary>
        public void Dispose()
        {
        }

        private object invoke(object target, string method_name, object[] args)
        {
            BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            // Picks the first public method with this name and argument count and ignores argument
            // types. Unity instead looks the method up through JNI by a signature built from those
            // types.
            MethodInfo method = type_.GetMethods(flags).FirstOrDefault(m => m.Name == method_name && m.GetParameters().Length == args.Length);
            if (method == null)
            {
                throw new Exception(string.Format("java.lang.NoSuchMethodError: {0}.{1}", type_.Name, method_name));
            }
            return method.Invoke(target, args);
        }

        private static T wrap<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject(value.GetType(), value);
            }
            return (T)value;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(find_class(className), null)
        {
        }
    }
}
