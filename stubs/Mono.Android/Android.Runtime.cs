// Stands in for Mono.Android's Android.Runtime types that the decoder binding and the scanner plug-in use.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Java.Interop;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property
        | AttributeTargets.Field | AttributeTargets.Constructor)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) : this(name)
        {
            Signature = signature;
            Connector = connector;
        }
        public string Name { get; }
        public string Signature { get; }
        public string Connector { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    /// <summary>One JNI argument; the method signature says which member holds it.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct JValue
    {
        [FieldOffset(0)] bool z;
        [FieldOffset(0)] sbyte b;
        [FieldOffset(0)] int i;
        [FieldOffset(0)] float f;
        [FieldOffset(0)] double d;
        [FieldOffset(0)] IntPtr l;

        public JValue(bool value) : this() { z = value; }
        public JValue(sbyte value) : this() { b = value; }
        public JValue(int value) : this() { i = value; }
        public JValue(float value) : this() { f = value; }
        public JValue(double value) : this() { d = value; }
        public JValue(IntPtr value) : this() { l = value; }
        public JValue(IJavaObject value) : this() { l = value?.Handle ?? IntPtr.Zero; }

        internal object Get(char type)
        {
            switch (type)
            {
                case 'Z': return z;
                case 'B': return b;
                case 'I': return i;
                case 'F': return f;
                case 'D': return d;
                // Letters other than Z, B, I, F and D read the slot as an object handle, because
                // this stub has no long, char or short member, unlike the JValue of Mono.Android.
                default: return JavaVM.Get(l);
            }
        }
    }

    public static class JNINativeWrapper
    {
        /// <summary>Java calls managed code directly here, so the delegate needs no exception wrapper.</summary>
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    public class JavaList<T> : List<T>
    {
        /// <summary>
        /// Unlike Mono.Android, where JavaList&lt;T&gt; wraps a java.util.ArrayList, this stub
        /// derives from List&lt;T&gt;, and the ownership argument is ignored.
        /// </summary>
        public static IList<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer) =>
            (IList<T>)JavaVM.ToManaged(JavaVM.Get(handle), typeof(IList<T>));

        public static IntPtr ToLocalJniHandle(IList<T> items) => JavaVM.Ref(JavaVM.ToJava(items));
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject =>
            instance as TResult ?? (TResult)JavaVM.GetObject(instance.Handle, typeof(TResult));
    }
}
