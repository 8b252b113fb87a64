/*
 * Exposes the decode and enable/configure methods of a Java decoder object to managed code through
 * JNI, and routes Java-side calls of those methods back into managed overrides. Most Java methods
 * here get a public virtual wrapper and a static Get...Handler plus n_ callback pair. The wrapper
 * looks up a JNI method ID once and caches it in a static field, packs the arguments into a stack
 * JValue array, and calls the Java method on Handle. The handler builds and caches a delegate over
 * the n_ callback, which finds the managed peer and calls the virtual wrapper. The class_ref,
 * ThresholdType, ThresholdClass and the static ID and delegate fields are shared by all of them.
 */
using System;

using Android.Runtime;

using Java.Nio;

namespace Com.Rensanor.Decoder
{
    public partial class CortexDecoderLibrary : Java.Lang.Object
    {
        #region native methods and marshalling

        /// <summary>
        /// Binds DoDecode to Java's doDecode, which takes a ByteBuffer and three ints and returns
        /// void. The third string names the static handler method the runtime looks up by name when
        /// it connects Java calls of this method to managed code.
        /// </summary>
        [global::Android.Runtime.Register("doDecode", "(Ljava/nio/ByteBuffer;III)V", "GetDoDecode_Ljava_nio_ByteBuffer_IIIHandler")]
        public virtual unsafe void DoDecode(ByteBuffer p0, int p1, int p2, int p3)
        {
            // The ID is resolved against class_ref only while the static field is still zero.
            // Every later virtual-path call reuses the cached value.
            if (id_doDecode_Ljava_nio_ByteBuffer_III == IntPtr.Zero)
                id_doDecode_Ljava_nio_ByteBuffer_III = JNIEnv.GetMethodID(class_ref, "doDecode", "(Ljava/nio/ByteBuffer;III)V");
            // Arguments go into a stack-allocated JValue array in the Java parameter order. It
            // lives only for this call, so nothing has to be freed.
            JValue* __args = stackalloc JValue[4];
            __args[0] = new JValue(p0);
            __args[1] = new JValue(p1);
            __args[2] = new JValue(p2);
            __args[3] = new JValue(p3);
            // When the runtime type is exactly the bound type, a virtual JNI call lets Java pick
            // the implementation. For a managed subclass, the Java object's method can route back
            // into the managed override through an n_ callback. If that override called the base
            // method virtually, it would recurse, so the other path calls ThresholdClass's
            // implementation non-virtually.
            if (GetType() == ThresholdType)
            {
                JNIEnv.CallVoidMethod(Handle, id_doDecode_Ljava_nio_ByteBuffer_III, __args);
                return;
            }
            // This path looks up the method ID on ThresholdClass on every call instead of caching
            // it.
            JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "doDecode", "(Ljava/nio/ByteBuffer;III)V"), __args);
            GC.KeepAlive(p0);
        }

        /// <summary>
        /// Creates the callback delegate once and keeps it in a static field, so every registration
        /// returns the same instance. The Func shape mirrors the JNI call: env, this, array handle
        /// and two ints in, an object handle out.
        /// </summary>
        static Delegate GetDoDecodeForResult_arrayBIIHandler()
        {
            if (cb_doDecodeForResult_arrayBII == null)
                cb_doDecodeForResult_arrayBII = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, IntPtr, int, int, IntPtr>)n_DoDecodeForResult_arrayBII);
            return cb_doDecodeForResult_arrayBII;
        }

        /// <summary>
        /// DoNotTransfer leaves ownership of the incoming references with the Java caller, so this
        /// method never releases the peer or array handle it is given.
        /// </summary>
        static IntPtr n_DoDecodeForResult_arrayBII(IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1, int p2)
        {
            CortexDecoderLibrary __this = GetObject<CortexDecoderLibrary>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // GetArray yields a managed byte[] copy of the Java array, so the managed method works
            // on a copy and not on Java memory.
            byte[] p0 = (byte[])JNIEnv.GetArray(native_p0, JniHandleOwnership.DoNotTransfer, typeof(byte));
            // The virtual call reaches a managed override if one exists. The returned Result is
            // turned into a new local JNI reference, which becomes the value Java receives.
            IntPtr __ret = JNIEnv.ToLocalJniHandle(__this.DoDecodeForResult(p0, p1, p2));
            // Copies the managed array back into the Java array, so bytes changed by the managed
            // method reach the Java caller. A null array skips this step.
            if (p0 != null)
                JNIEnv.CopyArray(p0, native_p0);
            return __ret;
        }

        /// <summary>
        /// Signature "([BII)Lcom/rensanor/util/Result;" means a byte array and two ints in, and a
        /// Result object out.
        /// </summary>
        [global::Android.Runtime.Register("doDecodeForResult", "([BII)Lcom/rensanor/util/Result;", "GetDoDecodeForResult_arrayBIIHandler")]
        public virtual unsafe global::Com.Rensanor.Util.Result DoDecodeForResult(byte[] p0, int p1, int p2)
        {
            // Same lazy, cached lookup as the other wrappers; a zero field means the ID has not
            // been resolved yet.
            if (id_doDecodeForResult_arrayBII == IntPtr.Zero)
                id_doDecodeForResult_arrayBII = JNIEnv.GetMethodID(class_ref, "doDecodeForResult", "([BII)Lcom/rensanor/util/Result;");
            // NewArray creates a Java array holding a copy of p0's bytes. The Java method reads
            // and writes that array, not p0 itself.
            IntPtr native_p0 = JNIEnv.NewArray(p0);
            // The try/finally makes the copy-back and the release of the local array reference
            // happen even if the Java call throws.
            try
            {
                // Three slots hold the Java array handle and the two ints, in that order.
                JValue* __args = stackalloc JValue[3];
                __args[0] = new JValue(native_p0);
                __args[1] = new JValue(p1);
                __args[2] = new JValue(p2);
                global::Com.Rensanor.Util.Result __ret;
                // TransferLocalRef gives GetObject ownership of the local reference Java returned,
                // so the result needs no separate DeleteLocalRef.
                if (GetType() == ThresholdType)
                    __ret = GetObject<global::Com.Rensanor.Util.Result>(JNIEnv.CallObjectMethod(Handle, id_doDecodeForResult_arrayBII, __args), JniHandleOwnership.TransferLocalRef);
                else
                    __ret = GetObject<global::Com.Rensanor.Util.Result>(JNIEnv.CallNonvirtualObjectMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "doDecodeForResult", "([BII)Lcom/rensanor/util/Result;"), __args), JniHandleOwnership.TransferLocalRef);
                global::Com.Rensanor.Util.Result result = __ret;
                // Keeps p0 reachable until the Java call has returned.
                GC.KeepAlive(p0);
                return result;
            }
            finally
            {
                // On both normal return and exception, the Java array's contents are copied into
                // p0 and then its local reference is deleted. For example, if p0 is {1,2,3,4} and
                // Java sets index 1 to 9, p0 is {1,9,3,4} afterwards. When p0 is null, both steps
                // are skipped.
                if (p0 != null)
                {
                    JNIEnv.CopyArray(native_p0, p0);
                    JNIEnv.DeleteLocalRef(native_p0);
                }
            }
        }

        /// <summary>
        /// Builds the enableBeepPlayer callback delegate once. Action&lt;IntPtr, IntPtr, bool&gt;
        /// matches env, this and the boolean flag, with no return value.
        /// </summary>
        static Delegate GetEnableBeepPlayer_ZHandler()
        {
            if (cb_enableBeepPlayer_Z == null)
                cb_enableBeepPlayer_Z = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, bool>)n_EnableBeepPlayer_Z);
            return cb_enableBeepPlayer_Z;
        }

        /// <summary>
        /// Entry point for Java calls. It resolves the managed peer without taking ownership and
        /// forwards the flag to the virtual wrapper, so a managed override runs.
        /// </summary>
        static void n_EnableBeepPlayer_Z(IntPtr jnienv, IntPtr native__this, bool p0)
        {
            CortexDecoderLibrary __this = GetObject<CortexDecoderLibrary>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.EnableBeepPlayer(p0);
        }

        /// <summary>
        /// "(Z)V" is one boolean parameter and a void return.
        /// </summary>
        [global::Android.Runtime.Register("enableBeepPlayer", "(Z)V", "GetEnableBeepPlayer_ZHandler")]
        public virtual unsafe void EnableBeepPlayer(bool p0)
        {
            if (id_enableBeepPlayer_Z == IntPtr.Zero)
                id_enableBeepPlayer_Z = JNIEnv.GetMethodID(class_ref, "enableBeepPlayer", "(Z)V");
            // One slot holds the boolean flag.
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            // Chooses between virtual and non-virtual dispatch in the same way as DoDecode.
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_enableBeepPlayer_Z, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "enableBeepPlayer", "(Z)V"), __args);
        }

        /// <summary>
        /// Caches the enableCodewordsOutput delegate, which has the same env, this and boolean
        /// shape as the other enable callbacks.
        /// </summary>
        static Delegate GetEnableCodewordsOutput_ZHandler()
        {
            if (cb_enableCodewordsOutput_Z == null)
                cb_enableCodewordsOutput_Z = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, bool>)n_EnableCodewordsOutput_Z);
            return cb_enableCodewordsOutput_Z;
        }

        /// <summary>
        /// Forwards a Java call to the managed peer's virtual EnableCodewordsOutput, without taking
        /// ownership of the reference.
        /// </summary>
        static void n_EnableCodewordsOutput_Z(IntPtr jnienv, IntPtr native__this, bool p0)
        {
            CortexDecoderLibrary __this = GetObject<CortexDecoderLibrary>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.EnableCodewordsOutput(p0);
        }

        [global::Android.Runtime.Register("enableCodewordsOutput", "(Z)V", "GetEnableCodewordsOutput_ZHandler")]
        public virtual unsafe void EnableCodewordsOutput(bool p0)
        {
            // Resolves the method ID once, on the first call through the virtual path.
            if (id_enableCodewordsOutput_Z == IntPtr.Zero)
                id_enableCodewordsOutput_Z = JNIEnv.GetMethodID(class_ref, "enableCodewordsOutput", "(Z)V");
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            // A managed subclass goes through the non-virtual ThresholdClass path, so a base call
            // from an override does not come back here.
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_enableCodewordsOutput_Z, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "enableCodewordsOutput", "(Z)V"), __args);
        }

        /// <summary>
        /// Caches the enableDecodeCountPerMin callback delegate so it is created only once.
        /// </summary>
        static Delegate GetEnableDecodeCountPerMin_ZHandler()
        {
            if (cb_enableDecodeCountPerMin_Z == null)
                cb_enableDecodeCountPerMin_Z = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, bool>)n_EnableDecodeCountPerMin_Z);
            return cb_enableDecodeCountPerMin_Z;
        }

        /// <summary>
        /// Resolves the managed peer and passes the Java boolean through unchanged.
        /// </summary>
        static void n_EnableDecodeCountPerMin_Z(IntPtr jnienv, IntPtr native__this, bool p0)
        {
            CortexDecoderLibrary __this = GetObject<CortexDecoderLibrary>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.EnableDecodeCountPerMin(p0);
        }

        [global::Android.Runtime.Register("enableDecodeCountPerMin", "(Z)V", "GetEnableDecodeCountPerMin_ZHandler")]
        public virtual unsafe void EnableDecodeCountPerMin(bool p0)
        {
            // The ID field stays zero until the first call looks it up against class_ref.
            if (id_enableDecodeCountPerMin_Z == IntPtr.Zero)
                id_enableDecodeCountPerMin_Z = JNIEnv.GetMethodID(class_ref, "enableDecodeCountPerMin", "(Z)V");
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            // Exact bound type uses the cached ID. Subclasses look up the ID on ThresholdClass
            // again for each call.
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_enableDecodeCountPerMin_Z, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "enableDecodeCountPerMin", "(Z)V"), __args);
        }

        /// <summary>
        /// Caches the enableFixedExposureMode callback delegate.
        /// </summary>
        static Delegate GetEnableFixedExposureMode_ZHandler()
        {
            if (cb_enableFixedExposureMode_Z == null)
                cb_enableFixedExposureMode_Z = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, bool>)n_EnableFixedExposureMode_Z);
            return cb_enableFixedExposureMode_Z;
        }

        /// <summary>
        /// Entry point from Java. The peer lookup does not transfer reference ownership.
        /// </summary>
        static void n_EnableFixedExposureMode_Z(IntPtr jnienv, IntPtr native__this, bool p0)
        {
            CortexDecoderLibrary __this = GetObject<CortexDecoderLibrary>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.EnableFixedExposureMode(p0);
        }

        [global::Android.Runtime.Register("enableFixedExposureMode", "(Z)V", "GetEnableFixedExposureMode_ZHandler")]
        public virtual unsafe void EnableFixedExposureMode(bool p0)
        {
            // Lazy method-ID lookup shared by every instance through the static field.
            if (id_enableFixedExposureMode_Z == IntPtr.Zero)
                id_enableFixedExposureMode_Z = JNIEnv.GetMethodID(class_ref, "enableFixedExposureMode", "(Z)V");
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_enableFixedExposureMode_Z, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "enableFixedExposureMode", "(Z)V"), __args);
        }

        /// <summary>
        /// Caches the enableMultiCodeOutputByPriority callback delegate.
        /// </summary>
        static Delegate GetEnableMultiCodeOutputByPriority_ZHandler()
        {
            if (cb_enableMultiCodeOutputByPriority_Z == null)
                cb_enableMultiCodeOutputByPriority_Z = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, bool>)n_EnableMultiCodeOutputByPriority_Z);
            return cb_enableMultiCodeOutputByPriority_Z;
        }

        /// <summary>
        /// Forwards the Java flag to the virtual EnableMultiCodeOutputByPriority wrapper.
        /// </summary>
        static void n_EnableMultiCodeOutputByPriority_Z(IntPtr jnienv, IntPtr native__this, bool p0)
        {
            CortexDecoderLibrary __this = GetObject<CortexDecoderLibrary>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.EnableMultiCodeOutputByPriority(p0);
        }

        [global::Android.Runtime.Register("enableMultiCodeOutputByPriority", "(Z)V", "GetEnableMultiCodeOutputByPriority_ZHandler")]
        public virtual unsafe void EnableMultiCodeOutputByPriority(bool p0)
        {
            // Looks up the method ID once and reuses it on later virtual calls.
            if (id_enableMultiCodeOutputByPriority_Z == IntPtr.Zero)
                id_enableMultiCodeOutputByPriority_Z = JNIEnv.GetMethodID(class_ref, "enableMultiCodeOutputByPriority", "(Z)V");
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_enableMultiCodeOutputByPriority_Z, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "enableMultiCodeOutputByPriority", "(Z)V"), __args);
        }

        /// <summary>
        /// Caches the enableMultiFrameDecoding callback delegate.
        /// </summary>
        static Delegate GetEnableMultiFrameDecoding_ZHandler()
        {
            if (cb_enableMultiFrameDecoding_Z == null)
                cb_enableMultiFrameDecoding_Z = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, bool>)n_EnableMultiFrameDecoding_Z);
            return cb_enableMultiFrameDecoding_Z;
        }

        /// <summary>
        /// Resolves the peer and forwards the Java flag.
        /// </summary>
        static void n_EnableMultiFrameDecoding_Z(IntPtr jnienv, IntPtr native__this, bool p0)
        {
            CortexDecoderLibrary __this = GetObject<CortexDecoderLibrary>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.EnableMultiFrameDecoding(p0);
        }

        [global::Android.Runtime.Register("enableMultiFrameDecoding", "(Z)V", "GetEnableMultiFrameDecoding_ZHandler")]
        public virtual unsafe void EnableMultiFrameDecoding(bool p0)
        {
            // Lazy ID lookup; the JNI signature must match the Java method exactly, or the lookup
            // fails.
            if (id_enableMultiFrameDecoding_Z == IntPtr.Zero)
                id_enableMultiFrameDecoding_Z = JNIEnv.GetMethodID(class_ref, "enableMultiFrameDecoding", "(Z)V");
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_enableMultiFrameDecoding_Z, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "enableMultiFrameDecoding", "(Z)V"), __args);
        }

        /// <summary>
        /// Caches the enableMultiResolutionDecoding callback delegate.
        /// </summary>
        static Delegate GetEnableMultiResolutionDecoding_ZHandler()
        {
            if (cb_enableMultiResolutionDecoding_Z == null)
                cb_enableMultiResolutionDecoding_Z = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, bool>)n_EnableMultiResolutionDecoding_Z);
            return cb_enableMultiResolutionDecoding_Z;
        }

        /// <summary>
        /// Forwards the Java call into managed code without transferring ownership.
        /// </summary>
        static void n_EnableMultiResolutionDecoding_Z(IntPtr jnienv, IntPtr native__this, bool p0)
        {
            CortexDecoderLibrary __this = GetObject<CortexDecoderLibrary>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.EnableMultiResolutionDecoding(p0);
        }

        [global::Android.Runtime.Register("enableMultiResolutionDecoding", "(Z)V", "GetEnableMultiResolutionDecoding_ZHandler")]
        public virtual unsafe void EnableMultiResolutionDecoding(bool p0)
        {
            // Resolves the method ID on the first call only.
            if (id_enableMultiResolutionDecoding_Z == IntPtr.Zero)
                id_enableMultiResolutionDecoding_Z = JNIEnv.GetMethodID(class_ref, "enableMultiResolutionDecoding", "(Z)V");
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_enableMultiResolutionDecoding_Z, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "enableMultiResolutionDecoding", "(Z)V"), __args);
        }

        /// <summary>
        /// Caches the enableROIDecoding callback delegate.
        /// </summary>
        static Delegate GetEnableROIDecoding_ZHandler()
        {
            if (cb_enableROIDecoding_Z == null)
                cb_enableROIDecoding_Z = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, bool>)n_EnableROIDecoding_Z);
            return cb_enableROIDecoding_Z;
        }

        /// <summary>
        /// Forwards the Java flag to the managed EnableROIDecoding wrapper.
        /// </summary>
        static void n_EnableROIDecoding_Z(IntPtr jnienv, IntPtr native__this, bool p0)
        {
            CortexDecoderLibrary __this = GetObject<CortexDecoderLibrary>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.EnableROIDecoding(p0);
        }

        [global::Android.Runtime.Register("enableROIDecoding", "(Z)V", "GetEnableROIDecoding_ZHandler")]
        public virtual unsafe void EnableROIDecoding(bool p0)
        {
            // The static ID field is shared by all instances and filled on first use.
            if (id_enableROIDecoding_Z == IntPtr.Zero)
                id_enableROIDecoding_Z = JNIEnv.GetMethodID(class_ref, "enableROIDecoding", "(Z)V");
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_enableROIDecoding_Z, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "enableROIDecoding", "(Z)V"), __args);
        }

        /// <summary>
        /// Caches the delegate for the boolean overload of enableScannedImageCapture.
        /// </summary>
        static Delegate GetEnableScannedImageCapture_ZHandler()
        {
            if (cb_enableScannedImageCapture_Z == null)
                cb_enableScannedImageCapture_Z = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, bool>)n_EnableScannedImageCapture_Z);
            return cb_enableScannedImageCapture_Z;
        }

        /// <summary>
        /// Java calls with a boolean argument arrive here and go to the bool overload.
        /// </summary>
        static void n_EnableScannedImageCapture_Z(IntPtr jnienv, IntPtr native__this, bool p0)
        {
            CortexDecoderLibrary __this = GetObject<CortexDecoderLibrary>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.EnableScannedImageCapture(p0);
        }

        /// <summary>
        /// "(Z)V" selects the boolean overload. The int overload below has its own signature,
        /// cached ID and delegate, so the two never share a field.
        /// </summary>
        [global::Android.Runtime.Register("enableScannedImageCapture", "(Z)V", "GetEnableScannedImageCapture_ZHandler")]
        public virtual unsafe void EnableScannedImageCapture(bool p0)
        {
            if (id_enableScannedImageCapture_Z == IntPtr.Zero)
                id_enableScannedImageCapture_Z = JNIEnv.GetMethodID(class_ref, "enableScannedImageCapture", "(Z)V");
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_enableScannedImageCapture_Z, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "enableScannedImageCapture", "(Z)V"), __args);
        }

        /// <summary>
        /// Caches the delegate for the int overload. Its Action takes an int where the boolean
        /// overload takes a bool.
        /// </summary>
        static Delegate GetEnableScannedImageCapture_IHandler()
        {
            if (cb_enableScannedImageCapture_I == null)
                cb_enableScannedImageCapture_I = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, int>)n_EnableScannedImageCapture_I);
            return cb_enableScannedImageCapture_I;
        }

        /// <summary>
        /// Java calls matching "(I)V" arrive here and go to the int overload.
        /// </summary>
        static void n_EnableScannedImageCapture_I(IntPtr jnienv, IntPtr native__this, int p0)
        {
            CortexDecoderLibrary __this = GetObject<CortexDecoderLibrary>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.EnableScannedImageCapture(p0);
        }

        [global::Android.Runtime.Register("enableScannedImageCapture", "(I)V", "GetEnableScannedImageCapture_IHandler")]
        public virtual unsafe void EnableScannedImageCapture(int p0)
        {
            // Uses its own ID field, separate from the boolean overload's field, because the two
            // JNI signatures resolve to different methods.
            if (id_enableScannedImageCapture_I == IntPtr.Zero)
                id_enableScannedImageCapture_I = JNIEnv.GetMethodID(class_ref, "enableScannedImageCapture", "(I)V");
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_enableScannedImageCapture_I, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "enableScannedImageCapture", "(I)V"), __args);
        }

        /// <summary>
        /// Caches the enableVerifier delegate. Its arguments are env, this, a handle to the
        /// verification-type object and four ints.
        /// </summary>
        static Delegate GetEnableVerifier_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_IIIIHandler()
        {
            if (cb_enableVerifier_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_IIII == null)
                cb_enableVerifier_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_IIII = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr, int, int, int, int>)n_EnableVerifier_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_IIII);
            return cb_enableVerifier_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_IIII;
        }

        static void n_EnableVerifier_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_IIII(IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1, int p2, int p3, int p4)
        {
            CortexDecoderLibrary __this = GetObject<CortexDecoderLibrary>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // The verification type arrives as a Java object reference and is wrapped as its
            // managed peer, without taking ownership, before being forwarded.
            CortexDecoderLibrary.CD_VerificationType p0 = GetObject<CortexDecoderLibrary.CD_VerificationType>(native_p0, JniHandleOwnership.DoNotTransfer);
            __this.EnableVerifier(p0, p1, p2, p3, p4);
        }

        /// <summary>
        /// The signature names the nested Java type CortexDecoderLibrary$CD_VerificationType,
        /// followed by four ints and a void return.
        /// </summary>
        [global::Android.Runtime.Register("enableVerifier", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType;IIII)V", "GetEnableVerifier_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_IIIIHandler")]
        public virtual unsafe void EnableVerifier(global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType p0, int p1, int p2, int p3, int p4)
        {
            if (id_enableVerifier_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_IIII == IntPtr.Zero)
                id_enableVerifier_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_IIII = JNIEnv.GetMethodID(class_ref, "enableVerifier", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType;IIII)V");
            // Five slots: the verification-type object first, then the four ints in Java parameter
            // order.
            JValue* __args = stackalloc JValue[5];
            __args[0] = new JValue(p0);
            __args[1] = new JValue(p1);
            __args[2] = new JValue(p2);
            __args[3] = new JValue(p3);
            __args[4] = new JValue(p4);
            // Uses the same dispatch split as the other wrappers.
            if (GetType() == ThresholdType)
            {
                JNIEnv.CallVoidMethod(Handle, id_enableVerifier_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_IIII, __args);
                return;
            }
            JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "enableVerifier", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType;IIII)V"), __args);
            GC.KeepAlive(p0);
        }

        /// <summary>
        /// Caches the enableVibrateOnScan callback delegate.
        /// </summary>
        static Delegate GetEnableVibrateOnScan_ZHandler()
        {
            if (cb_enableVibrateOnScan_Z == null)
                cb_enableVibrateOnScan_Z = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, bool>)n_EnableVibrateOnScan_Z);
            return cb_enableVibrateOnScan_Z;
        }

        /// <summary>
        /// Forwards the Java flag to the virtual EnableVibrateOnScan wrapper.
        /// </summary>
        static void n_EnableVibrateOnScan_Z(IntPtr jnienv, IntPtr native__this, bool p0)
        {
            CortexDecoderLibrary __this = GetObject<CortexDecoderLibrary>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.EnableVibrateOnScan(p0);
        }

        [global::Android.Runtime.Register("enableVibrateOnScan", "(Z)V", "GetEnableVibrateOnScan_ZHandler")]
        public virtual unsafe void EnableVibrateOnScan(bool p0)
        {
            // Resolves the method ID on the first call and reuses it afterwards.
            if (id_enableVibrateOnScan_Z == IntPtr.Zero)
                id_enableVibrateOnScan_Z = JNIEnv.GetMethodID(class_ref, "enableVibrateOnScan", "(Z)V");
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_enableVibrateOnScan_Z, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "enableVibrateOnScan", "(Z)V"), __args);
        }

        /// <summary>
        /// Caches the ensureRegionOfInterest callback delegate.
        /// </summary>
        static Delegate GetEnsureRegionOfInterest_ZHandler()
        {
            if (cb_ensureRegionOfInterest_Z == null)
                cb_ensureRegionOfInterest_Z = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, bool>)n_EnsureRegionOfInterest_Z);
            return cb_ensureRegionOfInterest_Z;
        }

        /// <summary>
        /// Resolves the peer and forwards the Java flag to EnsureRegionOfInterest.
        /// </summary>
        static void n_EnsureRegionOfInterest_Z(IntPtr jnienv, IntPtr native__this, bool p0)
        {
            CortexDecoderLibrary __this = GetObject<CortexDecoderLibrary>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.EnsureRegionOfInterest(p0);
        }

        [global::Android.Runtime.Register("ensureRegionOfInterest", "(Z)V", "GetEnsureRegionOfInterest_ZHandler")]
        public virtual unsafe void EnsureRegionOfInterest(bool p0)
        {
            // Lazy, cached method-ID lookup against class_ref.
            if (id_ensureRegionOfInterest_Z == IntPtr.Zero)
                id_ensureRegionOfInterest_Z = JNIEnv.GetMethodID(class_ref, "ensureRegionOfInterest", "(Z)V");
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_ensureRegionOfInterest_Z, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "ensureRegionOfInterest", "(Z)V"), __args);
        }

        /// <summary>
        /// The generateDeviceID delegate takes only env and this, because the Java method has no
        /// parameters.
        /// </summary>
        static Delegate GetGenerateDeviceIDHandler()
        {
            if (cb_generateDeviceID == null)
                cb_generateDeviceID = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr>)n_GenerateDeviceID);
            return cb_generateDeviceID;
        }

        static void n_GenerateDeviceID(IntPtr jnienv, IntPtr native__this)
        {
            CortexDecoderLibrary __this = GetObject<CortexDecoderLibrary>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.GenerateDeviceID();
        }

        /// <summary>
        /// "()V" means no parameters and a void return. The method is not unsafe because no
        /// argument array is built.
        /// </summary>
        [global::Android.Runtime.Register("generateDeviceID", "()V", "GetGenerateDeviceIDHandler")]
        public virtual void GenerateDeviceID()
        {
            if (id_generateDeviceID == IntPtr.Zero)
                id_generateDeviceID = JNIEnv.GetMethodID(class_ref, "generateDeviceID", "()V");
            // Both branches call the JNI overloads that take no argument array.
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_generateDeviceID);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "generateDeviceID", "()V"));
        }

        /// <summary>
        /// Caches the callback delegate for getConfigStringForDataParsingType. Func&lt;IntPtr,
        /// IntPtr, IntPtr, IntPtr&gt; is env, this and the data-parsing-type object handle in, and
        /// an object handle out.
        /// </summary>
        static Delegate GetGetConfigStringForDataParsingType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_Handler()
        {
            if (cb_getConfigStringForDataParsingType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_ == null)
                cb_getConfigStringForDataParsingType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_ = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, IntPtr, IntPtr>)n_GetConfigStringForDataParsingType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_);
            return cb_getConfigStringForDataParsingType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_;
        }
        #endregion
    }
}
