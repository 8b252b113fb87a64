/*
 * Exposes barcode-decoder and camera settings of a Java class to .NET, and lets .NET subclasses
 * override them, through paired bridge code for each Java setter. Calls from .NET go through the
 * public virtual methods. Each one looks up and caches a JNI method ID, packs its arguments into a
 * stack array of JValue, and invokes the Java method on this object's Handle. Calls from Java into
 * a .NET override start at a static n_ method. Its delegate is built once by the matching
 * Get...Handler method, which the [Register] attribute names. The n_ method turns the raw JNI
 * handles back into managed objects and calls the public method.
 */
using System;
using System.Text;
using Android.Runtime;

namespace Com.Rensanor.Decoder
{
	public partial class CortexDecoderLibrary : global::Java.Lang.Object {

		/// <summary>
		/// Entry point Java uses when it calls setDataParsingProperty on an object whose managed
		/// type overrides SetDataParsingProperty. It receives the JNI environment, the Java 'this'
		/// and the two raw arguments, rebuilds managed values, and dispatches virtually, so the
		/// override runs.
		/// </summary>
		private static void n_SetDataParsingProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			// DoNotTransfer leaves ownership of the incoming reference with the Java caller, so
			// the wrapper found or created here must not delete it.
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType p0 = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType> (native_p0, JniHandleOwnership.DoNotTransfer);
			// The Java string's characters are copied into a new managed string, so p1 stays valid
			// after this callback returns to Java.
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.SetDataParsingProperty (p0, p1);
		}

#pragma warning disable 0169
		/// <summary>
		/// Builds the delegate Java is bound to for setDecoderResolution when a managed subclass
		/// overrides it. JNINativeWrapper.CreateDelegate wraps n_SetDecoderResolution_... so it can
		/// be called from native code, and the field keeps the delegate alive so the garbage
		/// collector cannot free it while Java still holds the pointer.
		/// </summary>
		static Delegate GetSetDecoderResolution_Lcom_rensanor_camera_Resolution_Handler ()
		{
			// Lazily created on first request and then reused, so every registration hands Java
			// the same delegate.
			if (cb_setDecoderResolution_Lcom_rensanor_camera_Resolution_ == null)
				cb_setDecoderResolution_Lcom_rensanor_camera_Resolution_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetDecoderResolution_Lcom_rensanor_camera_Resolution_);
			return cb_setDecoderResolution_Lcom_rensanor_camera_Resolution_;
		}

		/// <summary>
		/// Resolution arrives as a Java object handle and is mapped to its managed wrapper before
		/// the virtual SetDecoderResolution call.
		/// </summary>
		private static void n_SetDecoderResolution_Lcom_rensanor_camera_Resolution_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Rensanor.Camera.Resolution p0 = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Camera.Resolution> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetDecoderResolution (p0);
		}
#pragma warning restore 0169

#pragma warning disable 0169
		/// <summary>
		/// Same lazy-delegate pattern as the other handlers. The delegate type takes an int
		/// argument and returns nothing, matching the (I)V signature.
		/// </summary>
		static Delegate GetSetDecoderToleranceLevel_IHandler ()
		{
			if (cb_setDecoderToleranceLevel_I == null)
				cb_setDecoderToleranceLevel_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_SetDecoderToleranceLevel_I);
			return cb_setDecoderToleranceLevel_I;
		}

		/// <summary>
		/// Primitive ints cross JNI by value, so p0 needs no conversion, unlike the object
		/// arguments elsewhere.
		/// </summary>
		private static void n_SetDecoderToleranceLevel_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetDecoderToleranceLevel (p0);
		}
#pragma warning restore 0169

#pragma warning disable 0169
		/// <summary>
		/// Supplies the cached delegate for setDuplicateDelay overrides.
		/// </summary>
		static Delegate GetSetDuplicateDelay_IHandler ()
		{
			if (cb_setDuplicateDelay_I == null)
				cb_setDuplicateDelay_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_SetDuplicateDelay_I);
			return cb_setDuplicateDelay_I;
		}

		/// <summary>
		/// Forwards the int delay unchanged to the virtual SetDuplicateDelay.
		/// </summary>
		private static void n_SetDuplicateDelay_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetDuplicateDelay (p0);
		}
#pragma warning restore 0169

#pragma warning disable 0169
		/// <summary>
		/// The delegate here returns a bool, because setEDKCustomerID reports success back to Java.
		/// </summary>
		static Delegate GetSetEDKCustomerID_Ljava_lang_String_Handler ()
		{
			if (cb_setEDKCustomerID_Ljava_lang_String_ == null)
				cb_setEDKCustomerID_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_SetEDKCustomerID_Ljava_lang_String_);
			return cb_setEDKCustomerID_Ljava_lang_String_;
		}

		/// <summary>
		/// The bool from the managed override is returned to Java as the jboolean result of
		/// setEDKCustomerID.
		/// </summary>
		private static bool n_SetEDKCustomerID_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.SetEDKCustomerID (p0);
			return __ret;
		}
#pragma warning restore 0169

#pragma warning disable 0169
		/// <summary>
		/// Supplies the cached delegate for setEncodingCharsetName overrides.
		/// </summary>
		static Delegate GetSetEncodingCharsetName_Ljava_lang_String_Handler ()
		{
			if (cb_setEncodingCharsetName_Ljava_lang_String_ == null)
				cb_setEncodingCharsetName_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetEncodingCharsetName_Ljava_lang_String_);
			return cb_setEncodingCharsetName_Ljava_lang_String_;
		}

		/// <summary>
		/// Copies the charset name out of the Java string before calling the managed setter.
		/// </summary>
		private static void n_SetEncodingCharsetName_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetEncodingCharsetName (p0);
		}
#pragma warning restore 0169

#pragma warning disable 0169
		/// <summary>
		/// Supplies the cached delegate for setExactlyNBarcodes overrides. Its argument is a single
		/// boolean.
		/// </summary>
		static Delegate GetSetExactlyNBarcodes_ZHandler ()
		{
			if (cb_setExactlyNBarcodes_Z == null)
				cb_setExactlyNBarcodes_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_V) n_SetExactlyNBarcodes_Z);
			return cb_setExactlyNBarcodes_Z;
		}

		/// <summary>
		/// The jboolean arrives already converted to a .NET bool.
		/// </summary>
		private static void n_SetExactlyNBarcodes_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetExactlyNBarcodes (p0);
		}
#pragma warning restore 0169

#pragma warning disable 0169
		/// <summary>
		/// Supplies the cached delegate for setExposureCompensation overrides.
		/// </summary>
		static Delegate GetSetExposureCompensation_IHandler ()
		{
			if (cb_setExposureCompensation_I == null)
				cb_setExposureCompensation_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_SetExposureCompensation_I);
			return cb_setExposureCompensation_I;
		}

		/// <summary>
		/// The int compensation value is passed through unchanged.
		/// </summary>
		private static void n_SetExposureCompensation_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetExposureCompensation (p0);
		}
#pragma warning restore 0169

#pragma warning disable 0169
		/// <summary>
		/// This delegate returns an object handle, because setExposureSensitivity returns a String
		/// to Java.
		/// </summary>
		static Delegate GetSetExposureSensitivity_Ljava_lang_String_Handler ()
		{
			if (cb_setExposureSensitivity_Ljava_lang_String_ == null)
				cb_setExposureSensitivity_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_SetExposureSensitivity_Ljava_lang_String_);
			return cb_setExposureSensitivity_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts in both directions: the Java string argument becomes a managed string, and the
		/// managed result becomes a new Java string.
		/// </summary>
		private static IntPtr n_SetExposureSensitivity_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			// JNIEnv.NewString creates a local Java reference that is handed back as the return
			// value. Java then owns it, so it is not deleted here.
			IntPtr __ret = JNIEnv.NewString (__this.SetExposureSensitivity (p0));
			return __ret;
		}
#pragma warning restore 0169

#pragma warning disable 0169
		/// <summary>
		/// The delegate takes and returns a float, matching the (F)F signature of setExposureValue.
		/// </summary>
		static Delegate GetSetExposureValue_FHandler ()
		{
			if (cb_setExposureValue_F == null)
				cb_setExposureValue_F = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPF_F) n_SetExposureValue_F);
			return cb_setExposureValue_F;
		}

		/// <summary>
		/// The managed override's float result is returned directly as the Java method's result.
		/// </summary>
		private static float n_SetExposureValue_F (IntPtr jnienv, IntPtr native__this, float p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.SetExposureValue (p0);
		}
#pragma warning restore 0169

#pragma warning disable 0169
		/// <summary>
		/// Supplies the cached delegate for setFixedExposureTime overrides.
		/// </summary>
		static Delegate GetSetFixedExposureTime_Ljava_lang_Long_Handler ()
		{
			if (cb_setFixedExposureTime_Ljava_lang_Long_ == null)
				cb_setFixedExposureTime_Ljava_lang_Long_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetFixedExposureTime_Ljava_lang_Long_);
			return cb_setFixedExposureTime_Ljava_lang_Long_;
		}

		/// <summary>
		/// The time arrives as a java.lang.Long object reference, not a primitive long, so it is
		/// mapped to a Java.Lang.Long wrapper.
		/// </summary>
		private static void n_SetFixedExposureTime_Ljava_lang_Long_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Long p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Long> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetFixedExposureTime (p0);
		}
#pragma warning restore 0169

#pragma warning disable 0169
		/// <summary>
		/// Supplies the cached delegate for setFocus, which returns a boolean to Java.
		/// </summary>
		static Delegate GetSetFocus_Lcom_rensanor_camera_Focus_Handler ()
		{
			if (cb_setFocus_Lcom_rensanor_camera_Focus_ == null)
				cb_setFocus_Lcom_rensanor_camera_Focus_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_SetFocus_Lcom_rensanor_camera_Focus_);
			return cb_setFocus_Lcom_rensanor_camera_Focus_;
		}

		/// <summary>
		/// Focus arrives as an object handle and is mapped to its managed Camera.Focus wrapper. The
		/// override's bool result goes back to Java.
		/// </summary>
		private static bool n_SetFocus_Lcom_rensanor_camera_Focus_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Rensanor.Camera.Focus p0 = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Camera.Focus> (native_p0, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.SetFocus (p0);
			return __ret;
		}
#pragma warning restore 0169

#pragma warning disable 0169
		/// <summary>
		/// Supplies the cached delegate for setFocusDistance overrides.
		/// </summary>
		static Delegate GetSetFocusDistance_FHandler ()
		{
			if (cb_setFocusDistance_F == null)
				cb_setFocusDistance_F = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPF_V) n_SetFocusDistance_F);
			return cb_setFocusDistance_F;
		}

		/// <summary>
		/// The float distance crosses by value with no conversion.
		/// </summary>
		private static void n_SetFocusDistance_F (IntPtr jnienv, IntPtr native__this, float p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetFocusDistance (p0);
		}
#pragma warning restore 0169

#pragma warning disable 0169
		/// <summary>
		/// Supplies the cached delegate for setLicenseCallback overrides.
		/// </summary>
		static Delegate GetSetLicenseCallback_Lcom_rensanor_licensing_LicenseCallback_Handler ()
		{
			if (cb_setLicenseCallback_Lcom_rensanor_licensing_LicenseCallback_ == null)
				cb_setLicenseCallback_Lcom_rensanor_licensing_LicenseCallback_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetLicenseCallback_Lcom_rensanor_licensing_LicenseCallback_);
			return cb_setLicenseCallback_Lcom_rensanor_licensing_LicenseCallback_;
		}

		/// <summary>
		/// The callback argument is a Java interface reference, so GetObject yields a managed
		/// object implementing ILicenseCallback for it.
		/// </summary>
		private static void n_SetLicenseCallback_Lcom_rensanor_licensing_LicenseCallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Rensanor.Licensing.ILicenseCallback p0 = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Licensing.ILicenseCallback> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetLicenseCallback (p0);
		}
#pragma warning restore 0169

#pragma warning disable 0169
		static Delegate GetSetNumberOfBarcodesToDecode_IHandler ()
		{
			if (cb_setNumberOfBarcodesToDecode_I == null)
				cb_setNumberOfBarcodesToDecode_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_I) n_SetNumberOfBarcodesToDecode_I);
			return cb_setNumberOfBarcodesToDecode_I;
		}

		/// <summary>
		/// The int returned by the managed override becomes the Java method's return value.
		/// </summary>
		private static int n_SetNumberOfBarcodesToDecode_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.SetNumberOfBarcodesToDecode (p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// The attribute gives the Java method name, its JNI signature (enum plus String in, void
		/// out) and the connector, which names the handler method that supplies the override
		/// delegate. All three must match the Java class exactly, or binding and lookups fail at
		/// run time.
		/// </summary>
		[Register ("setDataParsingProperty", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;Ljava/lang/String;)V", "GetSetDataParsingProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_Ljava_lang_String_Handler")]
		public virtual unsafe void SetDataParsingProperty (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType p0, string p1)
		{
			// The method ID is looked up once against class_ref and cached in a field. Later calls
			// skip the lookup.
			if (id_setDataParsingProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_Ljava_lang_String_ == IntPtr.Zero)
				id_setDataParsingProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "setDataParsingProperty", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;Ljava/lang/String;)V");
			// The Java string is created before the try block, so the finally block only ever
			// deletes a reference that exists.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				// The argument array lives on the stack, so no heap allocation is made per call.
				// Its length equals the Java parameter count.
				JValue* __args = stackalloc JValue [2];
				// JValue built from a Java-backed object carries that object's Java handle, not a
				// copy of its data.
				__args [0] = new JValue (p0);
				__args [1] = new JValue (native_p1);
				// If the runtime type is exactly the bound type, a normal virtual call is made on
				// the cached ID. For a managed subclass, the Java implementation on ThresholdClass
				// is called nonvirtually instead. This keeps a subclass's base call from being
				// dispatched by Java back into its own override, which would recurse. That branch
				// looks up its method ID on each call.
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (  Handle, id_setDataParsingProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (  Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setDataParsingProperty", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;Ljava/lang/String;)V"), __args);
			} finally {
				// Freeing the local reference in finally, even if the Java call throws, stops
				// repeated calls from filling the JNI local reference table.
				JNIEnv.DeleteLocalRef (native_p1);
				// Keeps the enum wrapper reachable until the Java call has returned, so the
				// collector cannot release its handle while Java is still using it.
				GC.KeepAlive (p0);
			}
		}

		/// <summary>
		/// Passes a Resolution object to Java's setDecoderResolution. It uses the same cached-ID
		/// and threshold dispatch as the other setters.
		/// </summary>
		[Register ("setDecoderResolution", "(Lcom/rensanor/camera/Resolution;)V", "GetSetDecoderResolution_Lcom_rensanor_camera_Resolution_Handler")]
		public virtual unsafe void SetDecoderResolution (global::Com.Rensanor.Camera.Resolution p0)
		{
			if (id_setDecoderResolution_Lcom_rensanor_camera_Resolution_ == IntPtr.Zero)
				id_setDecoderResolution_Lcom_rensanor_camera_Resolution_ = JNIEnv.GetMethodID (class_ref, "setDecoderResolution", "(Lcom/rensanor/camera/Resolution;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (((object) this).GetType () == ThresholdType)
				JNIEnv.CallVoidMethod (  Handle, id_setDecoderResolution_Lcom_rensanor_camera_Resolution_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (  Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setDecoderResolution", "(Lcom/rensanor/camera/Resolution;)V"), __args);
			// Holds p0 alive past the JNI call, because only its raw handle sits in the argument
			// array.
			GC.KeepAlive (p0);
		}

		/// <summary>
		/// Sends an int tolerance level to Java. No cleanup is needed because no references are
		/// created.
		/// </summary>
		[Register ("setDecoderToleranceLevel", "(I)V", "GetSetDecoderToleranceLevel_IHandler")]
		public virtual unsafe void SetDecoderToleranceLevel (int p0)
		{
			if (id_setDecoderToleranceLevel_I == IntPtr.Zero)
				id_setDecoderToleranceLevel_I = JNIEnv.GetMethodID (class_ref, "setDecoderToleranceLevel", "(I)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (((object) this).GetType () == ThresholdType)
				JNIEnv.CallVoidMethod (  Handle, id_setDecoderToleranceLevel_I, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (  Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setDecoderToleranceLevel", "(I)V"), __args);
		}

		/// <summary>
		/// Sends the duplicate delay int to Java by value.
		/// </summary>
		[Register ("setDuplicateDelay", "(I)V", "GetSetDuplicateDelay_IHandler")]
		public virtual unsafe void SetDuplicateDelay (int p0)
		{
			if (id_setDuplicateDelay_I == IntPtr.Zero)
				id_setDuplicateDelay_I = JNIEnv.GetMethodID (class_ref, "setDuplicateDelay", "(I)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (((object) this).GetType () == ThresholdType)
				JNIEnv.CallVoidMethod (  Handle, id_setDuplicateDelay_I, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (  Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setDuplicateDelay", "(I)V"), __args);
		}

		/// <summary>
		/// Passes a customer ID string to Java and returns the boolean result of setEDKCustomerID.
		/// </summary>
		[Register ("setEDKCustomerID", "(Ljava/lang/String;)Z", "GetSetEDKCustomerID_Ljava_lang_String_Handler")]
		public virtual unsafe bool SetEDKCustomerID (string p0)
		{
			if (id_setEDKCustomerID_Ljava_lang_String_ == IntPtr.Zero)
				id_setEDKCustomerID_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "setEDKCustomerID", "(Ljava/lang/String;)Z");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				// The result is stored first and returned from inside the try, so the finally
				// block still deletes the temporary Java string.
				bool __rm;
				if (((object) this).GetType () == ThresholdType)
					__rm = JNIEnv.CallBooleanMethod  (  Handle, id_setEDKCustomerID_Ljava_lang_String_, __args);
				else
					__rm = JNIEnv.CallNonvirtualBooleanMethod  (  Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setEDKCustomerID", "(Ljava/lang/String;)Z"), __args);
				return __rm;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Passes a charset name string to Java. The temporary Java string is deleted in finally.
		/// </summary>
		[Register ("setEncodingCharsetName", "(Ljava/lang/String;)V", "GetSetEncodingCharsetName_Ljava_lang_String_Handler")]
		public virtual unsafe void SetEncodingCharsetName (string p0)
		{
			if (id_setEncodingCharsetName_Ljava_lang_String_ == IntPtr.Zero)
				id_setEncodingCharsetName_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "setEncodingCharsetName", "(Ljava/lang/String;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (  Handle, id_setEncodingCharsetName_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (  Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setEncodingCharsetName", "(Ljava/lang/String;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Sends a bool to setExactlyNBarcodes. JValue carries it as a jboolean.
		/// </summary>
		[Register ("setExactlyNBarcodes", "(Z)V", "GetSetExactlyNBarcodes_ZHandler")]
		public virtual unsafe void SetExactlyNBarcodes (bool p0)
		{
			if (id_setExactlyNBarcodes_Z == IntPtr.Zero)
				id_setExactlyNBarcodes_Z = JNIEnv.GetMethodID (class_ref, "setExactlyNBarcodes", "(Z)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (((object) this).GetType () == ThresholdType)
				JNIEnv.CallVoidMethod (  Handle, id_setExactlyNBarcodes_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (  Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setExactlyNBarcodes", "(Z)V"), __args);
		}

		/// <summary>
		/// Sends the int exposure compensation to Java by value.
		/// </summary>
		[Register ("setExposureCompensation", "(I)V", "GetSetExposureCompensation_IHandler")]
		public virtual unsafe void SetExposureCompensation (int p0)
		{
			if (id_setExposureCompensation_I == IntPtr.Zero)
				id_setExposureCompensation_I = JNIEnv.GetMethodID (class_ref, "setExposureCompensation", "(I)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (((object) this).GetType () == ThresholdType)
				JNIEnv.CallVoidMethod (  Handle, id_setExposureCompensation_I, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (  Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setExposureCompensation", "(I)V"), __args);
		}

		/// <summary>
		/// Sends a sensitivity string and returns the string Java gives back.
		/// </summary>
		[Register ("setExposureSensitivity", "(Ljava/lang/String;)Ljava/lang/String;", "GetSetExposureSensitivity_Ljava_lang_String_Handler")]
		public virtual unsafe string SetExposureSensitivity (string p0)
		{
			if (id_setExposureSensitivity_Ljava_lang_String_ == IntPtr.Zero)
				id_setExposureSensitivity_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "setExposureSensitivity", "(Ljava/lang/String;)Ljava/lang/String;");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				string __ret;
				if (((object) this).GetType () == ThresholdType)
					__ret = JNIEnv.GetString (JNIEnv.CallObjectMethod  (  Handle, id_setExposureSensitivity_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				else
					__ret = JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod  (  Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setExposureSensitivity", "(Ljava/lang/String;)Ljava/lang/String;"), __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Sends a float exposure value and returns the float Java produces.
		/// </summary>
		[Register ("setExposureValue", "(F)F", "GetSetExposureValue_FHandler")]
		public virtual unsafe float SetExposureValue (float p0)
		{
			if (id_setExposureValue_F == IntPtr.Zero)
				id_setExposureValue_F = JNIEnv.GetMethodID (class_ref, "setExposureValue", "(F)F");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			// The float result comes straight back from JNI with no conversion or cleanup.
			if (((object) this).GetType () == ThresholdType)
				return JNIEnv.CallFloatMethod  (  Handle, id_setExposureValue_F, __args);
			else
				return JNIEnv.CallNonvirtualFloatMethod  (  Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setExposureValue", "(F)F"), __args);
		}

		/// <summary>
		/// Passes a java.lang.Long wrapper, so the argument is an object reference and not a
		/// primitive long.
		/// </summary>
		[Register ("setFixedExposureTime", "(Ljava/lang/Long;)V", "GetSetFixedExposureTime_Ljava_lang_Long_Handler")]
		public virtual unsafe void SetFixedExposureTime (global::Java.Lang.Long p0)
		{
			if (id_setFixedExposureTime_Ljava_lang_Long_ == IntPtr.Zero)
				id_setFixedExposureTime_Ljava_lang_Long_ = JNIEnv.GetMethodID (class_ref, "setFixedExposureTime", "(Ljava/lang/Long;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (((object) this).GetType () == ThresholdType)
				JNIEnv.CallVoidMethod (  Handle, id_setFixedExposureTime_Ljava_lang_Long_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (  Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setFixedExposureTime", "(Ljava/lang/Long;)V"), __args);
			// Keeps the Long wrapper alive until the call completes, because only its handle was
			// placed in the array.
			GC.KeepAlive (p0);
		}

		/// <summary>
		/// Sends a Focus object to Java and returns setFocus's boolean result.
		/// </summary>
		[Register ("setFocus", "(Lcom/rensanor/camera/Focus;)Z", "GetSetFocus_Lcom_rensanor_camera_Focus_Handler")]
		public virtual unsafe bool SetFocus (global::Com.Rensanor.Camera.Focus p0)
		{
			if (id_setFocus_Lcom_rensanor_camera_Focus_ == IntPtr.Zero)
				id_setFocus_Lcom_rensanor_camera_Focus_ = JNIEnv.GetMethodID (class_ref, "setFocus", "(Lcom/rensanor/camera/Focus;)Z");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			bool __rm;
			if (((object) this).GetType () == ThresholdType)
				__rm = JNIEnv.CallBooleanMethod  (  Handle, id_setFocus_Lcom_rensanor_camera_Focus_, __args);
			else
				__rm = JNIEnv.CallNonvirtualBooleanMethod  (  Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setFocus", "(Lcom/rensanor/camera/Focus;)Z"), __args);
			// Runs after either dispatch branch and before the return, so p0 outlives the Java
			// call in both cases.
			GC.KeepAlive (p0);
			return __rm;
		}

		/// <summary>
		/// Sends the focus distance float to Java by value.
		/// </summary>
		[Register ("setFocusDistance", "(F)V", "GetSetFocusDistance_FHandler")]
		public virtual unsafe void SetFocusDistance (float p0)
		{
			if (id_setFocusDistance_F == IntPtr.Zero)
				id_setFocusDistance_F = JNIEnv.GetMethodID (class_ref, "setFocusDistance", "(F)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (((object) this).GetType () == ThresholdType)
				JNIEnv.CallVoidMethod (  Handle, id_setFocusDistance_F, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (  Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setFocusDistance", "(F)V"), __args);
		}

		/// <summary>
		/// Passes a license callback to Java. For a managed implementation, the JValue carries the
		/// Java peer that represents it.
		/// </summary>
		[Register ("setLicenseCallback", "(Lcom/rensanor/licensing/LicenseCallback;)V", "GetSetLicenseCallback_Lcom_rensanor_licensing_LicenseCallback_Handler")]
		public virtual unsafe void SetLicenseCallback (global::Com.Rensanor.Licensing.ILicenseCallback p0)
		{
			if (id_setLicenseCallback_Lcom_rensanor_licensing_LicenseCallback_ == IntPtr.Zero)
				id_setLicenseCallback_Lcom_rensanor_licensing_LicenseCallback_ = JNIEnv.GetMethodID (class_ref, "setLicenseCallback", "(Lcom/rensanor/licensing/LicenseCallback;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (((object) this).GetType () == ThresholdType)
				JNIEnv.CallVoidMethod (  Handle, id_setLicenseCallback_Lcom_rensanor_licensing_LicenseCallback_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (  Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setLicenseCallback", "(Lcom/rensanor/licensing/LicenseCallback;)V"), __args);
			// Keeps the callback wrapper reachable through the call so its Java peer handle stays
			// valid while Java receives it.
			GC.KeepAlive (p0);
		}
	}
}
