/*
 * Bridges the managed CortexDecoderLibrary type to its Java counterpart for decoder settings,
 * camera preview and decoding start/stop, and adds wrappers for two nested Java enums. Each
 * managed call resolves a JNI method ID once and caches it in a static field. It then packs its
 * arguments into a JValue array on the stack and calls Java either virtually or non-virtually,
 * depending on whether the runtime type is exactly the binding type. Calls from Java come in
 * through the n_ static methods. The Get...Handler methods create and cache their delegates once,
 * and each n_ method recovers the managed wrapper from the Java handle and calls the public
 * virtual method, so a managed override receives Java-side calls. Local references made for
 * strings are deleted in finally blocks, and managed arguments are kept reachable until the Java
 * call returns.
 */
using Android.Runtime;
using Java.Interop;
using System;

namespace Com.Rensanor.Decoder {
	public partial class CortexDecoderLibrary : global::Java.Lang.Object {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='setNumberOfBarcodesToDecode' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("setNumberOfBarcodesToDecode", "(I)I", "GetSetNumberOfBarcodesToDecode_IHandler")]
		public virtual unsafe int SetNumberOfBarcodesToDecode (int p0)
		{
			// A zero ID means the method has not been looked up yet. GetMethodID runs on the first
			// call, and every later call reuses the ID cached in the static field.
			if (id_setNumberOfBarcodesToDecode_I == IntPtr.Zero)
				id_setNumberOfBarcodesToDecode_I = JNIEnv.GetMethodID (class_ref, "setNumberOfBarcodesToDecode", "(I)I");
			try {
				// stackalloc puts the argument array on this call's stack, so it needs no freeing
				// and lives only until the method returns. The slot order must match the (I)
				// signature.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);

				// When the object is exactly the binding type, a virtual JNI call lets Java
				// dispatch normally. For a managed subclass, the call goes non-virtually to
				// ThresholdClass's own implementation. A virtual call would reach the subclass's
				// Java wrapper, come back into the managed override, and recurse if that override
				// calls base. The non-virtual branch looks up its method ID on every call instead
				// of caching it.
				if (((object) this).GetType () == ThresholdType)
					return JNIEnv.CallIntMethod  (((global::Java.Lang.Object) this).Handle, id_setNumberOfBarcodesToDecode_I, __args);
				else
					return JNIEnv.CallNonvirtualIntMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setNumberOfBarcodesToDecode", "(I)I"), __args);
			} finally {
			}
		}

		/// <summary>
		/// This is the method named in SetPreprocessType's Register connector. The runtime calls it
		/// when registering native methods for a Java wrapper of a managed subclass. The delegate
		/// is created on the first call and held in a static field, so later calls return the same
		/// instance and it stays reachable while native code may call it.
		/// </summary>
		static Delegate GetSetPreprocessType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_PreprocessType_Handler ()
		{
			if (cb_setPreprocessType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_PreprocessType_ == null)
				cb_setPreprocessType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_PreprocessType_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetPreprocessType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_PreprocessType_);
			return cb_setPreprocessType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_PreprocessType_;
		}

		/// <summary>
		/// Runs when Java invokes setPreprocessType on an object backed by a managed subclass. Both
		/// handles are wrapped with DoNotTransfer because the caller's JNI frame owns those local
		/// references. The virtual SetPreprocessType then runs, which reaches any managed override.
		/// </summary>
		static void n_SetPreprocessType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_PreprocessType_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PreprocessType p0 = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PreprocessType> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetPreprocessType (p0);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='setPreprocessType' and count(parameter)=1 and parameter[1][@type='com.rensanor.decoder.CortexDecoderLibrary.CD_PreprocessType']]"
		[Register ("setPreprocessType", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PreprocessType;)V", "GetSetPreprocessType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_PreprocessType_Handler")]
		public virtual unsafe void SetPreprocessType (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PreprocessType p0)
		{
			// Uses the same lazy lookup as SetNumberOfBarcodesToDecode. The nested-class signature
			// uses '$', and it must match the Java method exactly for the lookup to succeed.
			if (id_setPreprocessType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_PreprocessType_ == IntPtr.Zero)
				id_setPreprocessType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_PreprocessType_ = JNIEnv.GetMethodID (class_ref, "setPreprocessType", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PreprocessType;)V");
			try {
				JValue* __args = stackalloc JValue [1];
				// The JValue holds only the enum wrapper's Java handle, not the managed object
				// itself.
				__args [0] = new JValue (p0);

				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_setPreprocessType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_PreprocessType_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setPreprocessType", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PreprocessType;)V"), __args);
			} finally {
				// Keeps the managed wrapper p0 reachable until the Java call has returned. Without
				// this, the collector could finalize p0 and release the handle stored in __args
				// while Java is still using it.
				global::System.GC.KeepAlive (p0);
			}
		}

		/// <summary>
		/// Follows the same cached-delegate pattern as the other handlers. The parameter list of
		/// the _JniMarshal_PPIIIIZ_V delegate type matches n_SetRegionOfInterest_IIIIZ, with four
		/// ints and a bool passed by value.
		/// </summary>
		static Delegate GetSetRegionOfInterest_IIIIZHandler ()
		{
			if (cb_setRegionOfInterest_IIIIZ == null)
				cb_setRegionOfInterest_IIIIZ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIIIIZ_V) n_SetRegionOfInterest_IIIIZ);
			return cb_setRegionOfInterest_IIIIZ;
		}

		/// <summary>
		/// Primitive arguments arrive as plain values, so only the this handle needs converting to
		/// its managed wrapper.
		/// </summary>
		static void n_SetRegionOfInterest_IIIIZ (IntPtr jnienv, IntPtr native__this, int p0, int p1, int p2, int p3, bool p4)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetRegionOfInterest (p0, p1, p2, p3, p4);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='setRegionOfInterest' and count(parameter)=5 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='int'] and parameter[4][@type='int'] and parameter[5][@type='boolean']]"
		[Register ("setRegionOfInterest", "(IIIIZ)V", "GetSetRegionOfInterest_IIIIZHandler")]
		public virtual unsafe void SetRegionOfInterest (int p0, int p1, int p2, int p3, bool p4)
		{
			if (id_setRegionOfInterest_IIIIZ == IntPtr.Zero)
				id_setRegionOfInterest_IIIIZ = JNIEnv.GetMethodID (class_ref, "setRegionOfInterest", "(IIIIZ)V");
			try {
				// Five slots in the order of the (IIIIZ) signature: p0 to p3 as ints, then p4 as a
				// boolean. Reordering them would hand values to the wrong Java parameters.
				JValue* __args = stackalloc JValue [5];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (p1);
				__args [2] = new JValue (p2);
				__args [3] = new JValue (p3);
				__args [4] = new JValue (p4);

				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_setRegionOfInterest_IIIIZ, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setRegionOfInterest", "(IIIIZ)V"), __args);
			} finally {
			}
		}

		static Delegate GetSetTorch_ZHandler ()
		{
			if (cb_setTorch_Z == null)
				cb_setTorch_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_V) n_SetTorch_Z);
			return cb_setTorch_Z;
		}

		/// <summary>
		/// This is the Java-to-managed path for setTorch. The boolean arrives as a primitive, so
		/// only this needs wrapping before the virtual SetTorch runs.
		/// </summary>
		static void n_SetTorch_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetTorch (p0);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='setTorch' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[Register ("setTorch", "(Z)V", "GetSetTorch_ZHandler")]
		public virtual unsafe void SetTorch (bool p0)
		{
			if (id_setTorch_Z == IntPtr.Zero)
				id_setTorch_Z = JNIEnv.GetMethodID (class_ref, "setTorch", "(Z)V");
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);

				// Same exact-type test as the other instance calls. Only the non-virtual branch
				// bypasses a Java-side override of setTorch.
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_setTorch_Z, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setTorch", "(Z)V"), __args);
			} finally {
			}
		}

		/// <summary>
		/// Handler for setVerificationType. It uses the same object-argument delegate type as the
		/// preprocess handler, because both callbacks take one reference argument and return void.
		/// </summary>
		static Delegate GetSetVerificationType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_Handler ()
		{
			if (cb_setVerificationType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_ == null)
				cb_setVerificationType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetVerificationType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_);
			return cb_setVerificationType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_;
		}

		static void n_SetVerificationType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// p0 is resolved to the managed wrapper for the Java enum constant. DoNotTransfer
			// leaves the local reference with the JNI caller.
			global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType p0 = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetVerificationType (p0);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='setVerificationType' and count(parameter)=1 and parameter[1][@type='com.rensanor.decoder.CortexDecoderLibrary.CD_VerificationType']]"
		[Register ("setVerificationType", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType;)V", "GetSetVerificationType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_Handler")]
		public virtual unsafe void SetVerificationType (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType p0)
		{
			if (id_setVerificationType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_ == IntPtr.Zero)
				id_setVerificationType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_ = JNIEnv.GetMethodID (class_ref, "setVerificationType", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType;)V");
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);

				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_setVerificationType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setVerificationType", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType;)V"), __args);
			} finally {
				// For the same reason as in SetPreprocessType, the enum wrapper must outlive the
				// Java call that uses its handle.
				global::System.GC.KeepAlive (p0);
			}
		}

		/// <summary>
		/// Handler for setWhiteBalance. Its delegate type adds an object-reference parameter after
		/// the bool, matching n_SetWhiteBalance_ZLjava_lang_String_.
		/// </summary>
		static Delegate GetSetWhiteBalance_ZLjava_lang_String_Handler ()
		{
			if (cb_setWhiteBalance_ZLjava_lang_String_ == null)
				cb_setWhiteBalance_ZLjava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZL_V) n_SetWhiteBalance_ZLjava_lang_String_);
			return cb_setWhiteBalance_ZLjava_lang_String_;
		}

		static void n_SetWhiteBalance_ZLjava_lang_String_ (IntPtr jnienv, IntPtr native__this, bool p0, IntPtr native_p1)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The Java string is copied into a managed string. DoNotTransfer is used because the
			// local reference belongs to the caller's frame.
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.SetWhiteBalance (p0, p1);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='setWhiteBalance' and count(parameter)=2 and parameter[1][@type='boolean'] and parameter[2][@type='java.lang.String']]"
		[Register ("setWhiteBalance", "(ZLjava/lang/String;)V", "GetSetWhiteBalance_ZLjava_lang_String_Handler")]
		public virtual unsafe void SetWhiteBalance (bool p0, string p1)
		{
			if (id_setWhiteBalance_ZLjava_lang_String_ == IntPtr.Zero)
				id_setWhiteBalance_ZLjava_lang_String_ = JNIEnv.GetMethodID (class_ref, "setWhiteBalance", "(ZLjava/lang/String;)V");
			// Creates a JNI local reference for the managed string before the try block, so the
			// finally block can delete it once the call ends, whether it returns or throws.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				// Slot order follows (ZLjava/lang/String;): the boolean first, then the string
				// handle.
				__args [1] = new JValue (native_p1);

				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_setWhiteBalance_ZLjava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setWhiteBalance", "(ZLjava/lang/String;)V"), __args);
			} finally {
				// Deleting the local reference frees its slot in the JNI local reference table.
				// Otherwise each call would leave one more reference alive until the enclosing JNI
				// frame ends.
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='sharedObject' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='java.lang.String']]"
		[Register ("sharedObject", "(Landroid/content/Context;Ljava/lang/String;)Lcom/rensanor/decoder/CortexDecoderLibrary;", "")]
		public static unsafe global::Com.Rensanor.Decoder.CortexDecoderLibrary SharedObject (global::Android.Content.Context p0, string p1)
		{
			// This is a static method, so the ID comes from GetStaticMethodID and the call goes
			// through class_ref with no exact-type test. The empty connector in Register means
			// there is no handler through which Java could call a managed override.
			if (id_sharedObject_Landroid_content_Context_Ljava_lang_String_ == IntPtr.Zero)
				id_sharedObject_Landroid_content_Context_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "sharedObject", "(Landroid/content/Context;Ljava/lang/String;)Lcom/rensanor/decoder/CortexDecoderLibrary;");
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (native_p1);
			// TransferLocalRef hands the returned local reference to GetObject, which takes over
			// releasing it when it builds the returned wrapper.
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __ret = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (JNIEnv.CallStaticObjectMethod  (class_ref, id_sharedObject_Landroid_content_Context_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __return = __ret;
			return __return;
			} finally {
				// Both cleanup steps run whether the call returns or throws: the string's local
				// reference is deleted, and the Context p0 is kept reachable up to this point.
				JNIEnv.DeleteLocalRef (native_p1);
				global::System.GC.KeepAlive (p0);
			}
		}

		/// <summary>
		/// The four parameterless callbacks share the _JniMarshal_PP_V delegate type, because each
		/// takes only the JNI environment and the this handle.
		/// </summary>
		static Delegate GetStartCameraPreviewHandler ()
		{
			if (cb_startCameraPreview == null)
				cb_startCameraPreview = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_StartCameraPreview);
			return cb_startCameraPreview;
		}

		static void n_StartCameraPreview (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Calls the virtual method, so a managed override of StartCameraPreview runs when Java
			// invokes startCameraPreview.
			__this.StartCameraPreview ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='startCameraPreview' and count(parameter)=0]"
		[Register ("startCameraPreview", "()V", "GetStartCameraPreviewHandler")]
		public virtual void StartCameraPreview ()
		{
			// There are no arguments, so no JValue array is built, and the argument-free overloads
			// of the JNIEnv call methods are used.
			if (id_startCameraPreview == IntPtr.Zero)
				id_startCameraPreview = JNIEnv.GetMethodID (class_ref, "startCameraPreview", "()V");
			try {

				// Same exact-type test: a managed subclass that overrides StartCameraPreview and
				// calls base reaches Java's implementation through the non-virtual branch instead
				// of looping back into itself.
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_startCameraPreview);
				else
					JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "startCameraPreview", "()V"));
			} finally {
			}
		}

		/// <summary>
		/// Created on first use like the other handlers. Every later registration returns the same
		/// cached delegate.
		/// </summary>
		static Delegate GetStartDecodingHandler ()
		{
			if (cb_startDecoding == null)
				cb_startDecoding = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_StartDecoding);
			return cb_startDecoding;
		}

		static void n_StartDecoding (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Runs the virtual StartDecoding, so a call from Java lands in a managed override when
			// one exists.
			__this.StartDecoding ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='startDecoding' and count(parameter)=0]"
		[Register ("startDecoding", "()V", "GetStartDecodingHandler")]
		public virtual void StartDecoding ()
		{
			// Each method keeps its ID in its own static field, so resolving startDecoding does
			// nothing for stopDecoding or the preview methods.
			if (id_startDecoding == IntPtr.Zero)
				id_startDecoding = JNIEnv.GetMethodID (class_ref, "startDecoding", "()V");
			try {

				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_startDecoding);
				else
					JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "startDecoding", "()V"));
			} finally {
			}
		}

		static Delegate GetStopCameraPreviewHandler ()
		{
			if (cb_stopCameraPreview == null)
				cb_stopCameraPreview = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_StopCameraPreview);
			return cb_stopCameraPreview;
		}

		/// <summary>
		/// Mirrors n_StartCameraPreview for stopCameraPreview.
		/// </summary>
		static void n_StopCameraPreview (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.StopCameraPreview ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='stopCameraPreview' and count(parameter)=0]"
		[Register ("stopCameraPreview", "()V", "GetStopCameraPreviewHandler")]
		public virtual void StopCameraPreview ()
		{
			// Follows the same sequence as StartCameraPreview, using the stopCameraPreview ID and
			// signature.
			if (id_stopCameraPreview == IntPtr.Zero)
				id_stopCameraPreview = JNIEnv.GetMethodID (class_ref, "stopCameraPreview", "()V");
			try {

				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_stopCameraPreview);
				else
					JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "stopCameraPreview", "()V"));
			} finally {
			}
		}

		/// <summary>
		/// Handler for stopDecoding. It is cached separately from the startDecoding delegate
		/// although both have the same shape.
		/// </summary>
		static Delegate GetStopDecodingHandler ()
		{
			if (cb_stopDecoding == null)
				cb_stopDecoding = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_StopDecoding);
			return cb_stopDecoding;
		}

		static void n_StopDecoding (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.StopDecoding ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='stopDecoding' and count(parameter)=0]"
		[Register ("stopDecoding", "()V", "GetStopDecodingHandler")]
		public virtual void StopDecoding ()
		{
			// Uses its own lazy ID lookup, then the same exact-type dispatch as the other
			// parameterless calls.
			if (id_stopDecoding == IntPtr.Zero)
				id_stopDecoding = JNIEnv.GetMethodID (class_ref, "stopDecoding", "()V");
			try {

				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_stopDecoding);
				else
					JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "stopDecoding", "()V"));
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='stringFromSymbologyType' and count(parameter)=1 and parameter[1][@type='com.rensanor.symbology.SymbologyType']]"
		[Register ("stringFromSymbologyType", "(Lcom/rensanor/symbology/SymbologyType;)Ljava/lang/String;", "")]
		public static unsafe string StringFromSymbologyType (global::Com.Rensanor.Symbology.SymbologyType p0)
		{
			// A static lookup like SharedObject's. The SymbologyType argument is passed as its
			// Java handle.
			if (id_stringFromSymbologyType_Lcom_rensanor_symbology_SymbologyType_ == IntPtr.Zero)
				id_stringFromSymbologyType_Lcom_rensanor_symbology_SymbologyType_ = JNIEnv.GetStaticMethodID (class_ref, "stringFromSymbologyType", "(Lcom/rensanor/symbology/SymbologyType;)Ljava/lang/String;");
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
			// GetString converts the returned java.lang.String to a managed string. Through
			// TransferLocalRef it also releases the local reference from CallStaticObjectMethod.
			string __ret = JNIEnv.GetString (JNIEnv.CallStaticObjectMethod  (class_ref, id_stringFromSymbologyType_Lcom_rensanor_symbology_SymbologyType_, __args), JniHandleOwnership.TransferLocalRef);
			string __return = __ret;
			return __return;
			} finally {
				// Keeps the SymbologyType wrapper alive until the static call has used its handle.
				global::System.GC.KeepAlive (p0);
			}
		}
		
		/// <summary>
		/// DoNotGenerateAcw=true: the type binds an existing Java enum class, so no Java callable
		/// wrapper is generated for it.
		/// </summary>
		[global::Android.Runtime.Register ("com/rensanor/decoder/CortexDecoderLibrary$CD_CustomMode", DoNotGenerateAcw=true)]
		public sealed class CD_CustomMode : global::Java.Lang.Enum {

			/// <summary>
			/// Cached jfieldID for the static Disabled field. IntPtr.Zero means it has not been
			/// looked up yet.
			/// </summary>
			static IntPtr Disabled_jfieldId;

			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_CustomMode']/field[@name='Disabled']"
			[Register ("Disabled")]
			public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_CustomMode Disabled {
				get {
					// Each read fetches the static field's value from Java again. Only the field
					// ID is cached, not the wrapper.
					if (Disabled_jfieldId == IntPtr.Zero)
						Disabled_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "Disabled", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_CustomMode;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, Disabled_jfieldId);
					// TransferLocalRef passes the local reference from GetStaticObjectField to the
					// returned wrapper.
					return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_CustomMode> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr ShortRange_jfieldId;

			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_CustomMode']/field[@name='ShortRange']"
			[Register ("ShortRange")]
			public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_CustomMode ShortRange {
				get {
					// Uses the same lazy field-ID lookup as Disabled, with its own static slot.
					if (ShortRange_jfieldId == IntPtr.Zero)
						ShortRange_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "ShortRange", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_CustomMode;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, ShortRange_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_CustomMode> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// JNIEnv.FindClass fills this through its ref argument in class_ref, so the class
			/// lookup happens once and is reused afterwards.
			/// </summary>
			internal static IntPtr java_class_handle;

			/// <summary>
			/// The new modifier hides the outer class's class_ref, so field and method lookups in
			/// this nested type resolve against the CD_CustomMode Java class.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return JNIEnv.FindClass ("com/rensanor/decoder/CortexDecoderLibrary$CD_CustomMode", ref java_class_handle);
				}
			}

			/// <summary>
			/// Reports the Java class this binding stands for to the Java.Lang.Object base.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			/// <summary>
			/// The exact managed type for threshold comparisons. The class is sealed, so no managed
			/// subclass can differ from it.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return typeof (CD_CustomMode); }
			}

			/// <summary>
			/// Wraps an existing Java reference; transfer states whether the wrapper takes
			/// ownership of that reference. Java enum constants are never created from the managed
			/// side.
			/// </summary>
			internal CD_CustomMode (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			static IntPtr id_valueOf_Ljava_lang_String_;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_CustomMode']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register ("valueOf", "(Ljava/lang/String;)Lcom/rensanor/decoder/CortexDecoderLibrary$CD_CustomMode;", "")]
			public static unsafe global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_CustomMode ValueOf (string p0)
			{
				// valueOf is a static Java method, so its ID comes from GetStaticMethodID and is
				// cached like the other IDs.
				if (id_valueOf_Ljava_lang_String_ == IntPtr.Zero)
					id_valueOf_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "valueOf", "(Ljava/lang/String;)Lcom/rensanor/decoder/CortexDecoderLibrary$CD_CustomMode;");
				// An unknown name makes Java's valueOf throw, and that surfaces as a managed
				// exception. The finally block still deletes native_p0 in that case.
				IntPtr native_p0 = JNIEnv.NewString (p0);
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (native_p0);
				global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_CustomMode __ret = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_CustomMode> (JNIEnv.CallStaticObjectMethod  (class_ref, id_valueOf_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
				} finally {
					JNIEnv.DeleteLocalRef (native_p0);
				}
			}

			static IntPtr id_values;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_CustomMode']/method[@name='values' and count(parameter)=0]"
			[Register ("values", "()[Lcom/rensanor/decoder/CortexDecoderLibrary$CD_CustomMode;", "")]
			public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_CustomMode[] Values ()
			{
				if (id_values == IntPtr.Zero)
					id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/rensanor/decoder/CortexDecoderLibrary$CD_CustomMode;");
				// GetArray copies the returned Java array into a managed array of CD_CustomMode
				// wrappers and takes over the array's local reference.
				return (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_CustomMode[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_CustomMode));
			}

		}
		
		[global::Android.Runtime.Register ("com/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType", DoNotGenerateAcw=true)]
		public sealed partial class CD_DataParsingType : global::Java.Lang.Enum {

			/// <summary>
			/// Uses the same lazy field-ID pattern as CD_CustomMode, with one cached ID slot per
			/// constant.
			/// </summary>
			static IntPtr CD_DataParsing_DLParsing_jfieldId;

			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_DataParsingType']/field[@name='CD_DataParsing_DLParsing']"
			[Register ("CD_DataParsing_DLParsing")]
			public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType CDDataParsingDLParsing {
				get {
					if (CD_DataParsing_DLParsing_jfieldId == IntPtr.Zero)
						CD_DataParsing_DLParsing_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DataParsing_DLParsing", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DataParsing_DLParsing_jfieldId);
					// TransferLocalRef gives ownership of the static field's local reference to
					// the returned wrapper.
					return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr CD_DataParsing_Disabled_jfieldId;

			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_DataParsingType']/field[@name='CD_DataParsing_Disabled']"
			[Register ("CD_DataParsing_Disabled")]
			public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType CDDataParsingDisabled {
				get {
					// The registered Java field name differs from the property name, so the lookup
					// must use the Java spelling.
					if (CD_DataParsing_Disabled_jfieldId == IntPtr.Zero)
						CD_DataParsing_Disabled_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DataParsing_Disabled", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DataParsing_Disabled_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr CD_DataParsing_GS1Parsing_jfieldId;

			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_DataParsingType']/field[@name='CD_DataParsing_GS1Parsing']"
			[Register ("CD_DataParsing_GS1Parsing")]
			public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType CDDataParsingGS1Parsing {
				get {
					// Each constant's getter resolves its own field ID only on first access.
					if (CD_DataParsing_GS1Parsing_jfieldId == IntPtr.Zero)
						CD_DataParsing_GS1Parsing_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DataParsing_GS1Parsing", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DataParsing_GS1Parsing_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr CD_DataParsing_ISOParsing_jfieldId;

			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_DataParsingType']/field[@name='CD_DataParsing_ISOParsing']"
			[Register ("CD_DataParsing_ISOParsing")]
			public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType CDDataParsingISOParsing {
				get {
					// Same lookup-then-read sequence. The field's type descriptor must name
					// CD_DataParsingType for GetStaticFieldID to find it.
					if (CD_DataParsing_ISOParsing_jfieldId == IntPtr.Zero)
						CD_DataParsing_ISOParsing_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DataParsing_ISOParsing", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DataParsing_ISOParsing_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr CD_DataParsing_JSONDLParsing_jfieldId;

			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_DataParsingType']/field[@name='CD_DataParsing_JSONDLParsing']"
			[Register ("CD_DataParsing_JSONDLParsing")]
			public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType CDDataParsingJSONDLParsing {
				get {
					// Resolved independently of the other constants, so reading one constant never
					// looks up another's field.
					if (CD_DataParsing_JSONDLParsing_jfieldId == IntPtr.Zero)
						CD_DataParsing_JSONDLParsing_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DataParsing_JSONDLParsing", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DataParsing_JSONDLParsing_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Static slots of this type start at IntPtr.Zero, the value this file's lookups treat
			/// as not yet resolved.
			/// </summary>
			static IntPtr CD_DataParsing_StrMatchReplace_jfieldId;

			static IntPtr CD_DataParsing_UDIParsing_jfieldId;

			/// <summary>
			/// Separate from CD_CustomMode.java_class_handle. Each nested class has its own
			/// statics, so the two enum types never share a cached class handle.
			/// </summary>
			internal static IntPtr java_class_handle;

			/// <summary>
			/// Method-ID slots for valueOf and values, kept apart from CD_CustomMode's, because a
			/// JNI method ID found for one Java class is not valid for the other.
			/// </summary>
			static IntPtr id_valueOf_Ljava_lang_String_;

			static IntPtr id_values;
		}
	}
}
