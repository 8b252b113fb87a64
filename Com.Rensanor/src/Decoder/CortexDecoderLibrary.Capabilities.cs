/*
 * Bridges a Java decoder class and C# through JNI in both directions. Each public virtual method
 * calls into the Java peer: it caches a jmethodID in a static id_ field, packs any argument into
 * JValue slots, calls virtually or nonvirtually depending on whether the instance is a managed
 * subclass, and converts the returned reference into a managed string, array or wrapper. Each
 * static n_ callback is the reverse path, letting Java reach a managed override. A Get...Handler
 * method named in the RegisterAttribute lazily builds and caches a delegate over that callback in
 * a static cb_ field. The calls read camera ranges, supported modes, license details and a version
 * string, and write a license file path, the low-contrast flag, a beep and the region-of-interest
 * height.
 */
using System;
using Android.Runtime;

namespace Com.Rensanor.Decoder {
	public partial class CortexDecoderLibrary : global::Java.Lang.Object {
#pragma warning disable 0169
		/// <summary>
		/// Entry point when Java calls a managed override. Both handles arrive borrowed, so
		/// DoNotTransfer leaves their release to the JNI caller. The managed string result is
		/// copied into a new Java string, whose local reference becomes the return value.
		/// </summary>
		static IntPtr n_GetConfigStringForDataParsingType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The enum argument is a Java object rather than an int, so it is resolved to its
			// managed peer like the instance itself.
			global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType p0 = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType> (native_p0, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.NewString (__this.GetConfigStringForDataParsingType (p0));
			return __ret;
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached jmethodID for the virtual call path. IntPtr.Zero means it has not been resolved
		/// yet, and the first call looks it up on class_ref.
		/// </summary>
		static IntPtr id_getConfigStringForDataParsingType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_;
		/// <summary>
		/// The three strings give the Java method name and its JNI signature (one
		/// CD_DataParsingType argument, String result). The third names the static method that
		/// supplies the callback delegate when a managed subclass overrides this method.
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("getConfigStringForDataParsingType", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;)Ljava/lang/String;", "GetGetConfigStringForDataParsingType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_Handler")]
		public unsafe virtual string GetConfigStringForDataParsingType (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType p0)
		{
			if (id_getConfigStringForDataParsingType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_ == IntPtr.Zero)
				id_getConfigStringForDataParsingType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_ = JNIEnv.GetMethodID (class_ref, "getConfigStringForDataParsingType", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;)Ljava/lang/String;");
			// A one-slot argument array on the stack, which is why the method is unsafe. The
			// JValue holds only the raw Java handle of p0.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			string __ret;
			// When the runtime type is exactly the bound type, an ordinary virtual Java call is
			// made. For a managed subclass, a virtual call would dispatch back into the override
			// through the registered callback and recurse. So the nonvirtual call on
			// ThresholdClass reaches the Java implementation directly, and its method ID is
			// resolved at call time rather than taken from the cache.
			if (GetType () == ThresholdType)
				__ret = JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getConfigStringForDataParsingType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_, __args), JniHandleOwnership.TransferLocalRef);
			else
				__ret = JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getConfigStringForDataParsingType", "(Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;)Ljava/lang/String;"), __args), JniHandleOwnership.TransferLocalRef);
			// Keeps the managed wrapper of p0 reachable until the Java call returns. Once it is
			// copied into the JValue, only its raw handle is referenced, so the wrapper could
			// otherwise be collected and its handle released mid-call.
			GC.KeepAlive (p0);
			return __ret;
		}

		/// <summary>
		/// Cached delegate over n_GetExposureCompensationRange, created on the first request and
		/// returned on every later one.
		/// </summary>
		static Delegate cb_getExposureCompensationRange;
#pragma warning disable 0169
		/// <summary>
		/// Called by the name given in the RegisterAttribute below when the runtime binds the Java
		/// method to managed code. The cast fixes the delegate shape to (env, this) returning an
		/// object handle, matching the callback.
		/// </summary>
		static Delegate GetGetExposureCompensationRangeHandler ()
		{
			if (cb_getExposureCompensationRange == null)
				cb_getExposureCompensationRange = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetExposureCompensationRange);
			return cb_getExposureCompensationRange;
		}

		/// <summary>
		/// NewArray copies the managed int[] into a new Java int[] and returns its local reference
		/// as the method result.
		/// </summary>
		static IntPtr n_GetExposureCompensationRange (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewArray (__this.GetExposureCompensationRange ());
		}
#pragma warning restore 0169

		static IntPtr id_getExposureCompensationRange;
		/// <summary>
		/// "()[I" is the JNI signature of a method with no arguments returning int[].
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("getExposureCompensationRange", "()[I", "GetGetExposureCompensationRangeHandler")]
		public virtual int[] GetExposureCompensationRange ()
		{
			if (id_getExposureCompensationRange == IntPtr.Zero)
				id_getExposureCompensationRange = JNIEnv.GetMethodID (class_ref, "getExposureCompensationRange", "()[I");
			// TransferLocalRef lets GetArray delete the returned local reference once the elements
			// are copied into a managed int[], so repeated calls do not pile up local references.
			// A null Java array comes back as null.
			if (GetType () == ThresholdType)
				return (int[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod  (Handle, id_getExposureCompensationRange), JniHandleOwnership.TransferLocalRef, typeof (int));
			else
				return (int[]) JNIEnv.GetArray (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getExposureCompensationRange", "()[I")), JniHandleOwnership.TransferLocalRef, typeof (int));
		}

		static Delegate cb_getExposureValueRange;
#pragma warning disable 0169
		static Delegate GetGetExposureValueRangeHandler ()
		{
			if (cb_getExposureValueRange == null)
				cb_getExposureValueRange = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetExposureValueRange);
			return cb_getExposureValueRange;
		}

		static IntPtr n_GetExposureValueRange (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewArray (__this.GetExposureValueRange ());
		}
#pragma warning restore 0169

		static IntPtr id_getExposureValueRange;
		/// <summary>
		/// "()[F" means no arguments and a float[] result, copied into a new managed float[].
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("getExposureValueRange", "()[F", "GetGetExposureValueRangeHandler")]
		public virtual float[] GetExposureValueRange ()
		{
			if (id_getExposureValueRange == IntPtr.Zero)
				id_getExposureValueRange = JNIEnv.GetMethodID (class_ref, "getExposureValueRange", "()[F");
			if (GetType () == ThresholdType)
				return (float[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod  (Handle, id_getExposureValueRange), JniHandleOwnership.TransferLocalRef, typeof (float));
			else
				return (float[]) JNIEnv.GetArray (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getExposureValueRange", "()[F")), JniHandleOwnership.TransferLocalRef, typeof (float));
		}

		static Delegate cb_getFixedExposureTimeRange;
#pragma warning disable 0169
		static Delegate GetGetFixedExposureTimeRangeHandler ()
		{
			if (cb_getFixedExposureTimeRange == null)
				cb_getFixedExposureTimeRange = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetFixedExposureTimeRange);
			return cb_getFixedExposureTimeRange;
		}

		static IntPtr n_GetFixedExposureTimeRange (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewArray (__this.GetFixedExposureTimeRange ());
		}
#pragma warning restore 0169

		static IntPtr id_getFixedExposureTimeRange;
		/// <summary>
		/// "()[J" maps to long[]. Java long and C# long are both 64-bit, so each value passes
		/// through unchanged.
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("getFixedExposureTimeRange", "()[J", "GetGetFixedExposureTimeRangeHandler")]
		public virtual long[] GetFixedExposureTimeRange ()
		{
			if (id_getFixedExposureTimeRange == IntPtr.Zero)
				id_getFixedExposureTimeRange = JNIEnv.GetMethodID (class_ref, "getFixedExposureTimeRange", "()[J");
			if (GetType () == ThresholdType)
				return (long[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod  (Handle, id_getFixedExposureTimeRange), JniHandleOwnership.TransferLocalRef, typeof (long));
			else
				return (long[]) JNIEnv.GetArray (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getFixedExposureTimeRange", "()[J")), JniHandleOwnership.TransferLocalRef, typeof (long));
		}

		static Delegate cb_getFocusDistance;
#pragma warning disable 0169
		static Delegate GetGetFocusDistanceHandler ()
		{
			if (cb_getFocusDistance == null)
				cb_getFocusDistance = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetFocusDistance);
			return cb_getFocusDistance;
		}

		static IntPtr n_GetFocusDistance (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewArray (__this.GetFocusDistance ());
		}
#pragma warning restore 0169

		static IntPtr id_getFocusDistance;
		/// <summary>
		/// Same float[] path as GetExposureValueRange. The number of entries and their meaning come
		/// from the Java side, not from this wrapper.
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("getFocusDistance", "()[F", "GetGetFocusDistanceHandler")]
		public virtual float[] GetFocusDistance ()
		{
			if (id_getFocusDistance == IntPtr.Zero)
				id_getFocusDistance = JNIEnv.GetMethodID (class_ref, "getFocusDistance", "()[F");
			if (GetType () == ThresholdType)
				return (float[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod  (Handle, id_getFocusDistance), JniHandleOwnership.TransferLocalRef, typeof (float));
			else
				return (float[]) JNIEnv.GetArray (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getFocusDistance", "()[F")), JniHandleOwnership.TransferLocalRef, typeof (float));
		}

		static Delegate cb_getLicenseExpirationDate;
#pragma warning disable 0169
		static Delegate GetGetLicenseExpirationDateHandler ()
		{
			if (cb_getLicenseExpirationDate == null)
				cb_getLicenseExpirationDate = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetLicenseExpirationDate);
			return cb_getLicenseExpirationDate;
		}

		static IntPtr n_GetLicenseExpirationDate (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// ToLocalJniHandle gives Java a new local reference to the Date behind the returned
			// managed wrapper.
			return JNIEnv.ToLocalJniHandle (__this.GetLicenseExpirationDate ());
		}
#pragma warning restore 0169

		static IntPtr id_getLicenseExpirationDate;
		[global::Android.Runtime.RegisterAttribute ("getLicenseExpirationDate", "()Ljava/util/Date;", "GetGetLicenseExpirationDateHandler")]
		public virtual global::Java.Util.Date GetLicenseExpirationDate ()
		{
			if (id_getLicenseExpirationDate == IntPtr.Zero)
				id_getLicenseExpirationDate = JNIEnv.GetMethodID (class_ref, "getLicenseExpirationDate", "()Ljava/util/Date;");
			// GetObject wraps the returned reference as a Java.Util.Date and, with
			// TransferLocalRef, takes ownership of that local reference. A null Java result gives
			// null.
			if (GetType () == ThresholdType)
				return global::Java.Lang.Object.GetObject<global::Java.Util.Date> (JNIEnv.CallObjectMethod  (Handle, id_getLicenseExpirationDate), JniHandleOwnership.TransferLocalRef);
			else
				return global::Java.Lang.Object.GetObject<global::Java.Util.Date> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getLicenseExpirationDate", "()Ljava/util/Date;")), JniHandleOwnership.TransferLocalRef);
		}

		static Delegate cb_getLicensedPerformanceFeatures;
#pragma warning disable 0169
		static Delegate GetGetLicensedPerformanceFeaturesHandler ()
		{
			if (cb_getLicensedPerformanceFeatures == null)
				cb_getLicensedPerformanceFeatures = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetLicensedPerformanceFeatures);
			return cb_getLicensedPerformanceFeatures;
		}

		static IntPtr n_GetLicensedPerformanceFeatures (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.GetLicensedPerformanceFeatures ());
		}
#pragma warning restore 0169

		static IntPtr id_getLicensedPerformanceFeatures;
		/// <summary>
		/// "()Ljava/util/HashSet;" returns the concrete HashSet type, so the result is a
		/// Java-backed wrapper rather than a managed collection. Its elements stay Java objects,
		/// and each access crosses JNI.
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("getLicensedPerformanceFeatures", "()Ljava/util/HashSet;", "GetGetLicensedPerformanceFeaturesHandler")]
		public virtual global::Java.Util.HashSet GetLicensedPerformanceFeatures ()
		{
			if (id_getLicensedPerformanceFeatures == IntPtr.Zero)
				id_getLicensedPerformanceFeatures = JNIEnv.GetMethodID (class_ref, "getLicensedPerformanceFeatures", "()Ljava/util/HashSet;");
			if (GetType () == ThresholdType)
				return global::Java.Lang.Object.GetObject<global::Java.Util.HashSet> (JNIEnv.CallObjectMethod  (Handle, id_getLicensedPerformanceFeatures), JniHandleOwnership.TransferLocalRef);
			else
				return global::Java.Lang.Object.GetObject<global::Java.Util.HashSet> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getLicensedPerformanceFeatures", "()Ljava/util/HashSet;")), JniHandleOwnership.TransferLocalRef);
		}

		static Delegate cb_getSupportedCameraTypes;
#pragma warning disable 0169
		static Delegate GetGetSupportedCameraTypesHandler ()
		{
			if (cb_getSupportedCameraTypes == null)
				cb_getSupportedCameraTypes = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetSupportedCameraTypes);
			return cb_getSupportedCameraTypes;
		}

		static IntPtr n_GetSupportedCameraTypes (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The type argument sets the element class of the new Java array to CameraType, so it
			// matches the "()[Lcom/rensanor/camera/CameraType;" signature rather than an array of
			// some other element type.
			return JNIEnv.NewArray<global::Com.Rensanor.Camera.CameraType> (__this.GetSupportedCameraTypes ());
		}
#pragma warning restore 0169

		static IntPtr id_getSupportedCameraTypes;
		[global::Android.Runtime.RegisterAttribute ("getSupportedCameraTypes", "()[Lcom/rensanor/camera/CameraType;", "GetGetSupportedCameraTypesHandler")]
		public virtual global::Com.Rensanor.Camera.CameraType[] GetSupportedCameraTypes ()
		{
			if (id_getSupportedCameraTypes == IntPtr.Zero)
				id_getSupportedCameraTypes = JNIEnv.GetMethodID (class_ref, "getSupportedCameraTypes", "()[Lcom/rensanor/camera/CameraType;");
			// The typeof argument tells GetArray to wrap each element of the returned Java array
			// as a managed CameraType.
			if (GetType () == ThresholdType)
				return (global::Com.Rensanor.Camera.CameraType[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod  (Handle, id_getSupportedCameraTypes), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Rensanor.Camera.CameraType));
			else
				return (global::Com.Rensanor.Camera.CameraType[]) JNIEnv.GetArray (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSupportedCameraTypes", "()[Lcom/rensanor/camera/CameraType;")), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Rensanor.Camera.CameraType));
		}

		static Delegate cb_getSupportedFocusModes;
#pragma warning disable 0169
		static Delegate GetGetSupportedFocusModesHandler ()
		{
			if (cb_getSupportedFocusModes == null)
				cb_getSupportedFocusModes = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetSupportedFocusModes);
			return cb_getSupportedFocusModes;
		}

		static IntPtr n_GetSupportedFocusModes (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Typed for the same reason as above: the Java array must hold Focus elements to match
			// "()[Lcom/rensanor/camera/Focus;".
			return JNIEnv.NewArray<global::Com.Rensanor.Camera.Focus> (__this.GetSupportedFocusModes ());
		}
#pragma warning restore 0169

		static IntPtr id_getSupportedFocusModes;
		[global::Android.Runtime.RegisterAttribute ("getSupportedFocusModes", "()[Lcom/rensanor/camera/Focus;", "GetGetSupportedFocusModesHandler")]
		public virtual global::Com.Rensanor.Camera.Focus[] GetSupportedFocusModes ()
		{
			if (id_getSupportedFocusModes == IntPtr.Zero)
				id_getSupportedFocusModes = JNIEnv.GetMethodID (class_ref, "getSupportedFocusModes", "()[Lcom/rensanor/camera/Focus;");
			// Each returned element is wrapped as a managed Focus, mirroring the CameraType
			// conversion.
			if (GetType () == ThresholdType)
				return (global::Com.Rensanor.Camera.Focus[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod  (Handle, id_getSupportedFocusModes), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Rensanor.Camera.Focus));
			else
				return (global::Com.Rensanor.Camera.Focus[]) JNIEnv.GetArray (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSupportedFocusModes", "()[Lcom/rensanor/camera/Focus;")), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Rensanor.Camera.Focus));
		}

		static Delegate cb_getSupportedWhiteBalance;
#pragma warning disable 0169
		static Delegate GetGetSupportedWhiteBalanceHandler ()
		{
			if (cb_getSupportedWhiteBalance == null)
				cb_getSupportedWhiteBalance = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetSupportedWhiteBalance);
			return cb_getSupportedWhiteBalance;
		}

		static IntPtr n_GetSupportedWhiteBalance (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// String arrays need no type argument: NewArray builds a java.lang.String[] and copies
			// each managed string into it.
			return JNIEnv.NewArray (__this.GetSupportedWhiteBalance ());
		}
#pragma warning restore 0169

		static IntPtr id_getSupportedWhiteBalance;
		[global::Android.Runtime.RegisterAttribute ("getSupportedWhiteBalance", "()[Ljava/lang/String;", "GetGetSupportedWhiteBalanceHandler")]
		public virtual string[] GetSupportedWhiteBalance ()
		{
			if (id_getSupportedWhiteBalance == IntPtr.Zero)
				id_getSupportedWhiteBalance = JNIEnv.GetMethodID (class_ref, "getSupportedWhiteBalance", "()[Ljava/lang/String;");
			// Each java.lang.String element is copied into a managed string in the returned array.
			if (GetType () == ThresholdType)
				return (string[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod  (Handle, id_getSupportedWhiteBalance), JniHandleOwnership.TransferLocalRef, typeof (string));
			else
				return (string[]) JNIEnv.GetArray (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSupportedWhiteBalance", "()[Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef, typeof (string));
		}

		static Delegate cb_getZoomRatios;
#pragma warning disable 0169
		static Delegate GetGetZoomRatiosHandler ()
		{
			if (cb_getZoomRatios == null)
				cb_getZoomRatios = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetZoomRatios);
			return cb_getZoomRatios;
		}

		static IntPtr n_GetZoomRatios (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewArray (__this.GetZoomRatios ());
		}
#pragma warning restore 0169

		static IntPtr id_getZoomRatios;
		[global::Android.Runtime.RegisterAttribute ("getZoomRatios", "()[F", "GetGetZoomRatiosHandler")]
		public virtual float[] GetZoomRatios ()
		{
			if (id_getZoomRatios == IntPtr.Zero)
				id_getZoomRatios = JNIEnv.GetMethodID (class_ref, "getZoomRatios", "()[F");
			if (GetType () == ThresholdType)
				return (float[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod  (Handle, id_getZoomRatios), JniHandleOwnership.TransferLocalRef, typeof (float));
			else
				return (float[]) JNIEnv.GetArray (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getZoomRatios", "()[F")), JniHandleOwnership.TransferLocalRef, typeof (float));
		}

		static Delegate cb_isAutoFocusResetByCount;
#pragma warning disable 0169
		static Delegate GetIsAutoFocusResetByCountHandler ()
		{
			// The delegate type matches n_IsAutoFocusResetByCount: two handles in, a boolean out.
			if (cb_isAutoFocusResetByCount == null)
				cb_isAutoFocusResetByCount = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_IsAutoFocusResetByCount);
			return cb_isAutoFocusResetByCount;
		}

		static bool n_IsAutoFocusResetByCount (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Primitives cross JNI by value, so the bool is returned directly with no reference to
			// create or release.
			return __this.IsAutoFocusResetByCount ();
		}
#pragma warning restore 0169

		static IntPtr id_isAutoFocusResetByCount;
		[global::Android.Runtime.RegisterAttribute ("isAutoFocusResetByCount", "()Z", "GetIsAutoFocusResetByCountHandler")]
		public virtual bool IsAutoFocusResetByCount ()
		{
			if (id_isAutoFocusResetByCount == IntPtr.Zero)
				id_isAutoFocusResetByCount = JNIEnv.GetMethodID (class_ref, "isAutoFocusResetByCount", "()Z");
			// CallBooleanMethod returns the converted bool, so unlike the object-returning calls
			// there is no local reference to take over.
			if (GetType () == ThresholdType)
				return JNIEnv.CallBooleanMethod (Handle, id_isAutoFocusResetByCount);
			else
				return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isAutoFocusResetByCount", "()Z"));
		}

		static Delegate cb_libraryVersion;
#pragma warning disable 0169
		static Delegate GetLibraryVersionHandler ()
		{
			if (cb_libraryVersion == null)
				cb_libraryVersion = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_LibraryVersion);
			return cb_libraryVersion;
		}

		static IntPtr n_LibraryVersion (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The managed version string is copied into a new Java string returned to the caller
			// as a local reference.
			return JNIEnv.NewString (__this.LibraryVersion ());
		}
#pragma warning restore 0169

		static IntPtr id_libraryVersion;
		[global::Android.Runtime.RegisterAttribute ("libraryVersion", "()Ljava/lang/String;", "GetLibraryVersionHandler")]
		public virtual string LibraryVersion ()
		{
			if (id_libraryVersion == IntPtr.Zero)
				id_libraryVersion = JNIEnv.GetMethodID (class_ref, "libraryVersion", "()Ljava/lang/String;");
			// GetString copies the Java string into a managed one and releases the returned local
			// reference. A null Java result gives null.
			if (GetType () == ThresholdType)
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_libraryVersion), JniHandleOwnership.TransferLocalRef);
			else
				return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "libraryVersion", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// This jmethodID cache is declared ahead of its callback delegate but plays the same role
		/// as the other id_ fields.
		/// </summary>
		static IntPtr id_loadLicenseFile_Ljava_lang_String_;
		static Delegate cb_loadLicenseFile_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetLoadLicenseFile_Ljava_lang_String_Handler ()
		{
			if (cb_loadLicenseFile_Ljava_lang_String_ == null)
				cb_loadLicenseFile_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_LoadLicenseFile_Ljava_lang_String_);
			return cb_loadLicenseFile_Ljava_lang_String_;
		}

		static void n_LoadLicenseFile_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The incoming Java string is copied into a managed string, and DoNotTransfer leaves
			// its local reference to the JNI caller.
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.LoadLicenseFile (p0);
		}
#pragma warning restore 0169

		[global::Android.Runtime.RegisterAttribute ("loadLicenseFile", "(Ljava/lang/String;)V", "GetLoadLicenseFile_Ljava_lang_String_Handler")]
		public virtual unsafe void LoadLicenseFile (string p0)
		{
			if (id_loadLicenseFile_Ljava_lang_String_ == IntPtr.Zero)
				id_loadLicenseFile_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "loadLicenseFile", "(Ljava/lang/String;)V");
			// Creates a Java string local reference owned by this method, unlike the borrowed
			// references in the callbacks.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				// Same virtual or nonvirtual choice as the other calls, and both paths pass the
				// single string argument.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_loadLicenseFile_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "loadLicenseFile", "(Ljava/lang/String;)V"), __args);
			} finally {
				// Runs even when the Java call throws, so a failed license load still deletes the
				// argument's local reference.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		static Delegate cb_lowContrastDecodingEnabled_Z;
#pragma warning disable 0169
		static Delegate GetLowContrastDecodingEnabled_ZHandler ()
		{
			if (cb_lowContrastDecodingEnabled_Z == null)
				cb_lowContrastDecodingEnabled_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_V) n_LowContrastDecodingEnabled_Z);
			return cb_lowContrastDecodingEnabled_Z;
		}

		/// <summary>
		/// The Java boolean arrives as a C# bool and is forwarded unchanged to the managed method,
		/// which may be an override.
		/// </summary>
		static void n_LowContrastDecodingEnabled_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.LowContrastDecodingEnabled (p0);
		}
#pragma warning restore 0169

		static IntPtr id_lowContrastDecodingEnabled_Z;
		[global::Android.Runtime.RegisterAttribute ("lowContrastDecodingEnabled", "(Z)V", "GetLowContrastDecodingEnabled_ZHandler")]
		public virtual unsafe void LowContrastDecodingEnabled (bool p0)
		{
			if (id_lowContrastDecodingEnabled_Z == IntPtr.Zero)
				id_lowContrastDecodingEnabled_Z = JNIEnv.GetMethodID (class_ref, "lowContrastDecodingEnabled", "(Z)V");
			JValue* __args = stackalloc JValue [1];
			// new JValue(bool) stores the flag as a jboolean in the single argument slot.
			__args [0] = new JValue (p0);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_lowContrastDecodingEnabled_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "lowContrastDecodingEnabled", "(Z)V"), __args);
		}

		static Delegate cb_playBeepSound;
#pragma warning disable 0169
		static Delegate GetPlayBeepSoundHandler ()
		{
			if (cb_playBeepSound == null)
				cb_playBeepSound = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_PlayBeepSound);
			return cb_playBeepSound;
		}

		/// <summary>
		/// No arguments and no result, so the callback only resolves the managed peer and forwards
		/// the call.
		/// </summary>
		static void n_PlayBeepSound (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.PlayBeepSound ();
		}
#pragma warning restore 0169

		static IntPtr id_playBeepSound;
		[global::Android.Runtime.RegisterAttribute ("playBeepSound", "()V", "GetPlayBeepSoundHandler")]
		public virtual void PlayBeepSound ()
		{
			if (id_playBeepSound == IntPtr.Zero)
				id_playBeepSound = JNIEnv.GetMethodID (class_ref, "playBeepSound", "()V");
			// With no arguments, the call overloads without a JValue array are used.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_playBeepSound);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "playBeepSound", "()V"));
		}

		/// <summary>
		/// Cached delegate for the incoming region-of-interest height callback, built on the first
		/// request by the handler below.
		/// </summary>
		static Delegate cb_regionOfInterestHeight_I;
#pragma warning disable 0169
		static Delegate GetRegionOfInterestHeight_IHandler ()
		{
			// The delegate type matches n_RegionOfInterestHeight_I: two handles and an int in,
			// nothing out.
			if (cb_regionOfInterestHeight_I == null)
				cb_regionOfInterestHeight_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_RegionOfInterestHeight_I);
			return cb_regionOfInterestHeight_I;
		}

		/// <summary>
		/// The int height arrives by value and is forwarded unchanged. No range check is made here,
		/// so any bounds rule rests with the managed method it reaches.
		/// </summary>
		static void n_RegionOfInterestHeight_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.RegionOfInterestHeight (p0);
		}
#pragma warning restore 0169
	}
}
