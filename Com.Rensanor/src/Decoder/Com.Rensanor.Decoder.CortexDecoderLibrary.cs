/*
 * Exposes a Java decoder library object to C# through JNI as a set of properties: one read/write
 * security level, the rest read-only (timings, exposure, zoom, torch, license state, symbologies,
 * SDK version, sensitivity boost). Each getter or setter looks up and caches a JNI method ID, then
 * calls the Java method virtually when the runtime type is exactly this class, or nonvirtually on
 * ThresholdClass when a managed subclass is involved, and converts the result into a managed
 * value. Calls also run the other way: a Get...Handler method lazily builds and caches a delegate
 * to a static n_ callback. Java invokes that callback on a managed subclass; it finds the managed
 * peer, reads or writes the possibly overridden property and converts the value back into a JNI
 * value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.Runtime;

namespace Com.Rensanor.Decoder
{
	public partial class CortexDecoderLibrary
	{

#pragma warning disable 0169
		/// <summary>
		/// Java-to-managed entry point for getDecodeTime. The this handle is resolved with
		/// DoNotTransfer because the reference belongs to the JNI caller and must not be released
		/// here; the managed peer's property is then read through virtual dispatch, so a subclass
		/// override supplies the value.
		/// </summary>
		static IntPtr n_GetDecodeTime (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Whatever IList the property returns is turned into a local JNI reference to a Java
			// list, because the native caller expects a java.util.List handle rather than a
			// managed object.
			return global::Android.Runtime.JavaList<global::Java.Lang.Integer>.ToLocalJniHandle (__this.DecodeTime);
		}
#pragma warning restore 0169

		/// <summary>
		/// The list holds boxed Java Integer objects, not C# ints, because the Java signature
		/// returns an untyped java.util.List; callers must unwrap each element (for example with
		/// IntValue()) to get numbers.
		/// </summary>
		public virtual unsafe global::System.Collections.Generic.IList<global::Java.Lang.Integer> DecodeTime {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getDecodeTime' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("getDecodeTime", "()Ljava/util/List;", "GetGetDecodeTimeHandler")]
			get {
				// The method ID is looked up once from class_ref and kept in the field for later
				// calls; if two threads race on the first call, both store the same ID, so the
				// repeated lookup is harmless.
				if (id_getDecodeTime == IntPtr.Zero)
					id_getDecodeTime = JNIEnv.GetMethodID (class_ref, "getDecodeTime", "()Ljava/util/List;");

				// When the runtime type is this class itself, a normal virtual JNI call is
				// correct. For a managed subclass, a virtual Java call would be routed back
				// through the subclass's override; an override that calls base.DecodeTime would
				// then loop forever, so the other branch pins the Java implementation.
				if (GetType () == ThresholdType)
					return global::Android.Runtime.JavaList<global::Java.Lang.Integer>.FromJniHandle (JNIEnv.CallObjectMethod  (Handle, id_getDecodeTime), JniHandleOwnership.TransferLocalRef);
				// This nonvirtual path looks up the method ID on ThresholdClass on every call
				// instead of caching it. TransferLocalRef hands the returned local reference to
				// the new wrapper, which becomes responsible for releasing it.
				return global::Android.Runtime.JavaList<global::Java.Lang.Integer>.FromJniHandle (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getDecodeTime", "()Ljava/util/List;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Holds the callback delegate so it is created only once and stays referenced for as long
		/// as Java may call it; a delegate that is only reachable from native code could otherwise
		/// be collected.
		/// </summary>
		static Delegate cb_getDecoderSecurityLevel;
#pragma warning disable 0169
		/// <summary>
		/// Named by the RegisterAttribute on the DecoderSecurityLevel getter; the runtime calls it
		/// to obtain the delegate it binds to the Java method when a managed subclass overrides the
		/// property.
		/// </summary>
		static Delegate GetGetDecoderSecurityLevelHandler ()
		{
			if (cb_getDecoderSecurityLevel == null)
				cb_getDecoderSecurityLevel = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetDecoderSecurityLevel);
			return cb_getDecoderSecurityLevel;
		}

		/// <summary>
		/// Java calls this when a managed subclass overrides getDecoderSecurityLevel; the result
		/// goes back to Java as a local reference to the underlying Java object, not as a managed
		/// value.
		/// </summary>
		static IntPtr n_GetDecoderSecurityLevel (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// ToLocalJniHandle produces a fresh local reference from the wrapper's handle, so Java
			// gets a reference valid for this native call regardless of what the wrapper later
			// does with its own handle.
			return JNIEnv.ToLocalJniHandle (__this.DecoderSecurityLevel);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached delegate for the setter callback, kept separately from the getter's because the
		/// two have different signatures.
		/// </summary>
		static Delegate cb_setDecoderSecurityLevel_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DecoderSecurityLevel_;
#pragma warning disable 0169
		/// <summary>
		/// Named by the RegisterAttribute on the DecoderSecurityLevel setter; it supplies the
		/// delegate Java calls when a managed subclass overrides setDecoderSecurityLevel.
		/// </summary>
		static Delegate GetSetDecoderSecurityLevel_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DecoderSecurityLevel_Handler ()
		{
			if (cb_setDecoderSecurityLevel_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DecoderSecurityLevel_ == null)
				cb_setDecoderSecurityLevel_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DecoderSecurityLevel_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetDecoderSecurityLevel_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DecoderSecurityLevel_);
			return cb_setDecoderSecurityLevel_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DecoderSecurityLevel_;
		}

		/// <summary>
		/// Java-to-managed setter callback. Both the this handle and the argument handle are owned
		/// by the Java caller, so both are resolved with DoNotTransfer and neither is released
		/// here.
		/// </summary>
		static void n_SetDecoderSecurityLevel_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DecoderSecurityLevel_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The argument is wrapped as the nested CD_DecoderSecurityLevel type; because
			// GetObject is given a handle, a null Java argument arrives as a null managed value.
			global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel p0 = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel> (native_p0, JniHandleOwnership.DoNotTransfer);
			// Assigning through the virtual property lets a managed override of the setter see the
			// value Java passed in.
			__this.DecoderSecurityLevel = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// The only read/write property here. Its value is a Java object of the nested type
		/// CD_DecoderSecurityLevel rather than a C# enum, so values are compared and passed as
		/// wrapper objects.
		/// </summary>
		public virtual unsafe global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel DecoderSecurityLevel {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getDecoderSecurityLevel' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("getDecoderSecurityLevel", "()Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;", "GetGetDecoderSecurityLevelHandler")]
			get {
				// The getter and setter cache separate method IDs, since they refer to different
				// Java methods with different signatures.
				if (id_getDecoderSecurityLevel == IntPtr.Zero)
					id_getDecoderSecurityLevel = JNIEnv.GetMethodID (class_ref, "getDecoderSecurityLevel", "()Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;");

				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel> (JNIEnv.CallObjectMethod  (Handle, id_getDecoderSecurityLevel), JniHandleOwnership.TransferLocalRef);
				// As in the other getters, the nonvirtual call targets ThresholdClass so a managed
				// override calling base does not recurse; the returned local reference is handed
				// over to the wrapper with TransferLocalRef.
				return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getDecoderSecurityLevel", "()Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;")), JniHandleOwnership.TransferLocalRef);
			}
			// Binds the setter to the Java method setDecoderSecurityLevel and names the handler
			// that supplies its Java-to-managed callback.
			[global::Android.Runtime.RegisterAttribute ("setDecoderSecurityLevel", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;)V", "GetSetDecoderSecurityLevel_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DecoderSecurityLevel_Handler")]
			set {
				// Lazily caches the setter's method ID, following the same rule as the getters:
				// one lookup, repeated harmlessly if threads race on the first call.
				if (id_setDecoderSecurityLevel_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DecoderSecurityLevel_ == IntPtr.Zero)
					id_setDecoderSecurityLevel_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DecoderSecurityLevel_ = JNIEnv.GetMethodID (class_ref, "setDecoderSecurityLevel", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;)V");

				// A one-slot argument array allocated on the stack; it lives only for this call,
				// which is enough because JNI reads the arguments synchronously.
				JValue* __args = stackalloc JValue [1];
				// The JValue carries the Java handle of the value being set, so Java receives the
				// same underlying object the wrapper refers to.
				__args [0] = new JValue (value);
				// Same dispatch rule as the getters: a virtual call for the exact binding type, a
				// nonvirtual call on ThresholdClass for managed subclasses, to avoid looping back
				// into an override.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_setDecoderSecurityLevel_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DecoderSecurityLevel_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setDecoderSecurityLevel", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;)V"), __args);

				// Keeps the value's wrapper reachable until the JNI call has returned; otherwise
				// the collector could finalize it after its handle was copied into the argument,
				// releasing the reference while Java is still using it.
				global::System.GC.KeepAlive (value);
			}
		}

		/// <summary>
		/// Cached callback delegate for getDisplayOrientationWrtCamera, used when a managed
		/// subclass overrides DisplayOrientationWrtCamera.
		/// </summary>
		static Delegate cb_getDisplayOrientationWrtCamera;
#pragma warning disable 0169
		static Delegate GetGetDisplayOrientationWrtCameraHandler ()
		{
			if (cb_getDisplayOrientationWrtCamera == null)
				cb_getDisplayOrientationWrtCamera = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetDisplayOrientationWrtCamera);
			return cb_getDisplayOrientationWrtCamera;
		}

		/// <summary>
		/// Returns the int directly: primitive results cross JNI by value, so no handle conversion
		/// or reference ownership is involved.
		/// </summary>
		static int n_GetDisplayOrientationWrtCamera (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.DisplayOrientationWrtCamera;
		}
#pragma warning restore 0169

		/// <summary>
		/// Read-only int reported by the Java getDisplayOrientationWrtCamera method; the binding
		/// adds no range check, so any int the Java side returns is passed through unchanged.
		/// </summary>
		public virtual unsafe int DisplayOrientationWrtCamera {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getDisplayOrientationWrtCamera' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("getDisplayOrientationWrtCamera", "()I", "GetGetDisplayOrientationWrtCameraHandler")]
			get {
				if (id_getDisplayOrientationWrtCamera == IntPtr.Zero)
					id_getDisplayOrientationWrtCamera = JNIEnv.GetMethodID (class_ref, "getDisplayOrientationWrtCamera", "()I");

				// Same virtual-or-nonvirtual choice as above; only the JNI call variant changes
				// with the return type (CallIntMethod for the Java int signature).
				if (GetType () == ThresholdType)
					return JNIEnv.CallIntMethod  (Handle, id_getDisplayOrientationWrtCamera);
				else
					return JNIEnv.CallNonvirtualIntMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getDisplayOrientationWrtCamera", "()I"));
			}
		}

		/// <summary>
		/// Cached callback delegate for getExposureStep.
		/// </summary>
		static Delegate cb_getExposureStep;
#pragma warning disable 0169
		static Delegate GetGetExposureStepHandler ()
		{
			if (cb_getExposureStep == null)
				cb_getExposureStep = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_F) n_GetExposureStep);
			return cb_getExposureStep;
		}

		/// <summary>
		/// Returns the float exposure step to Java by value, read through the possibly overridden
		/// managed property.
		/// </summary>
		static float n_GetExposureStep (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.ExposureStep;
		}
#pragma warning restore 0169

		/// <summary>
		/// Read-only float read from the Java getExposureStep method and passed through without
		/// conversion.
		/// </summary>
		public virtual unsafe float ExposureStep {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getExposureStep' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("getExposureStep", "()F", "GetGetExposureStepHandler")]
			get {
				if (id_getExposureStep == IntPtr.Zero)
					id_getExposureStep = JNIEnv.GetMethodID (class_ref, "getExposureStep", "()F");

				if (GetType () == ThresholdType)
					return JNIEnv.CallFloatMethod  (Handle, id_getExposureStep);
				else
					return JNIEnv.CallNonvirtualFloatMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getExposureStep", "()F"));
			}
		}

		/// <summary>
		/// Cached callback delegate for getExposureValue.
		/// </summary>
		static Delegate cb_getExposureValue;
#pragma warning disable 0169
		static Delegate GetGetExposureValueHandler ()
		{
			if (cb_getExposureValue == null)
				cb_getExposureValue = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_F) n_GetExposureValue);
			return cb_getExposureValue;
		}

		/// <summary>
		/// Returns the managed ExposureValue as a plain float, so an override's value reaches Java
		/// unchanged.
		/// </summary>
		static float n_GetExposureValue (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.ExposureValue;
		}
#pragma warning restore 0169

		/// <summary>
		/// Read-only float read from the Java getExposureValue method; like ExposureStep it uses
		/// CallFloatMethod to match the float signature.
		/// </summary>
		public virtual unsafe float ExposureValue {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getExposureValue' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("getExposureValue", "()F", "GetGetExposureValueHandler")]
			get {
				if (id_getExposureValue == IntPtr.Zero)
					id_getExposureValue = JNIEnv.GetMethodID (class_ref, "getExposureValue", "()F");

				if (GetType () == ThresholdType)
					return JNIEnv.CallFloatMethod  (Handle, id_getExposureValue);
				else
					return JNIEnv.CallNonvirtualFloatMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getExposureValue", "()F"));
			}
		}

		/// <summary>
		/// Cached callback delegate for getFixedExposureTime.
		/// </summary>
		static Delegate cb_getFixedExposureTime;
#pragma warning disable 0169
		static Delegate GetGetFixedExposureTimeHandler ()
		{
			if (cb_getFixedExposureTime == null)
				cb_getFixedExposureTime = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_J) n_GetFixedExposureTime);
			return cb_getFixedExposureTime;
		}

		/// <summary>
		/// Java long and C# long are both 64-bit, so the value crosses the boundary unchanged.
		/// </summary>
		static long n_GetFixedExposureTime (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.FixedExposureTime;
		}
#pragma warning restore 0169

		/// <summary>
		/// Read-only 64-bit value from the Java getFixedExposureTime method; the long type matches
		/// the J in its JNI signature.
		/// </summary>
		public virtual unsafe long FixedExposureTime {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getFixedExposureTime' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("getFixedExposureTime", "()J", "GetGetFixedExposureTimeHandler")]
			get {
				if (id_getFixedExposureTime == IntPtr.Zero)
					id_getFixedExposureTime = JNIEnv.GetMethodID (class_ref, "getFixedExposureTime", "()J");

				if (GetType () == ThresholdType)
					return JNIEnv.CallLongMethod  (Handle, id_getFixedExposureTime);
				else
					return JNIEnv.CallNonvirtualLongMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getFixedExposureTime", "()J"));
			}
		}

		/// <summary>
		/// Cached callback delegate for hasTorch.
		/// </summary>
		static Delegate cb_hasTorch;
#pragma warning disable 0169
		static Delegate GetHasTorchHandler ()
		{
			if (cb_hasTorch == null)
				cb_hasTorch = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_HasTorch);
			return cb_hasTorch;
		}

		/// <summary>
		/// Returns the managed HasTorch result as a Java boolean, so a subclass can report its own
		/// torch availability to Java.
		/// </summary>
		static bool n_HasTorch (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.HasTorch;
		}
#pragma warning restore 0169

		/// <summary>
		/// Read-only boolean mapped from the Java method hasTorch; the Java method name has no
		/// "get" prefix, but the binding still exposes it as a property.
		/// </summary>
		public virtual unsafe bool HasTorch {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='hasTorch' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("hasTorch", "()Z", "GetHasTorchHandler")]
			get {
				if (id_hasTorch == IntPtr.Zero)
					id_hasTorch = JNIEnv.GetMethodID (class_ref, "hasTorch", "()Z");

				if (GetType () == ThresholdType)
					return JNIEnv.CallBooleanMethod  (Handle, id_hasTorch);
				else
					return JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "hasTorch", "()Z"));
			}
		}

		/// <summary>
		/// Cached callback delegate for isAutoFocusResetWithInterval.
		/// </summary>
		static Delegate cb_isAutoFocusResetWithInterval;
#pragma warning disable 0169
		static Delegate GetIsAutoFocusResetWithIntervalHandler ()
		{
			if (cb_isAutoFocusResetWithInterval == null)
				cb_isAutoFocusResetWithInterval = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_IsAutoFocusResetWithInterval);
			return cb_isAutoFocusResetWithInterval;
		}

		/// <summary>
		/// Java-side entry for isAutoFocusResetWithInterval on a managed subclass; it forwards to
		/// the managed property and returns its bool.
		/// </summary>
		static bool n_IsAutoFocusResetWithInterval (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsAutoFocusResetWithInterval;
		}
#pragma warning restore 0169

		/// <summary>
		/// Read-only boolean from the Java isAutoFocusResetWithInterval method; because the binding
		/// defines no setter, it cannot be changed through this class.
		/// </summary>
		public virtual unsafe bool IsAutoFocusResetWithInterval {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='isAutoFocusResetWithInterval' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("isAutoFocusResetWithInterval", "()Z", "GetIsAutoFocusResetWithIntervalHandler")]
			get {
				if (id_isAutoFocusResetWithInterval == IntPtr.Zero)
					id_isAutoFocusResetWithInterval = JNIEnv.GetMethodID (class_ref, "isAutoFocusResetWithInterval", "()Z");

				if (GetType () == ThresholdType)
					return JNIEnv.CallBooleanMethod  (Handle, id_isAutoFocusResetWithInterval);
				else
					return JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isAutoFocusResetWithInterval", "()Z"));
			}
		}

		/// <summary>
		/// Cached callback delegate for isDataFormattingEnabled.
		/// </summary>
		static Delegate cb_isDataFormattingEnabled;
#pragma warning disable 0169
		static Delegate GetIsDataFormattingEnabledHandler ()
		{
			if (cb_isDataFormattingEnabled == null)
				cb_isDataFormattingEnabled = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_IsDataFormattingEnabled);
			return cb_isDataFormattingEnabled;
		}

		/// <summary>
		/// Forwards Java's isDataFormattingEnabled call to the managed property, so an override
		/// decides the answer.
		/// </summary>
		static bool n_IsDataFormattingEnabled (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsDataFormattingEnabled;
		}
#pragma warning restore 0169

		/// <summary>
		/// Read-only boolean from the Java isDataFormattingEnabled method, queried fresh on every
		/// read rather than cached on the managed side.
		/// </summary>
		public virtual unsafe bool IsDataFormattingEnabled {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='isDataFormattingEnabled' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("isDataFormattingEnabled", "()Z", "GetIsDataFormattingEnabledHandler")]
			get {
				if (id_isDataFormattingEnabled == IntPtr.Zero)
					id_isDataFormattingEnabled = JNIEnv.GetMethodID (class_ref, "isDataFormattingEnabled", "()Z");

				if (GetType () == ThresholdType)
					return JNIEnv.CallBooleanMethod  (Handle, id_isDataFormattingEnabled);
				else
					return JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isDataFormattingEnabled", "()Z"));
			}
		}

		/// <summary>
		/// Cached callback delegate for isFixedExposureModeSupported.
		/// </summary>
		static Delegate cb_isFixedExposureModeSupported;
#pragma warning disable 0169
		static Delegate GetIsFixedExposureModeSupportedHandler ()
		{
			if (cb_isFixedExposureModeSupported == null)
				cb_isFixedExposureModeSupported = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_IsFixedExposureModeSupported);
			return cb_isFixedExposureModeSupported;
		}

		/// <summary>
		/// Forwards Java's isFixedExposureModeSupported call to the managed property and returns
		/// the result by value.
		/// </summary>
		static bool n_IsFixedExposureModeSupported (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsFixedExposureModeSupported;
		}
#pragma warning restore 0169

		/// <summary>
		/// Read-only boolean from the Java isFixedExposureModeSupported method; each read makes a
		/// new JNI call.
		/// </summary>
		public virtual unsafe bool IsFixedExposureModeSupported {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='isFixedExposureModeSupported' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("isFixedExposureModeSupported", "()Z", "GetIsFixedExposureModeSupportedHandler")]
			get {
				if (id_isFixedExposureModeSupported == IntPtr.Zero)
					id_isFixedExposureModeSupported = JNIEnv.GetMethodID (class_ref, "isFixedExposureModeSupported", "()Z");

				if (GetType () == ThresholdType)
					return JNIEnv.CallBooleanMethod  (Handle, id_isFixedExposureModeSupported);
				else
					return JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isFixedExposureModeSupported", "()Z"));
			}
		}

		/// <summary>
		/// Cached callback delegate for isLicenseActivated.
		/// </summary>
		static Delegate cb_isLicenseActivated;
#pragma warning disable 0169
		static Delegate GetIsLicenseActivatedHandler ()
		{
			if (cb_isLicenseActivated == null)
				cb_isLicenseActivated = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_IsLicenseActivated);
			return cb_isLicenseActivated;
		}

		/// <summary>
		/// Forwards Java's isLicenseActivated call to the managed property, so a subclass override
		/// controls what Java sees.
		/// </summary>
		static bool n_IsLicenseActivated (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsLicenseActivated;
		}
#pragma warning restore 0169

		/// <summary>
		/// Read-only boolean from the Java isLicenseActivated method; each read makes a new JNI
		/// call, so the value can change between reads.
		/// </summary>
		public virtual unsafe bool IsLicenseActivated {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='isLicenseActivated' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("isLicenseActivated", "()Z", "GetIsLicenseActivatedHandler")]
			get {
				if (id_isLicenseActivated == IntPtr.Zero)
					id_isLicenseActivated = JNIEnv.GetMethodID (class_ref, "isLicenseActivated", "()Z");

				if (GetType () == ThresholdType)
					return JNIEnv.CallBooleanMethod  (Handle, id_isLicenseActivated);
				else
					return JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isLicenseActivated", "()Z"));
			}
		}

		/// <summary>
		/// Cached callback delegate for isLicenseExpired.
		/// </summary>
		static Delegate cb_isLicenseExpired;
#pragma warning disable 0169
		static Delegate GetIsLicenseExpiredHandler ()
		{
			if (cb_isLicenseExpired == null)
				cb_isLicenseExpired = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_IsLicenseExpired);
			return cb_isLicenseExpired;
		}

		/// <summary>
		/// Forwards Java's isLicenseExpired call to the managed property and returns its bool.
		/// </summary>
		static bool n_IsLicenseExpired (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsLicenseExpired;
		}
#pragma warning restore 0169

		/// <summary>
		/// Read-only boolean from the Java isLicenseExpired method, kept separate from
		/// IsLicenseActivated; the two are queried with independent calls and never combined here.
		/// </summary>
		public virtual unsafe bool IsLicenseExpired {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='isLicenseExpired' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("isLicenseExpired", "()Z", "GetIsLicenseExpiredHandler")]
			get {
				if (id_isLicenseExpired == IntPtr.Zero)
					id_isLicenseExpired = JNIEnv.GetMethodID (class_ref, "isLicenseExpired", "()Z");

				if (GetType () == ThresholdType)
					return JNIEnv.CallBooleanMethod  (Handle, id_isLicenseExpired);
				else
					return JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isLicenseExpired", "()Z"));
			}
		}

		/// <summary>
		/// Cached callback delegate for isZoomSupported.
		/// </summary>
		static Delegate cb_isZoomSupported;
#pragma warning disable 0169
		static Delegate GetIsZoomSupportedHandler ()
		{
			if (cb_isZoomSupported == null)
				cb_isZoomSupported = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_IsZoomSupported);
			return cb_isZoomSupported;
		}

		/// <summary>
		/// Forwards Java's isZoomSupported call to the managed property.
		/// </summary>
		static bool n_IsZoomSupported (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsZoomSupported;
		}
#pragma warning restore 0169

		/// <summary>
		/// Read-only boolean from the Java isZoomSupported method.
		/// </summary>
		public virtual unsafe bool IsZoomSupported {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='isZoomSupported' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("isZoomSupported", "()Z", "GetIsZoomSupportedHandler")]
			get {
				if (id_isZoomSupported == IntPtr.Zero)
					id_isZoomSupported = JNIEnv.GetMethodID (class_ref, "isZoomSupported", "()Z");

				if (GetType () == ThresholdType)
					return JNIEnv.CallBooleanMethod  (Handle, id_isZoomSupported);
				else
					return JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isZoomSupported", "()Z"));
			}
		}

		/// <summary>
		/// Cached callback delegate for getLicensedSymbologies.
		/// </summary>
		static Delegate cb_getLicensedSymbologies;
#pragma warning disable 0169
		static Delegate GetGetLicensedSymbologiesHandler ()
		{
			if (cb_getLicensedSymbologies == null)
				cb_getLicensedSymbologies = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetLicensedSymbologies);
			return cb_getLicensedSymbologies;
		}

		/// <summary>
		/// Returns the managed set's Java handle as a new local reference; a subclass override must
		/// return a Java HashSet wrapper, since the property type is the Java collection type.
		/// </summary>
		static IntPtr n_GetLicensedSymbologies (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.LicensedSymbologies);
		}
#pragma warning restore 0169

		/// <summary>
		/// Exposed as a wrapper around the Java HashSet, not converted into a managed set; its
		/// elements stay Java objects, and each read makes a new JNI call and returns a new
		/// wrapper.
		/// </summary>
		public virtual unsafe global::Java.Util.HashSet LicensedSymbologies {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getLicensedSymbologies' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("getLicensedSymbologies", "()Ljava/util/HashSet;", "GetGetLicensedSymbologiesHandler")]
			get {
				if (id_getLicensedSymbologies == IntPtr.Zero)
					id_getLicensedSymbologies = JNIEnv.GetMethodID (class_ref, "getLicensedSymbologies", "()Ljava/util/HashSet;");

				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Java.Util.HashSet> (JNIEnv.CallObjectMethod  (Handle, id_getLicensedSymbologies), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Java.Util.HashSet> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getLicensedSymbologies", "()Ljava/util/HashSet;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Cached callback delegate for getMaxZoom.
		/// </summary>
		static Delegate cb_getMaxZoom;
#pragma warning disable 0169
		static Delegate GetGetMaxZoomHandler ()
		{
			if (cb_getMaxZoom == null)
				cb_getMaxZoom = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_F) n_GetMaxZoom);
			return cb_getMaxZoom;
		}

		/// <summary>
		/// Returns the managed MaxZoom as a float by value.
		/// </summary>
		static float n_GetMaxZoom (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.MaxZoom;
		}
#pragma warning restore 0169

		/// <summary>
		/// Read-only float from the Java getMaxZoom method; it is returned as is, with nothing here
		/// tying it to IsZoomSupported.
		/// </summary>
		public virtual unsafe float MaxZoom {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getMaxZoom' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("getMaxZoom", "()F", "GetGetMaxZoomHandler")]
			get {
				if (id_getMaxZoom == IntPtr.Zero)
					id_getMaxZoom = JNIEnv.GetMethodID (class_ref, "getMaxZoom", "()F");

				if (GetType () == ThresholdType)
					return JNIEnv.CallFloatMethod  (Handle, id_getMaxZoom);
				else
					return JNIEnv.CallNonvirtualFloatMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getMaxZoom", "()F"));
			}
		}

		/// <summary>
		/// Cached callback delegate for getSdkVersion.
		/// </summary>
		static Delegate cb_getSdkVersion;
#pragma warning disable 0169
		static Delegate GetGetSdkVersionHandler ()
		{
			if (cb_getSdkVersion == null)
				cb_getSdkVersion = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetSdkVersion);
			return cb_getSdkVersion;
		}

		/// <summary>
		/// Java expects a java.lang.String, so the managed string is copied into a new Java string
		/// whose local reference is returned.
		/// </summary>
		static IntPtr n_GetSdkVersion (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.SdkVersion);
		}
#pragma warning restore 0169

		/// <summary>
		/// Read-only string from the Java getSdkVersion method; each read copies the Java string
		/// into a new .NET string.
		/// </summary>
		public virtual unsafe string SdkVersion {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getSdkVersion' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("getSdkVersion", "()Ljava/lang/String;", "GetGetSdkVersionHandler")]
			get {
				if (id_getSdkVersion == IntPtr.Zero)
					id_getSdkVersion = JNIEnv.GetMethodID (class_ref, "getSdkVersion", "()Ljava/lang/String;");

				// GetString copies the characters into a managed string and, because of
				// TransferLocalRef, releases the Java local reference afterwards, so nothing is
				// left for the caller to free.
				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getSdkVersion), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSdkVersion", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Cached callback delegate for getSensitivityBoost.
		/// </summary>
		static Delegate cb_getSensitivityBoost;
#pragma warning disable 0169
		static Delegate GetGetSensitivityBoostHandler ()
		{
			if (cb_getSensitivityBoost == null)
				cb_getSensitivityBoost = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetSensitivityBoost);
			return cb_getSensitivityBoost;
		}

		/// <summary>
		/// Java-side entry for getSensitivityBoost on a managed subclass; the managed list is
		/// converted back into a Java list reference.
		/// </summary>
		static IntPtr n_GetSensitivityBoost (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Converts whatever IList<string> the property returns into a local reference to a
			// Java list before returning it to Java.
			return global::Android.Runtime.JavaList<string>.ToLocalJniHandle (__this.SensitivityBoost);
		}
#pragma warning restore 0169

		/// <summary>
		/// The Java method returns an ArrayList, which is exposed as IList&lt;string&gt; through a
		/// JavaList wrapper; elements are read as strings from the underlying Java list.
		/// </summary>
		public virtual unsafe global::System.Collections.Generic.IList<string> SensitivityBoost {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getSensitivityBoost' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("getSensitivityBoost", "()Ljava/util/ArrayList;", "GetGetSensitivityBoostHandler")]
			get {
				if (id_getSensitivityBoost == IntPtr.Zero)
					id_getSensitivityBoost = JNIEnv.GetMethodID (class_ref, "getSensitivityBoost", "()Ljava/util/ArrayList;");

				// The getter's JNI signature names ArrayList, so the method ID lookup must use
				// that exact signature or it will not be found.
				if (GetType () == ThresholdType)
					return global::Android.Runtime.JavaList<string>.FromJniHandle (JNIEnv.CallObjectMethod  (Handle, id_getSensitivityBoost), JniHandleOwnership.TransferLocalRef);
				return global::Android.Runtime.JavaList<string>.FromJniHandle (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSensitivityBoost", "()Ljava/util/ArrayList;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Cached callback delegate for getSensitivityBoostValue.
		/// </summary>
		static Delegate cb_getSensitivityBoostValue;
#pragma warning disable 0169
		static Delegate GetGetSensitivityBoostValueHandler ()
		{
			if (cb_getSensitivityBoostValue == null)
				cb_getSensitivityBoostValue = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetSensitivityBoostValue);
			return cb_getSensitivityBoostValue;
		}

		/// <summary>
		/// Forwards Java's getSensitivityBoostValue call to the managed property, then returns a
		/// new Java string built from its result.
		/// </summary>
		static IntPtr n_GetSensitivityBoostValue (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.SensitivityBoostValue);
		}
#pragma warning restore 0169

		/// <summary>
		/// Read-only string from the Java getSensitivityBoostValue method, converted with GetString
		/// the same way as SdkVersion.
		/// </summary>
		public virtual unsafe string SensitivityBoostValue {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getSensitivityBoostValue' and count(parameter)=0]"
			[global::Android.Runtime.RegisterAttribute ("getSensitivityBoostValue", "()Ljava/lang/String;", "GetGetSensitivityBoostValueHandler")]
			get {
				if (id_getSensitivityBoostValue == IntPtr.Zero)
					id_getSensitivityBoostValue = JNIEnv.GetMethodID (class_ref, "getSensitivityBoostValue", "()Ljava/lang/String;");

				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getSensitivityBoostValue), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSensitivityBoostValue", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

	}
}
