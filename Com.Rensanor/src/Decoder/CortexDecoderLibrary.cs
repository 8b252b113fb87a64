/*
 * Exposes a Java decoder class to managed code through JNI: each member forwards to the Java
 * method with the matching signature and converts arguments and results between managed and Java
 * forms. Instance members look up and cache a method ID on first use, then pick virtual or
 * nonvirtual dispatch depending on whether the runtime type is the bound type itself, so a managed
 * subclass can override members without looping back into itself. Each Get…Handler and n_… pair
 * carries calls the other way: Java invokes the n_ callback, which finds the managed peer and
 * calls the virtual member, so a managed override also answers Java callers. String and array
 * arguments turned into Java objects are released or copied back once the call returns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.Runtime;
using Java.Lang;
using Android.Util;
using Android.Graphics;
using System.Runtime.CompilerServices;
using Com.Rensanor.Util;
using Java.Nio;
 
namespace Com.Rensanor.Decoder {
	public partial class CortexDecoderLibrary : Java.Lang.Object {
		
		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getSizeForROI' and count(parameter)=0]"
		public virtual global::Com.Rensanor.Util.Size SizeForROI {
			// The third Register argument names the static method that supplies the callback
			// delegate, which lets Java reach a managed override of this getter.
			[global::Android.Runtime.Register ("getSizeForROI", "()Lcom/rensanor/util/Size;", "GetGetSizeForROIHandler")]
			get {
				// The method ID is resolved against class_ref once and kept in a static field;
				// every later call on any instance reuses it.
				if (id_getSizeForROI == IntPtr.Zero)
					id_getSizeForROI = JNIEnv.GetMethodID (class_ref, "getSizeForROI", "()Lcom/rensanor/util/Size;");
				// When the object is exactly the bound type, a virtual JNI call lets Java dispatch
				// normally. For a managed subclass the nonvirtual call runs the Java
				// implementation directly, because a virtual call would route back into the
				// managed override and could recurse without end. The nonvirtual branch looks up
				// its method ID on every call instead of caching it.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Util.Size> (JNIEnv.CallObjectMethod  (Handle, id_getSizeForROI), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Util.Size> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSizeForROI", "()Lcom/rensanor/util/Size;")), JniHandleOwnership.TransferLocalRef);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Creates the JNI-callable delegate once and keeps it in a static field, so it stays
		/// reachable for as long as Java may call it.
		/// </summary>
		static Delegate GetGetSizeForROIHandler ()
		{
			// The delegate wraps n_GetSizeForROI, whose signature (env, this) returning a
			// reference matches a parameterless Java method that returns an object.
			if (cb_getSizeForROI == null)
				cb_getSizeForROI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetSizeForROI);
			return cb_getSizeForROI;
		}

		/// <summary>
		/// Java calls this entry point when a managed subclass overrides SizeForROI; it gets the
		/// result from the managed getter and hands it back as a Java reference.
		/// </summary>
		static IntPtr n_GetSizeForROI (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer is used because the this reference belongs to the JNI caller and must
			// not be released here.
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// A new local reference is created for the result because Java expects to own the
			// reference it receives.
			return JNIEnv.ToLocalJniHandle (__this.SizeForROI);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getSupportedCameraResolutions' and count(parameter)=0]"
		public virtual unsafe global::System.Collections.Generic.IList<global::Com.Rensanor.Util.Size> SupportedCameraResolutions {
			// The Java method returns a java.util.List, which the getter wraps as an IList of Size
			// through JavaList.
			[global::Android.Runtime.Register ("getSupportedCameraResolutions", "()Ljava/util/List;", "GetGetSupportedCameraResolutionsHandler")]
			get {
				if (id_getSupportedCameraResolutions == IntPtr.Zero)
					id_getSupportedCameraResolutions = JNIEnv.GetMethodID (class_ref, "getSupportedCameraResolutions", "()Ljava/util/List;");
				// FromJniHandle takes ownership of the returned local reference, so the list
				// wrapper is what releases it.
				if (GetType () == ThresholdType)
					return global::Android.Runtime.JavaList<global::Com.Rensanor.Util.Size>.FromJniHandle (JNIEnv.CallObjectMethod  (Handle, id_getSupportedCameraResolutions), JniHandleOwnership.TransferLocalRef);
				else
					return global::Android.Runtime.JavaList<global::Com.Rensanor.Util.Size>.FromJniHandle (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSupportedCameraResolutions", "()Ljava/util/List;")), JniHandleOwnership.TransferLocalRef);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Lazily builds and caches the callback that Java uses to reach an overridden
		/// SupportedCameraResolutions getter.
		/// </summary>
		static Delegate GetGetSupportedCameraResolutionsHandler ()
		{
			if (cb_getSupportedCameraResolutions == null)
				cb_getSupportedCameraResolutions = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetSupportedCameraResolutions);
			return cb_getSupportedCameraResolutions;
		}

		/// <summary>
		/// Runs when Java asks a managed subclass for its supported resolutions and needs a Java
		/// list in return.
		/// </summary>
		static IntPtr n_GetSupportedCameraResolutions (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// ToLocalJniHandle turns the managed list back into a Java list reference that Java
			// can use.
			return global::Android.Runtime.JavaList<global::Com.Rensanor.Util.Size>.ToLocalJniHandle (__this.SupportedCameraResolutions);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getSymbolModifier' and count(parameter)=0]"
		public virtual string SymbolModifier {
			// The getter maps to the Java method getSymbolModifier, which returns a
			// java.lang.String.
			[global::Android.Runtime.Register ("getSymbolModifier", "()Ljava/lang/String;", "GetGetSymbolModifierHandler")]
			get {
				if (id_getSymbolModifier == IntPtr.Zero)
					id_getSymbolModifier = JNIEnv.GetMethodID (class_ref, "getSymbolModifier", "()Ljava/lang/String;");
				// GetString reads the Java string into a managed string, and TransferLocalRef
				// frees the local reference afterwards.
				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getSymbolModifier), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSymbolModifier", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Caches the delegate for the SymbolModifier callback the first time it is requested.
		/// </summary>
		static Delegate GetGetSymbolModifierHandler ()
		{
			if (cb_getSymbolModifier == null)
				cb_getSymbolModifier = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetSymbolModifier);
			return cb_getSymbolModifier;
		}

		/// <summary>
		/// Java calls this when an override of SymbolModifier exists; the managed string has to
		/// become a new Java string before it is returned.
		/// </summary>
		static IntPtr n_GetSymbolModifier (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// NewString creates a local reference that is returned straight to the JNI caller, so
			// it is not deleted here.
			return JNIEnv.NewString (__this.SymbolModifier);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='CRD_Set' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='boolean']]"
		[Register ("CRD_Set", "(IZ)I", "")]
		public static unsafe int CRD_Set (int p0, bool p1)
		{
			// The static overloads cache a separate method ID for each Java signature, here (int,
			// boolean) returning int.
			if (id_CRD_Set_IZ == IntPtr.Zero)
				id_CRD_Set_IZ = JNIEnv.GetStaticMethodID (class_ref, "CRD_Set", "(IZ)I");
			// The arguments go in a stack-allocated JValue array, which needs no heap allocation
			// and is released when the method returns.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			// These overloads are static, so they skip the virtual or nonvirtual choice and always
			// call the static method on class_ref.
			var __rm = JNIEnv.CallStaticIntMethod  (class_ref, id_CRD_Set_IZ, __args);
			return __rm;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='CRD_Set' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='int']]"
		[Register ("CRD_Set", "(II)I", "")]
		public static unsafe int CRD_Set (int p0, int p1)
		{
			// The same name CRD_Set is resolved separately for the (int, int) signature, since JNI
			// identifies a method by name and signature together.
			if (id_CRD_Set_II == IntPtr.Zero)
				id_CRD_Set_II = JNIEnv.GetStaticMethodID (class_ref, "CRD_Set", "(II)I");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			// The int returned from Java is passed on unchanged.
			var __rm = JNIEnv.CallStaticIntMethod  (class_ref, id_CRD_Set_II, __args);
			return __rm;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='CRD_Set' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='java.nio.ByteBuffer']]"
		[Register ("CRD_Set", "(ILjava/nio/ByteBuffer;)I", "")]
		public static unsafe int CRD_Set (int p0, Java.Nio.ByteBuffer p1)
		{
			// This overload takes a java.nio.ByteBuffer as its second argument, marshalled as the
			// peer's object handle.
			if (id_CRD_Set_ILjava_nio_ByteBuffer_ == IntPtr.Zero)
				id_CRD_Set_ILjava_nio_ByteBuffer_ = JNIEnv.GetStaticMethodID (class_ref, "CRD_Set", "(ILjava/nio/ByteBuffer;)I");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			// Only the peer's handle goes into the JValue, so nothing in this frame otherwise
			// holds the managed wrapper.
			__args [1] = new JValue (p1);
			var __rm = JNIEnv.CallStaticIntMethod  (class_ref, id_CRD_Set_ILjava_nio_ByteBuffer_, __args);
			// KeepAlive keeps p1 reachable until the Java call has finished, so its handle cannot
			// be released by finalization while Java still uses it.
			GC.KeepAlive (p1);
			return __rm;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='SetLicenseKeyString' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("SetLicenseKeyString", "(Ljava/lang/String;Ljava/lang/String;)Lcom/rensanor/licensing/LicenseStatusCode;", "GetSetLicenseKeyString_Ljava_lang_String_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Rensanor.Licensing.LicenseStatusCode SetLicenseKeyString (string p0, string p1)
		{
			// Caches the instance method ID for SetLicenseKeyString, which takes two strings and
			// returns a LicenseStatusCode object.
			if (id_SetLicenseKeyString_Ljava_lang_String_Ljava_lang_String_ == IntPtr.Zero)
				id_SetLicenseKeyString_Ljava_lang_String_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "SetLicenseKeyString", "(Ljava/lang/String;Ljava/lang/String;)Lcom/rensanor/licensing/LicenseStatusCode;");
			// Both strings are copied into new Java strings whose local references this method
			// owns.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = JNIEnv.NewString (p1);
			// The try block makes sure both local string references are deleted even if the Java
			// call throws.
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (native_p1);
				global::Com.Rensanor.Licensing.LicenseStatusCode __rsval;
				// The returned object is wrapped as a LicenseStatusCode with TransferLocalRef, so
				// the wrapper owns that reference.
				if (GetType () == ThresholdType)
					__rsval = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Licensing.LicenseStatusCode> (JNIEnv.CallObjectMethod  (Handle, id_SetLicenseKeyString_Ljava_lang_String_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				else
					__rsval = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Licensing.LicenseStatusCode> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "SetLicenseKeyString", "(Ljava/lang/String;Ljava/lang/String;)Lcom/rensanor/licensing/LicenseStatusCode;"), __args), JniHandleOwnership.TransferLocalRef);
				return __rsval;
			} finally {
				// Deleting the argument references here stops local references from piling up when
				// this is called many times from one native frame.
				JNIEnv.DeleteLocalRef (native_p0);
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Builds and caches the delegate for the two-string callback, whose type takes env, this
		/// and two references and returns a reference.
		/// </summary>
		static Delegate GetSetLicenseKeyString_Ljava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_SetLicenseKeyString_Ljava_lang_String_Ljava_lang_String_ == null)
				cb_SetLicenseKeyString_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_L) n_SetLicenseKeyString_Ljava_lang_String_Ljava_lang_String_);
			return cb_SetLicenseKeyString_Ljava_lang_String_Ljava_lang_String_;
		}

		/// <summary>
		/// Java's two string arguments are read as managed strings, passed to the possibly
		/// overridden method, and its result goes back as a Java reference.
		/// </summary>
		static IntPtr n_SetLicenseKeyString_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The string references belong to the JNI caller, hence DoNotTransfer for both
			// conversions.
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			// The LicenseStatusCode returned by managed code is converted to a new local reference
			// for Java.
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.SetLicenseKeyString (p0, p1));
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='activateLicense' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("activateLicense", "(Ljava/lang/String;)V", "GetActivateLicense_Ljava_lang_String_Handler")]
		public virtual unsafe void ActivateLicense (string p0)
		{
			// activateLicense takes one string and returns nothing, so the call goes through
			// CallVoidMethod.
			if (id_activateLicense_Ljava_lang_String_ == IntPtr.Zero)
				id_activateLicense_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "activateLicense", "(Ljava/lang/String;)V");
			// The string argument is copied into a Java string whose local reference is released
			// in the finally block.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				// Uses the same dispatch choice as the getters: virtual for the exact bound type,
				// and nonvirtual to ThresholdClass for managed subclasses.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_activateLicense_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "activateLicense", "(Ljava/lang/String;)V"), __args);
			} finally {
				// Runs whether or not the Java call threw, so the temporary string reference never
				// leaks.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Caches the delegate for the single-string, void-returning callback.
		/// </summary>
		static Delegate GetActivateLicense_Ljava_lang_String_Handler ()
		{
			if (cb_activateLicense_Ljava_lang_String_ == null)
				cb_activateLicense_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_ActivateLicense_Ljava_lang_String_);
			return cb_activateLicense_Ljava_lang_String_;
		}

		/// <summary>
		/// Java calls this to forward activateLicense to a managed override, converting the string
		/// argument first.
		/// </summary>
		static void n_ActivateLicense_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// DoNotTransfer leaves the caller's string reference alone; only the managed copy is
			// used.
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.ActivateLicense (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='captureCurrentImageInBuffer' and count(parameter)=0]"
		[global::Android.Runtime.Register ("captureCurrentImageInBuffer", "()V", "GetCaptureCurrentImageInBufferHandler")]
		public virtual void CaptureCurrentImageInBuffer ()
		{
			// Parameterless void method, so no JValue array is built and the overload without
			// arguments is called.
			if (id_captureCurrentImageInBuffer == IntPtr.Zero)
				id_captureCurrentImageInBuffer = JNIEnv.GetMethodID (class_ref, "captureCurrentImageInBuffer", "()V");
			// Virtual dispatch for the exact bound type, nonvirtual for subclasses, as in the
			// other instance members.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_captureCurrentImageInBuffer);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "captureCurrentImageInBuffer", "()V"));
		}

#pragma warning disable 0169
		/// <summary>
		/// Caches the (env, this) void delegate that Java uses to reach an overridden
		/// CaptureCurrentImageInBuffer.
		/// </summary>
		static Delegate GetCaptureCurrentImageInBufferHandler ()
		{
			if (cb_captureCurrentImageInBuffer == null)
				cb_captureCurrentImageInBuffer = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_CaptureCurrentImageInBuffer);
			return cb_captureCurrentImageInBuffer;
		}

		/// <summary>
		/// Finds the managed peer for the Java object and calls its virtual method, so any override
		/// runs.
		/// </summary>
		static void n_CaptureCurrentImageInBuffer (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.CaptureCurrentImageInBuffer ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='changeBeepPlayerSound' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("changeBeepPlayerSound", "(Ljava/lang/String;)V", "GetChangeBeepPlayerSound_Ljava_lang_String_Handler")]
		public virtual unsafe void ChangeBeepPlayerSound (string p0)
		{
			// changeBeepPlayerSound takes one string; its method ID is cached on first use.
			if (id_changeBeepPlayerSound_Ljava_lang_String_ == IntPtr.Zero)
				id_changeBeepPlayerSound_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "changeBeepPlayerSound", "(Ljava/lang/String;)V");
			// The managed string becomes a Java string local reference, deleted in the finally
			// block below.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_changeBeepPlayerSound_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "changeBeepPlayerSound", "(Ljava/lang/String;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Caches the delegate for the ChangeBeepPlayerSound callback.
		/// </summary>
		static Delegate GetChangeBeepPlayerSound_Ljava_lang_String_Handler ()
		{
			if (cb_changeBeepPlayerSound_Ljava_lang_String_ == null)
				cb_changeBeepPlayerSound_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_ChangeBeepPlayerSound_Ljava_lang_String_);
			return cb_changeBeepPlayerSound_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts Java's string argument to managed form and passes it to the possibly overridden
		/// method.
		/// </summary>
		static void n_ChangeBeepPlayerSound_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.ChangeBeepPlayerSound (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='closeCamera' and count(parameter)=0]"
		[global::Android.Runtime.Register ("closeCamera", "()V", "GetCloseCameraHandler")]
		public virtual void CloseCamera ()
		{
			// closeCamera is resolved once per process and cached like the other instance methods.
			if (id_closeCamera == IntPtr.Zero)
				id_closeCamera = JNIEnv.GetMethodID (class_ref, "closeCamera", "()V");
			// Chooses virtual or nonvirtual dispatch so a managed override of CloseCamera can call
			// base without looping back.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_closeCamera);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "closeCamera", "()V"));
		}

#pragma warning disable 0169
		/// <summary>
		/// Caches the void callback delegate for closeCamera.
		/// </summary>
		static Delegate GetCloseCameraHandler ()
		{
			if (cb_closeCamera == null)
				cb_closeCamera = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_CloseCamera);
			return cb_closeCamera;
		}

		/// <summary>
		/// Entry point Java uses when a managed subclass overrides CloseCamera.
		/// </summary>
		static void n_CloseCamera (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.CloseCamera ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='closeSharedObject' and count(parameter)=0]"
		[global::Android.Runtime.Register ("closeSharedObject", "()V", "GetCloseSharedObjectHandler")]
		public virtual void CloseSharedObject ()
		{
			// closeSharedObject takes no arguments and returns nothing.
			if (id_closeSharedObject == IntPtr.Zero)
				id_closeSharedObject = JNIEnv.GetMethodID (class_ref, "closeSharedObject", "()V");
			// Same dispatch rule: exact bound type calls virtually, while subclasses call the Java
			// implementation on ThresholdClass directly.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_closeSharedObject);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "closeSharedObject", "()V"));
		}

#pragma warning disable 0169
		/// <summary>
		/// Caches the void callback delegate for closeSharedObject.
		/// </summary>
		static Delegate GetCloseSharedObjectHandler ()
		{
			if (cb_closeSharedObject == null)
				cb_closeSharedObject = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_CloseSharedObject);
			return cb_closeSharedObject;
		}

		/// <summary>
		/// Looks up the managed peer and forwards the call to its virtual CloseSharedObject.
		/// </summary>
		static void n_CloseSharedObject (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.CloseSharedObject ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='currentSizeOfDecoderVideo' and count(parameter)=0]"
		[global::Android.Runtime.Register ("currentSizeOfDecoderVideo", "()Lcom/rensanor/util/Size;", "GetCurrentSizeOfDecoderVideoHandler")]
		public virtual global::Com.Rensanor.Util.Size CurrentSizeOfDecoderVideo ()
		{
			// Declared as a method rather than a property, though it takes no arguments and
			// returns a Size.
			if (id_currentSizeOfDecoderVideo == IntPtr.Zero)
				id_currentSizeOfDecoderVideo = JNIEnv.GetMethodID (class_ref, "currentSizeOfDecoderVideo", "()Lcom/rensanor/util/Size;");
			// The returned Size reference is wrapped with TransferLocalRef, so the wrapper frees
			// the local reference.
			if (GetType () == ThresholdType)
				return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Util.Size> (JNIEnv.CallObjectMethod  (Handle, id_currentSizeOfDecoderVideo), JniHandleOwnership.TransferLocalRef);
			else
				return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Util.Size> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "currentSizeOfDecoderVideo", "()Lcom/rensanor/util/Size;")), JniHandleOwnership.TransferLocalRef);
		}

#pragma warning disable 0169
		/// <summary>
		/// Caches the reference-returning delegate for currentSizeOfDecoderVideo.
		/// </summary>
		static Delegate GetCurrentSizeOfDecoderVideoHandler ()
		{
			if (cb_currentSizeOfDecoderVideo == null)
				cb_currentSizeOfDecoderVideo = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_CurrentSizeOfDecoderVideo);
			return cb_currentSizeOfDecoderVideo;
		}

		/// <summary>
		/// Java calls this to get the Size from a managed override and receives it as a new local
		/// reference.
		/// </summary>
		static IntPtr n_CurrentSizeOfDecoderVideo (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// ToLocalJniHandle produces the reference Java receives as the return value.
			return JNIEnv.ToLocalJniHandle (__this.CurrentSizeOfDecoderVideo ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='decoderTimeLimitInMilliseconds' and count(parameter)=1 and parameter[1][@type='int']]"
		[global::Android.Runtime.Register ("decoderTimeLimitInMilliseconds", "(I)V", "GetDecoderTimeLimitInMilliseconds_IHandler")]
		public virtual unsafe void DecoderTimeLimitInMilliseconds (int p0)
		{
			// The single int argument is passed to the Java method as a JValue.
			if (id_decoderTimeLimitInMilliseconds_I == IntPtr.Zero)
				id_decoderTimeLimitInMilliseconds_I = JNIEnv.GetMethodID (class_ref, "decoderTimeLimitInMilliseconds", "(I)V");
			// A one-slot stack array is enough for the single int argument.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			// Virtual call for the exact bound type, nonvirtual for subclasses; the value itself
			// is passed unchanged in both cases.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod (Handle, id_decoderTimeLimitInMilliseconds_I, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "decoderTimeLimitInMilliseconds", "(I)V"), __args);
		}

#pragma warning disable 0169
		/// <summary>
		/// Caches the delegate whose signature takes env, this and an int and returns nothing.
		/// </summary>
		static Delegate GetDecoderTimeLimitInMilliseconds_IHandler ()
		{
			if (cb_decoderTimeLimitInMilliseconds_I == null)
				cb_decoderTimeLimitInMilliseconds_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_DecoderTimeLimitInMilliseconds_I);
			return cb_decoderTimeLimitInMilliseconds_I;
		}

		/// <summary>
		/// The int comes straight from JNI with no conversion and is handed to the managed method.
		/// </summary>
		static void n_DecoderTimeLimitInMilliseconds_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.DecoderTimeLimitInMilliseconds (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='decoderVersion' and count(parameter)=0]"
		[global::Android.Runtime.Register ("decoderVersion", "()Ljava/lang/String;", "GetDecoderVersionHandler")]
		public virtual string DecoderVersion ()
		{
			// The result is a Java string turned into a managed string.
			if (id_decoderVersion == IntPtr.Zero)
				id_decoderVersion = JNIEnv.GetMethodID (class_ref, "decoderVersion", "()Ljava/lang/String;");
			if (GetType () == ThresholdType)
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_decoderVersion), JniHandleOwnership.TransferLocalRef);
			else
				return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "decoderVersion", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
		}

#pragma warning disable 0169
		/// <summary>
		/// Caches the delegate for the DecoderVersion callback.
		/// </summary>
		static Delegate GetDecoderVersionHandler ()
		{
			if (cb_decoderVersion == null)
				cb_decoderVersion = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_DecoderVersion);
			return cb_decoderVersion;
		}

		/// <summary>
		/// Returns a new Java string built from whatever the managed method returns.
		/// </summary>
		static IntPtr n_DecoderVersion (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// NewString creates the local reference that becomes the JNI return value.
			return JNIEnv.NewString (__this.DecoderVersion ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='decoderVersionLevel' and count(parameter)=0]"
		[global::Android.Runtime.Register ("decoderVersionLevel", "()Ljava/lang/String;", "GetDecoderVersionLevelHandler")]
		public virtual string DecoderVersionLevel ()
		{
			// decoderVersionLevel also returns a string; its method ID is cached separately from
			// decoderVersion.
			if (id_decoderVersionLevel == IntPtr.Zero)
				id_decoderVersionLevel = JNIEnv.GetMethodID (class_ref, "decoderVersionLevel", "()Ljava/lang/String;");
			if (GetType () == ThresholdType)
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_decoderVersionLevel), JniHandleOwnership.TransferLocalRef);
			else
				return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "decoderVersionLevel", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
		}

#pragma warning disable 0169
		/// <summary>
		/// Caches the delegate for the DecoderVersionLevel callback.
		/// </summary>
		static Delegate GetDecoderVersionLevelHandler ()
		{
			if (cb_decoderVersionLevel == null)
				cb_decoderVersionLevel = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_DecoderVersionLevel);
			return cb_decoderVersionLevel;
		}

		/// <summary>
		/// Forwards to the managed DecoderVersionLevel and converts its string result for Java.
		/// </summary>
		static IntPtr n_DecoderVersionLevel (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.DecoderVersionLevel ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='doDecode' and count(parameter)=4 and parameter[1][@type='byte[]'] and parameter[2][@type='int'] and parameter[3][@type='int'] and parameter[4][@type='int']]"
		[global::Android.Runtime.Register ("doDecode", "([BIII)V", "GetDoDecode_arrayBIIIHandler")]
		public virtual unsafe void DoDecode (byte[] p0, int p1, int p2, int p3)
		{
			// Signature ([BIII)V: a byte array followed by three ints, returning nothing.
			if (id_doDecode_arrayBIII == IntPtr.Zero)
				id_doDecode_arrayBIII = JNIEnv.GetMethodID (class_ref, "doDecode", "([BIII)V");
			// NewArray copies the managed bytes into a new Java byte array, so Java works on a
			// copy and not on p0 itself.
			IntPtr native_p0 = JNIEnv.NewArray (p0);
			try {
				JValue* __args = stackalloc JValue [4];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (p1);
				__args [2] = new JValue (p2);
				__args [3] = new JValue (p3);
				// The four arguments are built before dispatch so that both the virtual and the
				// nonvirtual branch pass the same array reference.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_doDecode_arrayBIII, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "doDecode", "([BIII)V"), __args);
			} finally {
				// Copy-back and cleanup happen only for a non-null array; they run in finally, so
				// Java's changes are still copied back when the call throws.
				if (p0 != null) {
					// Copies the Java array's contents back into p0, so the caller sees any bytes
					// Java changed during the call.
					JNIEnv.CopyArray (native_p0, p0);
					JNIEnv.DeleteLocalRef (native_p0);
					// Keeps p0 reachable until the copy-back has finished.
					GC.KeepAlive (p0);
				}
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Caches the delegate for the byte-array overload; its type takes one reference and three
		/// ints.
		/// </summary>
		static Delegate GetDoDecode_arrayBIIIHandler ()
		{
			if (cb_doDecode_arrayBIII == null)
				cb_doDecode_arrayBIII = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLIII_V) n_DoDecode_arrayBIII);
			return cb_doDecode_arrayBIII;
		}

		/// <summary>
		/// Java reaches a managed override of DoDecode through this; the array has to be copied in
		/// and back out.
		/// </summary>
		static void n_DoDecode_arrayBIII (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1, int p2, int p3)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// GetArray copies the Java bytes into a new managed array, so the override works on a
			// copy.
			byte[] p0 = (byte[]) JNIEnv.GetArray (native_p0, JniHandleOwnership.DoNotTransfer, typeof (byte));
			__this.DoDecode (p0, p1, p2, p3);
			// Writes the managed array back to the Java array so Java's caller sees changes made
			// by the override.
			if (p0 != null)
				JNIEnv.CopyArray (p0, native_p0);
		}
#pragma warning restore 0169

#pragma warning disable 0169
		/// <summary>
		/// Caches the delegate for the ByteBuffer form of doDecode, which has the same shape of one
		/// reference and three ints.
		/// </summary>
		static Delegate GetDoDecode_Ljava_nio_ByteBuffer_IIIHandler ()
		{
			if (cb_doDecode_Ljava_nio_ByteBuffer_III == null)
				cb_doDecode_Ljava_nio_ByteBuffer_III = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLIII_V) n_DoDecode_Ljava_nio_ByteBuffer_III);
			return cb_doDecode_Ljava_nio_ByteBuffer_III;
		}

		/// <summary>
		/// Java calls this when a managed subclass overrides the ByteBuffer overload of DoDecode.
		/// </summary>
		static void n_DoDecode_Ljava_nio_ByteBuffer_III (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1, int p2, int p3)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The buffer is wrapped as a ByteBuffer peer without taking ownership of the caller's
			// reference.
			global::Java.Nio.ByteBuffer p0 = global::Java.Lang.Object.GetObject<global::Java.Nio.ByteBuffer> (native_p0, JniHandleOwnership.DoNotTransfer);
			// No copy-back is needed because the ByteBuffer wrapper refers to the Java buffer
			// itself and not to a copied array.
			__this.DoDecode (p0, p1, p2, p3);
		}
#pragma warning restore 0169
	}
}
