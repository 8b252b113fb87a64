// Stands in for the Java VM under Mono.Android: there is none here. Java objects are .NET objects
// (stand-ins of the Java classes, strings, arrays, lists, .NET enums for Java enums), kept in a handle
// table; a Java class "a/b/C$D" is the .NET type "a.b.C+D" found in the assemblies of ClassPath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Runtime;

namespace Java.Interop
{
    public static class JavaVM
    {
        /// <summary>Assemblies that hold the stand-ins of the app's Java libraries (the dex of an APK).</summary>
        public static readonly List<string> ClassPath = new List<string> { "CortexDecoder" };

        static readonly List<object> objects = new List<object> { null };
        static readonly Dictionary<object, IntPtr> handles = new Dictionary<object, IntPtr>();
        static readonly Dictionary<IntPtr, Java.Lang.Object> peers = new Dictionary<IntPtr, Java.Lang.Object>();

        /// <summary>The handle of a Java object; it stays valid for the life of the process.</summary>
        internal static IntPtr Ref(object o)
        {
            if (o == null)
                return IntPtr.Zero;
            lock (objects)
            {
                if (!handles.TryGetValue(o, out var h))
                {
                    h = (IntPtr)objects.Count;
                    objects.Add(o);
                    handles[o] = h;
                }
                return h;
            }
        }

        internal static object Get(IntPtr handle)
        {
            lock (objects)
                return objects[(int)handle];
        }

        internal static void AddPeer(IntPtr handle, Java.Lang.Object peer)
        {
            lock (objects)
                peers[handle] = peer;
        }

        /// <summary>The managed wrapper of a Java object: the one already bound to it, else a new one.</summary>
        internal static object GetObject(IntPtr handle, Type type)
        {
            if (handle == IntPtr.Zero)
                return null;
            lock (objects)
                if (peers.TryGetValue(handle, out var peer) && type.IsInstanceOfType(peer))
                    return peer;
            return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { handle, JniHandleOwnership.DoNotTransfer }, null);
        }

        internal static Type FindClass(string name)
        {
            var typeName = name.Replace('/', '.').Replace('$', '+');
            return Type.GetType(typeName) ?? ClassPath.Select(a => Type.GetType(typeName + ", " + a)).FirstOrDefault(t => t != null)
                ?? throw new TypeLoadException("java class not found: " + name);
        }

        /// <summary>
        /// Calls a Java method. A managed peer (a .NET class implementing a Java interface) is reached
        /// through the method that carries [Register(name, signature)]; a Java stand-in by its method of that
        /// name; "&lt;init&gt;" constructs. For a static method target is the class.
        /// </summary>
        public static object Call(object target, string name, string signature, params object[] args)
        {
            if (target is Java.Lang.Object peer)
            {
                var type = peer.GetType();
                var method = type.GetInterfaces().SelectMany(i => i.GetMethods()).Concat(type.GetMethods())
                    .First(m => m.GetCustomAttribute<RegisterAttribute>() is RegisterAttribute r && r.Name == name && r.Signature == signature);
                var parameters = method.GetParameters();
                return ToJava(method.Invoke(peer, args.Select((a, i) => ToManaged(a, parameters[i].ParameterType)).ToArray()));
            }
            var cls = target as Type ?? target.GetType();
            if (name == "<init>")
                return Activator.CreateInstance(cls, args);
            return cls.GetMethods().First(m => m.Name == name && m.GetParameters().Length == args.Length)
                .Invoke(target is Type ? null : target, args);
        }

        internal static FieldInfo Field(IntPtr fieldId)
        {
            var (cls, name, _) = ((Type, string, string))Get(fieldId);
            return cls.GetField(name);
        }

        /// <summary>A Java value as the managed type a binding expects.</summary>
        internal static object ToManaged(object value, Type type)
        {
            if (value == null)
                return null;
            if (typeof(IJavaObject).IsAssignableFrom(type))
                return GetObject(Ref(value), type);
            if (type.IsArray && value is Array array)
            {
                var element = type.GetElementType();
                var result = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                    result.SetValue(ToManaged(array.GetValue(i), element), i);
                return result;
            }
            if (type.IsGenericType && value is IList list)
            {
                var element = type.GetGenericArguments()[0];
                var result = (IList)Activator.CreateInstance(typeof(JavaList<>).MakeGenericType(element));
                foreach (var item in list)
                    result.Add(ToManaged(item, element));
                return result;
            }
            return value;
        }

        /// <summary>A managed value as a Java value: a wrapper becomes its Java object, collections are copied.</summary>
        internal static object ToJava(object value)
        {
            if (value is IJavaObject o)
                return Get(o.Handle);
            if (value is Array array && !array.GetType().GetElementType().IsPrimitive && !(value is string[]))
                return array.Cast<object>().Select(ToJava).ToArray();
            if (value is IList list && !(value is Array))
                return list.Cast<object>().Select(ToJava).ToList();
            return value;
        }
    }
}
