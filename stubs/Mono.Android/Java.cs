// Stands in for Mono.Android's Java.Lang, Java.Util and Java.Nio types that the decoder binding uses.
using System;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
    /// <summary>
    /// A managed wrapper of a Java object. An object made in .NET (a subclass such as a callback) is its
    /// own Java object; a wrapper made around a handle stands for the Java stand-in behind it.
    /// </summary>
    public class Object : IJavaObject
    {
        public Object() { SetHandle(JavaVM.Ref(this), JniHandleOwnership.DoNotTransfer); }

        public Object(IntPtr handle, JniHandleOwnership transfer) { SetHandle(handle, transfer); }

        public IntPtr Handle { get; private set; }

        protected virtual IntPtr ThresholdClass => IntPtr.Zero;

        protected virtual Type ThresholdType => typeof(Object);

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            Handle = value;
            if (value != IntPtr.Zero)
                JavaVM.AddPeer(value, this);
        }

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject =>
            (T)JavaVM.GetObject(handle, typeof(T));

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject =>
            GetObject<T>(handle, transfer);

        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>A Java enum constant; its Java object is a .NET enum value.</summary>
    public abstract class Enum : Object
    {
        protected Enum(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string Name() => JavaVM.Get(Handle).ToString();
    }

    public sealed class Integer : Object { }

    public sealed class Long : Object { }
}

namespace Java.Util
{
    public class HashSet : Java.Lang.Object { }

    public class Date : Java.Lang.Object { }
}

namespace Java.Nio
{
    public abstract class ByteBuffer : Java.Lang.Object { }
}
