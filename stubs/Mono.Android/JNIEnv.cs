// Stands in for Mono.Android's Android.Runtime.JNIEnv. Handles name objects of the stand-in Java VM
// (Java.Interop.JavaVM); a method or field ID names class + name + signature, and each call is carried
// out on the Java stand-in by that name. References are never released, so DeleteLocalRef does nothing.
using System;
using System.Collections.Generic;
using Java.Interop;

namespace Android.Runtime
{
    public static unsafe class JNIEnv
    {
        public static IntPtr FindClass(string classname, ref IntPtr cachedJniClassHandle)
        {
            if (cachedJniClassHandle == IntPtr.Zero)
                cachedJniClassHandle = JavaVM.Ref(JavaVM.FindClass(classname));
            return cachedJniClassHandle;
        }

        /// <summary>
        /// The class, name and signature are only packed into a handle and never looked up, while
        /// Mono.Android throws when the method or field is missing.
        /// </summary>
        public static IntPtr GetMethodID(IntPtr kls, string name, string signature) => JavaVM.Ref(((Type)JavaVM.Get(kls), name, signature));
        public static IntPtr GetStaticMethodID(IntPtr kls, string name, string signature) => GetMethodID(kls, name, signature);
        public static IntPtr GetFieldID(IntPtr kls, string name, string signature) => GetMethodID(kls, name, signature);
        public static IntPtr GetStaticFieldID(IntPtr kls, string name, string signature) => GetMethodID(kls, name, signature);

        static object Call(IntPtr target, IntPtr method, JValue* args)
        {
            var (_, name, signature) = ((Type, string, string))JavaVM.Get(method);
            var types = ParameterTypes(signature);
            var values = new object[types.Count];
            for (int i = 0; i < values.Length; i++)
                values[i] = args[i].Get(types[i]);
            return JavaVM.Call(JavaVM.Get(target), name, signature, values);
        }

        /// <summary>The first letter of each parameter type in a JNI signature such as "(ILjava/lang/String;[B)V".</summary>
        static List<char> ParameterTypes(string signature)
        {
            var types = new List<char>();
            for (int i = 1; signature[i] != ')'; i++)
            {
                types.Add(signature[i]);
                while (signature[i] == '[')
                    i++;
                if (signature[i] == 'L')
                    i = signature.IndexOf(';', i);
            }
            return types;
        }

        static object Call(IntPtr target, IntPtr method, JValue[] args)
        {
            fixed (JValue* p = args)
                return Call(target, method, p);
        }

        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod) => Call(jobject, jmethod, (JValue*)null);
        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => Call(jobject, jmethod, parms);
        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms) => Call(jobject, jmethod, parms);
        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod) => JavaVM.Ref(Call(jobject, jmethod, (JValue*)null));
        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => JavaVM.Ref(Call(jobject, jmethod, parms));
        public static bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod) => (bool)Call(jobject, jmethod, (JValue*)null);
        public static bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => (bool)Call(jobject, jmethod, parms);
        public static bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms) => (bool)Call(jobject, jmethod, parms);
        public static int CallIntMethod(IntPtr jobject, IntPtr jmethod) => (int)Call(jobject, jmethod, (JValue*)null);
        public static int CallIntMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => (int)Call(jobject, jmethod, parms);
        public static long CallLongMethod(IntPtr jobject, IntPtr jmethod) => (long)Call(jobject, jmethod, (JValue*)null);
        public static float CallFloatMethod(IntPtr jobject, IntPtr jmethod) => (float)Call(jobject, jmethod, (JValue*)null);
        public static float CallFloatMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => (float)Call(jobject, jmethod, parms);

        // A nonvirtual call reaches the Java class's own method; a stand-in has no Java subclasses, so it is the same call.
        public static void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => Call(jobject, jmethod, (JValue*)null);
        public static void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => Call(jobject, jmethod, parms);
        public static void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms) => Call(jobject, jmethod, parms);
        public static IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => CallObjectMethod(jobject, jmethod);
        public static IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => CallObjectMethod(jobject, jmethod, parms);
        public static bool CallNonvirtualBooleanMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => CallBooleanMethod(jobject, jmethod);
        public static bool CallNonvirtualBooleanMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => CallBooleanMethod(jobject, jmethod, parms);
        public static bool CallNonvirtualBooleanMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms) => CallBooleanMethod(jobject, jmethod, parms);
        public static int CallNonvirtualIntMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => CallIntMethod(jobject, jmethod);
        public static int CallNonvirtualIntMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => CallIntMethod(jobject, jmethod, parms);
        public static long CallNonvirtualLongMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => CallLongMethod(jobject, jmethod);
        public static float CallNonvirtualFloatMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => CallFloatMethod(jobject, jmethod);
        public static float CallNonvirtualFloatMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => CallFloatMethod(jobject, jmethod, parms);

        public static void CallStaticVoidMethod(IntPtr jclass, IntPtr jmethod, JValue* parms) => Call(jclass, jmethod, parms);
        public static IntPtr CallStaticObjectMethod(IntPtr jclass, IntPtr jmethod) => CallObjectMethod(jclass, jmethod);
        public static IntPtr CallStaticObjectMethod(IntPtr jclass, IntPtr jmethod, JValue* parms) => CallObjectMethod(jclass, jmethod, parms);
        public static bool CallStaticBooleanMethod(IntPtr jclass, IntPtr jmethod, JValue* parms) => CallBooleanMethod(jclass, jmethod, parms);
        public static int CallStaticIntMethod(IntPtr jclass, IntPtr jmethod, JValue* parms) => CallIntMethod(jclass, jmethod, parms);

        /// <summary>Creates the Java object of a managed subclass as an instance of the Java class it is bound to.</summary>
        public static IntPtr StartCreateInstance(Type type, string jniCtorSignature, params JValue[] parms)
        {
            var register = (RegisterAttribute)Attribute.GetCustomAttribute(type, typeof(RegisterAttribute), false);
            while (register == null)
                register = (RegisterAttribute)Attribute.GetCustomAttribute(type = type.BaseType, typeof(RegisterAttribute), false);
            var kls = JavaVM.Ref(JavaVM.FindClass(register.Name));
            return StartCreateInstance(kls, GetMethodID(kls, "<init>", jniCtorSignature), parms);
        }

        public static IntPtr StartCreateInstance(IntPtr jclass, IntPtr constructorId, params JValue[] constructorParameters) =>
            JavaVM.Ref(Call(jclass, constructorId, constructorParameters));

        // StartCreateInstance has already run the constructor.
        public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature, params JValue[] constructorParameters) { }
        public static void FinishCreateInstance(IntPtr instance, IntPtr jclass, IntPtr constructorId, params JValue[] constructorParameters) { }

        public static bool GetBooleanField(IntPtr jobject, IntPtr jfieldID) => (bool)JavaVM.Field(jfieldID).GetValue(JavaVM.Get(jobject));
        public static int GetIntField(IntPtr jobject, IntPtr jfieldID) => (int)JavaVM.Field(jfieldID).GetValue(JavaVM.Get(jobject));
        public static IntPtr GetObjectField(IntPtr jobject, IntPtr jfieldID) => JavaVM.Ref(JavaVM.Field(jfieldID).GetValue(JavaVM.Get(jobject)));
        public static void SetField(IntPtr jobject, IntPtr jfieldID, bool val) => JavaVM.Field(jfieldID).SetValue(JavaVM.Get(jobject), val);
        public static void SetField(IntPtr jobject, IntPtr jfieldID, int val) => JavaVM.Field(jfieldID).SetValue(JavaVM.Get(jobject), val);
        public static void SetField(IntPtr jobject, IntPtr jfieldID, IntPtr val) => JavaVM.Field(jfieldID).SetValue(JavaVM.Get(jobject), JavaVM.Get(val));
        public static int GetStaticIntField(IntPtr jclass, IntPtr jfieldID) => (int)JavaVM.Field(jfieldID).GetValue(null);
        public static void SetStaticField(IntPtr jclass, IntPtr jfieldID, int val) => JavaVM.Field(jfieldID).SetValue(null, val);
        public static IntPtr GetStaticObjectField(IntPtr jclass, IntPtr jfieldID) => JavaVM.Ref(JavaVM.Field(jfieldID).GetValue(null));

        public static void DeleteLocalRef(IntPtr jobject) { }

        public static IntPtr NewString(string text) => JavaVM.Ref(text);
        /// <summary>
        /// The ownership argument is ignored, and since references are never released,
        /// TransferLocalRef deletes nothing here.
        /// </summary>
        public static string GetString(IntPtr value, JniHandleOwnership transfer) => (string)JavaVM.Get(value);
        /// <summary>
        /// This stub returns the object's own handle, while Mono.Android makes a new local
        /// reference.
        /// </summary>
        public static IntPtr ToLocalJniHandle(IJavaObject value) => value?.Handle ?? IntPtr.Zero;

        static IntPtr NewArrayOf(Array array) => JavaVM.Ref(array?.Clone());
        public static IntPtr NewArray(byte[] array) => NewArrayOf(array);
        public static IntPtr NewArray(char[] array) => NewArrayOf(array);
        public static IntPtr NewArray(int[] array) => NewArrayOf(array);
        public static IntPtr NewArray(long[] array) => NewArrayOf(array);
        public static IntPtr NewArray(float[] array) => NewArrayOf(array);
        public static IntPtr NewArray(string[] array) => NewArrayOf(array);
        public static IntPtr NewArray<T>(T[] array) => JavaVM.Ref(JavaVM.ToJava(array));

        static void CopyArray(Array source, Array destination) => Array.Copy(source, destination, destination.Length);
        public static void CopyArray(IntPtr src, byte[] dest) => CopyArray((Array)JavaVM.Get(src), dest);
        public static void CopyArray(IntPtr src, char[] dest) => CopyArray((Array)JavaVM.Get(src), dest);
        public static void CopyArray(IntPtr src, int[] dest) => CopyArray((Array)JavaVM.Get(src), dest);
        public static void CopyArray<T>(IntPtr src, T[] dest) => CopyArray((Array)JavaVM.ToManaged(JavaVM.Get(src), typeof(T[])), dest);
        public static void CopyArray(byte[] src, IntPtr dest) => Array.Copy(src, (Array)JavaVM.Get(dest), src.Length);

        /// <summary>
        /// As with GetString, the ownership argument has no effect in this stub.
        /// </summary>
        public static Array GetArray(IntPtr array_ptr, JniHandleOwnership transfer, Type element_type) =>
            (Array)JavaVM.ToManaged(JavaVM.Get(array_ptr), element_type.MakeArrayType());
    }
}
