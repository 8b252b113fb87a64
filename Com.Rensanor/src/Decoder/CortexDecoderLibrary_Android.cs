/*
 * Exposes a Java barcode-decoder class to .NET for Android code through JNI. String constants
 * mirror Java static fields. Each property getter looks up its Java method ID once, caches it in a
 * static field, calls it on the wrapped Java object, and converts the returned handle into a
 * managed string, list, View or wrapper object. For each property shown, a handler method lazily
 * builds a callback delegate, so Java can call back into a managed subclass that overrides the
 * getter. ThresholdClass and ThresholdType choose between a virtual call and a nonvirtual call
 * bound to the Java base class. The caches are static and shared by every instance.
 */
using Android.Runtime;
using System;
using System.Collections.Generic;

namespace Com.Rensanor.Decoder {

  [Register ("com/rensanor/decoder/CortexDecoderLibrary", DoNotGenerateAcw=true)]
  public partial class CortexDecoderLibrary : Java.Lang.Object {

    /// <summary>
    /// The Register attribute ties this constant to the Java static field of the given name.
    /// Because it is a C# const, the compiler copies its value into every caller, so changing it
    /// here only takes effect once those callers are rebuilt.
    /// </summary>
    [Register ("DECODER_VERSION_LEVEL_E")]
    public const string DecoderVersionLevelE = "E";

    [Register ("DECODER_VERSION_LEVEL_G")]
    public const string DecoderVersionLevelG = "G";

    /// <summary>
    /// Same pattern as the version-level constants: the value is a compile-time literal, not read
    /// from Java at run time.
    /// </summary>
    [Register ("ENCODE_HEX")]
    public const string EncodeHex = "HEX";

    [Register ("QRCONFIGLIC")]
    public const string Qrconfiglic = "CDSDKLIC\"";
    /// <summary>
    /// Holds the JNI class reference that FindClass fills in on first use. It stays zero until
    /// class_ref is first read, and later reads reuse it instead of looking the class up again.
    /// </summary>
    internal static IntPtr java_class_handle;
    /// <summary>
    /// Every method-ID lookup and nonvirtual call in this class goes through this property, so the
    /// class is resolved lazily and only once. The Java name uses slashes, as JNI requires, for
    /// example "com/rensanor/decoder/CortexDecoderLibrary".
    /// </summary>
    internal static IntPtr class_ref {
      get {
        return JNIEnv.FindClass ("com/rensanor/decoder/CortexDecoderLibrary", ref java_class_handle);
      }
    }

    /// <summary>
    /// The base Java.Lang.Object uses this class reference as the Java class to bind nonvirtual
    /// calls to when a managed subclass is involved.
    /// </summary>
    protected override IntPtr ThresholdClass {
      get { return class_ref; }
    }

    /// <summary>
    /// The getters compare GetType() with this value. An exact match means the object is this
    /// wrapper itself, so a plain virtual Java call is safe. Any other type is a managed subclass
    /// and takes the nonvirtual path.
    /// </summary>
    protected override global::System.Type ThresholdType {
      get { return typeof (CortexDecoderLibrary); }
    }

    /// <summary>
    /// The runtime uses this constructor to wrap an existing Java instance. The transfer argument
    /// says whether the wrapper takes over the incoming JNI reference or leaves it with the caller.
    /// </summary>
    protected CortexDecoderLibrary (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
    /// <summary>
    /// Cached delegate for the Java-to-managed callback of getBarcodeCornersArray. It stays null
    /// until the handler method first runs.
    /// </summary>
    static Delegate cb_getBarcodeCornersArray;
#pragma warning disable 0169
    /// <summary>
    /// The Register attribute on BarcodeCornersArray names this method, so it is reached by name
    /// rather than by a direct C# call. It builds the wrapped delegate once and then returns the
    /// cached one, so repeated registration does not allocate again.
    /// </summary>
    static Delegate GetGetBarcodeCornersArrayHandler ()
    {
      if (cb_getBarcodeCornersArray == null)
        cb_getBarcodeCornersArray = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetBarcodeCornersArray);
      return cb_getBarcodeCornersArray;
    }

    /// <summary>
    /// Entry point Java calls when a managed subclass overrides the getter. It receives the raw JNI
    /// environment and the Java this reference, and it must return a JNI handle rather than a
    /// managed object.
    /// </summary>
    static IntPtr n_GetBarcodeCornersArray (IntPtr jnienv, IntPtr native__this)
    {
      // DoNotTransfer is used because the incoming this reference belongs to the Java caller. The
      // wrapper must not release it.
      global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
      // Turns the managed IList<int[]> from the possibly overridden property into a new local Java
      // list reference. Java then owns that reference as the return value.
      return global::Android.Runtime.JavaList<int[]>.ToLocalJniHandle (__this.BarcodeCornersArray);
    }
#pragma warning restore 0169

    /// <summary>
    /// Method ID for getBarcodeCornersArray. It is zero until the getter first runs, then reused
    /// for every later call on any instance.
    /// </summary>
    static IntPtr id_getBarcodeCornersArray;
    /// <summary>
    /// The JNI signature "()Ljava/util/List;" means the Java method takes no parameters and returns
    /// a java.util.List. Each element is surfaced here as an int array.
    /// </summary>
    public virtual unsafe global::System.Collections.Generic.IList<int[]> BarcodeCornersArray {
      // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getBarcodeCornersArray' and count(parameter)=0]"
      [Register ("getBarcodeCornersArray", "()Ljava/util/List;", "GetGetBarcodeCornersArrayHandler")]
      get {
        // Looks up the method ID only on the first read, because JNI method lookup costs more than
        // a field check.
        if (id_getBarcodeCornersArray == IntPtr.Zero)
          id_getBarcodeCornersArray = JNIEnv.GetMethodID (class_ref, "getBarcodeCornersArray", "()Ljava/util/List;");
        // If the object is exactly this wrapper type, a normal virtual call is made. If it is a
        // managed subclass, the call is bound to the Java base class with a nonvirtual call. This
        // matters when a subclass override calls the base getter: a virtual call would dispatch
        // back into that override and loop. The nonvirtual branch looks the method ID up again on
        // each call instead of using the cache. TransferLocalRef lets the list wrapper take over
        // and release the returned local reference.
        if (GetType () == ThresholdType)
          return global::Android.Runtime.JavaList<int[]>.FromJniHandle (JNIEnv.CallObjectMethod (Handle, id_getBarcodeCornersArray), JniHandleOwnership.TransferLocalRef);
        else
          return global::Android.Runtime.JavaList<int[]>.FromJniHandle (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getBarcodeCornersArray", "()Ljava/util/List;")), JniHandleOwnership.TransferLocalRef);
      }
    }
    /// <summary>
    /// Callback delegate for getCameraAPI, created on first request by GetGetCameraAPIHandler.
    /// </summary>
    static Delegate cb_getCameraAPI;
#pragma warning disable 0169
    static Delegate GetGetCameraAPIHandler ()
    {
      if (cb_getCameraAPI == null)
        cb_getCameraAPI = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCameraAPI);
      return cb_getCameraAPI;
    }

    /// <summary>
    /// Runs when Java invokes getCameraAPI on a managed subclass. The managed string it reads is
    /// turned into a new Java string handle for the return.
    /// </summary>
    static IntPtr n_GetCameraAPI (IntPtr jnienv, IntPtr native__this)
    {
      global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
      return JNIEnv.NewString (__this.CameraAPI);
    }
#pragma warning restore 0169

    static IntPtr id_getCameraAPI;
    /// <summary>
    /// The signature "()Ljava/lang/String;" means no parameters and a Java String result, which
    /// JNIEnv.GetString converts to a managed string.
    /// </summary>
    public virtual unsafe string CameraAPI {
      // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getCameraAPI' and count(parameter)=0]"
      [Register ("getCameraAPI", "()Ljava/lang/String;", "GetGetCameraAPIHandler")]
      get {
        // Same lazy lookup as the other getters: zero means not yet resolved.
        if (id_getCameraAPI == IntPtr.Zero)
          id_getCameraAPI = JNIEnv.GetMethodID (class_ref, "getCameraAPI", "()Ljava/lang/String;");
        // Same virtual versus nonvirtual choice as BarcodeCornersArray. GetString takes ownership
        // of the returned local reference because of TransferLocalRef.
        if (GetType () == ThresholdType)
          return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getCameraAPI), JniHandleOwnership.TransferLocalRef);
        else
          return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getCameraAPI", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
      }
    }
    /// <summary>
    /// Callback delegate for getCameraPreview. It pairs with n_GetCameraPreview through
    /// GetGetCameraPreviewHandler.
    /// </summary>
    static Delegate cb_getCameraPreview;
#pragma warning disable 0169
    static Delegate GetGetCameraPreviewHandler ()
    {
      if (cb_getCameraPreview == null)
        cb_getCameraPreview = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCameraPreview);
      return cb_getCameraPreview;
    }

    static IntPtr n_GetCameraPreview (IntPtr jnienv, IntPtr native__this)
    {
      global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
      // Hands the View returned by the managed property back to Java as a new local reference.
      return JNIEnv.ToLocalJniHandle (__this.CameraPreview);
    }
#pragma warning restore 0169

    static IntPtr id_getCameraPreview;
    /// <summary>
    /// Returns an Android View wrapper around the Java object from getCameraPreview. GetObject
    /// reuses or creates the managed peer for that handle.
    /// </summary>
    public virtual unsafe global::Android.Views.View CameraPreview {
      // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getCameraPreview' and count(parameter)=0]"
      [Register ("getCameraPreview", "()Landroid/view/View;", "GetGetCameraPreviewHandler")]
      get {
        if (id_getCameraPreview == IntPtr.Zero)
          id_getCameraPreview = JNIEnv.GetMethodID (class_ref, "getCameraPreview", "()Landroid/view/View;");
        // Identical dispatch rule to the other getters. Only the result conversion differs, since
        // GetObject<View> is used instead of a string or list conversion.
        if (GetType () == ThresholdType)
          return global::Java.Lang.Object.GetObject<global::Android.Views.View> (JNIEnv.CallObjectMethod  (Handle, id_getCameraPreview), JniHandleOwnership.TransferLocalRef);
        else
          return global::Java.Lang.Object.GetObject<global::Android.Views.View> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getCameraPreview", "()Landroid/view/View;")), JniHandleOwnership.TransferLocalRef);
      }
    }
    /// <summary>
    /// Callback delegate for getConfigStringForDataFormatting, filled on first use.
    /// </summary>
    static Delegate cb_getConfigStringForDataFormatting;
#pragma warning disable 0169
    static Delegate GetGetConfigStringForDataFormattingHandler ()
    {
      if (cb_getConfigStringForDataFormatting == null)
        cb_getConfigStringForDataFormatting = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetConfigStringForDataFormatting);
      return cb_getConfigStringForDataFormatting;
    }

    static IntPtr n_GetConfigStringForDataFormatting (IntPtr jnienv, IntPtr native__this)
    {
      global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
      // Converts the managed configuration string back into a Java string for a Java caller.
      return JNIEnv.NewString (__this.ConfigStringForDataFormatting);
    }
#pragma warning restore 0169

    static IntPtr id_getConfigStringForDataFormatting;
    /// <summary>
    /// A no-argument Java method returning a String. The getter follows the same
    /// cache-then-dispatch steps as CameraAPI.
    /// </summary>
    public virtual unsafe string ConfigStringForDataFormatting {
      // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getConfigStringForDataFormatting' and count(parameter)=0]"
      [Register ("getConfigStringForDataFormatting", "()Ljava/lang/String;", "GetGetConfigStringForDataFormattingHandler")]
      get {
        if (id_getConfigStringForDataFormatting == IntPtr.Zero)
          id_getConfigStringForDataFormatting = JNIEnv.GetMethodID (class_ref, "getConfigStringForDataFormatting", "()Ljava/lang/String;");
        if (GetType () == ThresholdType)
          return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getConfigStringForDataFormatting), JniHandleOwnership.TransferLocalRef);
        else
          return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getConfigStringForDataFormatting", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
      }
    }
    /// <summary>
    /// Callback delegate for getCurrentDPMType.
    /// </summary>
    static Delegate cb_getCurrentDPMType;
#pragma warning disable 0169
    static Delegate GetGetCurrentDPMTypeHandler ()
    {
      if (cb_getCurrentDPMType == null)
        cb_getCurrentDPMType = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCurrentDPMType);
      return cb_getCurrentDPMType;
    }

    static IntPtr n_GetCurrentDPMType (IntPtr jnienv, IntPtr native__this)
    {
      global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
      // CD_DPMType is a Java object wrapper, not a C# enum, so it is returned to Java as a local
      // object reference rather than a number.
      return JNIEnv.ToLocalJniHandle (__this.CurrentDPMType);
    }
#pragma warning restore 0169

    static IntPtr id_getCurrentDPMType;
    /// <summary>
    /// The signature uses '$' in CortexDecoderLibrary$CD_DPMType because JNI names nested Java
    /// classes that way. On the managed side it maps to the nested wrapper type.
    /// </summary>
    public virtual unsafe global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType CurrentDPMType {
      // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getCurrentDPMType' and count(parameter)=0]"
      [Register ("getCurrentDPMType", "()Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DPMType;", "GetGetCurrentDPMTypeHandler")]
      get {
        if (id_getCurrentDPMType == IntPtr.Zero)
          id_getCurrentDPMType = JNIEnv.GetMethodID (class_ref, "getCurrentDPMType", "()Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DPMType;");
        // GetObject with TransferLocalRef wraps the returned Java object as CD_DPMType and
        // releases the local reference it was given.
        if (GetType () == ThresholdType)
          return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType> (JNIEnv.CallObjectMethod  (Handle, id_getCurrentDPMType), JniHandleOwnership.TransferLocalRef);
        else
          return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getCurrentDPMType", "()Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DPMType;")), JniHandleOwnership.TransferLocalRef);
      }
    }
    /// <summary>
    /// Callback delegate for getCurrentDataParsingType.
    /// </summary>
    static Delegate cb_getCurrentDataParsingType;
#pragma warning disable 0169
    static Delegate GetGetCurrentDataParsingTypeHandler ()
    {
      if (cb_getCurrentDataParsingType == null)
        cb_getCurrentDataParsingType = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCurrentDataParsingType);
      return cb_getCurrentDataParsingType;
    }

    static IntPtr n_GetCurrentDataParsingType (IntPtr jnienv, IntPtr native__this)
    {
      global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
      return JNIEnv.ToLocalJniHandle (__this.CurrentDataParsingType);
    }
#pragma warning restore 0169

    static IntPtr id_getCurrentDataParsingType;
    /// <summary>
    /// Follows the CurrentDPMType pattern. The result is a CD_DataParsingType wrapper obtained from
    /// the Java method of the same name.
    /// </summary>
    public virtual unsafe global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType CurrentDataParsingType {
      // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getCurrentDataParsingType' and count(parameter)=0]"
      [Register ("getCurrentDataParsingType", "()Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;", "GetGetCurrentDataParsingTypeHandler")]
      get {
        if (id_getCurrentDataParsingType == IntPtr.Zero)
          id_getCurrentDataParsingType = JNIEnv.GetMethodID (class_ref, "getCurrentDataParsingType", "()Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;");
        if (GetType () == ThresholdType)
          return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType> (JNIEnv.CallObjectMethod  (Handle, id_getCurrentDataParsingType), JniHandleOwnership.TransferLocalRef);
        else
          return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getCurrentDataParsingType", "()Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;")), JniHandleOwnership.TransferLocalRef);
      }
    }
    /// <summary>
    /// Callback delegate for getCurrentFocusMode.
    /// </summary>
    static Delegate cb_getCurrentFocusMode;
#pragma warning disable 0169
    static Delegate GetGetCurrentFocusModeHandler ()
    {
      if (cb_getCurrentFocusMode == null)
        cb_getCurrentFocusMode = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCurrentFocusMode);
      return cb_getCurrentFocusMode;
    }

    static IntPtr n_GetCurrentFocusMode (IntPtr jnienv, IntPtr native__this)
    {
      global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
      // Returns the managed focus-mode string to Java as a newly created Java string.
      return JNIEnv.NewString (__this.CurrentFocusMode);
    }
#pragma warning restore 0169

    static IntPtr id_getCurrentFocusMode;
    /// <summary>
    /// A no-argument getter returning a Java String. It is converted with GetString just like
    /// CameraAPI.
    /// </summary>
    public virtual unsafe string CurrentFocusMode {
      // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getCurrentFocusMode' and count(parameter)=0]"
      [Register ("getCurrentFocusMode", "()Ljava/lang/String;", "GetGetCurrentFocusModeHandler")]
      get {
        if (id_getCurrentFocusMode == IntPtr.Zero)
          id_getCurrentFocusMode = JNIEnv.GetMethodID (class_ref, "getCurrentFocusMode", "()Ljava/lang/String;");
        if (GetType () == ThresholdType)
          return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getCurrentFocusMode), JniHandleOwnership.TransferLocalRef);
        else
          return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getCurrentFocusMode", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
      }
    }
    /// <summary>
    /// Callback delegate for getCurrentVerificationType.
    /// </summary>
    static Delegate cb_getCurrentVerificationType;
#pragma warning disable 0169
    static Delegate GetGetCurrentVerificationTypeHandler ()
    {
      if (cb_getCurrentVerificationType == null)
        cb_getCurrentVerificationType = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCurrentVerificationType);
      return cb_getCurrentVerificationType;
    }

    static IntPtr n_GetCurrentVerificationType (IntPtr jnienv, IntPtr native__this)
    {
      global::Com.Rensanor.Decoder.CortexDecoderLibrary __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
      return JNIEnv.ToLocalJniHandle (__this.CurrentVerificationType);
    }
#pragma warning restore 0169

    static IntPtr id_getCurrentVerificationType;
    /// <summary>
    /// Returns a CD_VerificationType wrapper. The type in the signature must match the Java
    /// declaration, or GetMethodID will fail to find the method.
    /// </summary>
    public virtual unsafe global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType CurrentVerificationType {
      // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary']/method[@name='getCurrentVerificationType' and count(parameter)=0]"
      [Register ("getCurrentVerificationType", "()Lcom/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType;", "GetGetCurrentVerificationTypeHandler")]
      get {
        if (id_getCurrentVerificationType == IntPtr.Zero)
          id_getCurrentVerificationType = JNIEnv.GetMethodID (class_ref, "getCurrentVerificationType", "()Lcom/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType;");
        if (GetType () == ThresholdType)
          return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType> (JNIEnv.CallObjectMethod  (Handle, id_getCurrentVerificationType), JniHandleOwnership.TransferLocalRef);
        else
          return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getCurrentVerificationType", "()Lcom/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType;")), JniHandleOwnership.TransferLocalRef);
      }
    }
    /// <summary>
    /// Callback delegate for getDecodeTime. GetGetDecodeTimeHandler builds it from n_GetDecodeTime
    /// in the same lazy way as the other handlers.
    /// </summary>
    static Delegate cb_getDecodeTime;
#pragma warning disable 0169
    static Delegate GetGetDecodeTimeHandler ()
    {
      if (cb_getDecodeTime == null)
        cb_getDecodeTime = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetDecodeTime);
      return cb_getDecodeTime;
    }
#pragma warning restore 0169

    static IntPtr id_getDecodeTime;
    static IntPtr id_getDecoderSecurityLevel;
    /// <summary>
    /// The suffix shows that this setter takes one CD_DecoderSecurityLevel object, the nested Java
    /// type written with underscores in place of '/' and '$'.
    /// </summary>
    static IntPtr id_setDecoderSecurityLevel_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DecoderSecurityLevel_;
    static IntPtr id_getDisplayOrientationWrtCamera;
    static IntPtr id_getExposureStep;
    static IntPtr id_getExposureValue;
    static IntPtr id_getFixedExposureTime;
    /// <summary>
    /// The has and is prefixes follow Java naming for boolean getters. These IDs are declared
    /// without a cb_ delegate beside them.
    /// </summary>
    static IntPtr id_hasTorch;
    static IntPtr id_isAutoFocusResetWithInterval;
    static IntPtr id_isDataFormattingEnabled;
    static IntPtr id_isFixedExposureModeSupported;
    static IntPtr id_isLicenseActivated;
    static IntPtr id_isLicenseExpired;
    static IntPtr id_isZoomSupported;
    static IntPtr id_getLicensedSymbologies;
    static IntPtr id_getMaxZoom;
    static IntPtr id_getSdkVersion;
    static IntPtr id_getSensitivityBoost;
    static IntPtr id_getSensitivityBoostValue;
    /// <summary>
    /// From here most entries come in pairs: a cb_ delegate for Java-to-managed callbacks and an
    /// id_ method ID for managed-to-Java calls, both keyed by the same mangled name.
    /// </summary>
    static Delegate cb_getSizeForROI;
    static IntPtr id_getSizeForROI;
    static Delegate cb_getSupportedCameraResolutions;
    static IntPtr id_getSupportedCameraResolutions;
    static Delegate cb_getSymbolModifier;
    static IntPtr id_getSymbolModifier;
    /// <summary>
    /// Three overloads of one Java method, told apart by suffix: int and boolean, two ints, and int
    /// with a java.nio.ByteBuffer.
    /// </summary>
    static IntPtr id_CRD_Set_IZ;
    static IntPtr id_CRD_Set_II;
    static IntPtr id_CRD_Set_ILjava_nio_ByteBuffer_;
    /// <summary>
    /// Paired cache for a Java method that takes two String arguments, as the two
    /// Ljava_lang_String_ segments show.
    /// </summary>
    static Delegate cb_SetLicenseKeyString_Ljava_lang_String_Ljava_lang_String_;
    static IntPtr id_SetLicenseKeyString_Ljava_lang_String_Ljava_lang_String_;
    static Delegate cb_activateLicense_Ljava_lang_String_;
    static IntPtr id_activateLicense_Ljava_lang_String_;
    static Delegate cb_captureCurrentImageInBuffer;
    static IntPtr id_captureCurrentImageInBuffer;
    static Delegate cb_changeBeepPlayerSound_Ljava_lang_String_;
    static IntPtr id_changeBeepPlayerSound_Ljava_lang_String_;
    static Delegate cb_closeCamera;
    static IntPtr id_closeCamera;
    static Delegate cb_closeSharedObject;
    static IntPtr id_closeSharedObject;
    static Delegate cb_currentSizeOfDecoderVideo;
    static IntPtr id_currentSizeOfDecoderVideo;
    /// <summary>
    /// Takes a single int, which the method name describes as a time limit in milliseconds.
    /// </summary>
    static Delegate cb_decoderTimeLimitInMilliseconds_I;
    static IntPtr id_decoderTimeLimitInMilliseconds_I;
    static Delegate cb_decoderVersion;
    static IntPtr id_decoderVersion;
    static Delegate cb_decoderVersionLevel;
    static IntPtr id_decoderVersionLevel;
    /// <summary>
    /// Overload taking a byte array followed by three ints.
    /// </summary>
    static Delegate cb_doDecode_arrayBIII;
    static IntPtr id_doDecode_arrayBIII;
    /// <summary>
    /// Overload of doDecode taking a java.nio.ByteBuffer in place of the byte array, again followed
    /// by three ints. Each overload needs its own cached ID because JNI identifies a method by name
    /// and signature together.
    /// </summary>
    static Delegate cb_doDecode_Ljava_nio_ByteBuffer_III;
    static IntPtr id_doDecode_Ljava_nio_ByteBuffer_III;
    /// <summary>
    /// A separate Java method taking a byte array and two ints. Its name differs, so it is not an
    /// overload of doDecode.
    /// </summary>
    static Delegate cb_doDecodeForResult_arrayBII;
    static IntPtr id_doDecodeForResult_arrayBII;
    static Delegate cb_enableBeepPlayer_Z;
    static IntPtr id_enableBeepPlayer_Z;
    static Delegate cb_enableCodewordsOutput_Z;
    static IntPtr id_enableCodewordsOutput_Z;
    static Delegate cb_enableDecodeCountPerMin_Z;
    static IntPtr id_enableDecodeCountPerMin_Z;
    static Delegate cb_enableFixedExposureMode_Z;
    static IntPtr id_enableFixedExposureMode_Z;
    static Delegate cb_enableMultiCodeOutputByPriority_Z;
    static IntPtr id_enableMultiCodeOutputByPriority_Z;
    static Delegate cb_enableMultiFrameDecoding_Z;
    static IntPtr id_enableMultiFrameDecoding_Z;
    static Delegate cb_enableMultiResolutionDecoding_Z;
    static IntPtr id_enableMultiResolutionDecoding_Z;
    static Delegate cb_enableROIDecoding_Z;
    static IntPtr id_enableROIDecoding_Z;
    /// <summary>
    /// Two overloads of enableScannedImageCapture, one taking a boolean and one taking an int. Each
    /// has its own delegate and method ID.
    /// </summary>
    static Delegate cb_enableScannedImageCapture_Z;
    static IntPtr id_enableScannedImageCapture_Z;
    static Delegate cb_enableScannedImageCapture_I;
    static IntPtr id_enableScannedImageCapture_I;
    /// <summary>
    /// The parameter list is a CD_VerificationType object followed by four ints.
    /// </summary>
    static Delegate cb_enableVerifier_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_IIII;
    static IntPtr id_enableVerifier_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_IIII;
    static Delegate cb_enableVibrateOnScan_Z;
    static IntPtr id_enableVibrateOnScan_Z;
    static Delegate cb_ensureRegionOfInterest_Z;
    static IntPtr id_ensureRegionOfInterest_Z;
    static Delegate cb_generateDeviceID;
    static IntPtr id_generateDeviceID;
    static Delegate cb_getConfigStringForDataParsingType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_;
    /// <summary>
    /// These cb_ delegates are declared without matching id_ fields in this list.
    /// </summary>
    static Delegate cb_regionOfInterestLeft_I;
    static Delegate cb_regionOfInterestTop_I;
    static Delegate cb_regionOfInterestWidth_I;
    /// <summary>
    /// Overload pairs told apart only by suffix: _Z takes a boolean, and _ZI takes a boolean then
    /// an int.
    /// </summary>
    static Delegate cb_setAutoFocusAndInterval_Z;
    static Delegate cb_setAutoFocusAndInterval_ZI;
    static Delegate cb_setAutoFocusResetByCount_Z;
    static Delegate cb_setAutoFocusResetByCount_ZI;
    /// <summary>
    /// Takes a Java CortexDecoderLibraryCallback object. Note the absence of an underscore before
    /// Callback, which matches that class name rather than a nested type.
    /// </summary>
    static Delegate cb_setCallback_Lcom_rensanor_decoder_CortexDecoderLibraryCallback_;
    static Delegate cb_setCameraType_Lcom_rensanor_camera_CameraType_;
    static Delegate cb_setCameraZoom_ZF;
    static Delegate cb_setCustomMode_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_CustomMode_;
    static Delegate cb_setCustomerUnique_I;
    static Delegate cb_setDPMProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DPMType_;
    static Delegate cb_setDataFormatting_Ljava_lang_String_;
    /// <summary>
    /// Takes a CD_DataParsingType object followed by a String.
    /// </summary>
    static Delegate cb_setDataParsingProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_Ljava_lang_String_;
    static IntPtr id_setDataParsingProperty_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_DataParsingType_Ljava_lang_String_;
    static Delegate cb_setDecoderResolution_Lcom_rensanor_camera_Resolution_;
    static IntPtr id_setDecoderResolution_Lcom_rensanor_camera_Resolution_;
    static Delegate cb_setDecoderToleranceLevel_I;
    static IntPtr id_setDecoderToleranceLevel_I;
    static Delegate cb_setDuplicateDelay_I;
    static IntPtr id_setDuplicateDelay_I;
    static Delegate cb_setEDKCustomerID_Ljava_lang_String_;
    static IntPtr id_setEDKCustomerID_Ljava_lang_String_;
    static Delegate cb_setEncodingCharsetName_Ljava_lang_String_;
    static IntPtr id_setEncodingCharsetName_Ljava_lang_String_;
    static Delegate cb_setExactlyNBarcodes_Z;
    static IntPtr id_setExactlyNBarcodes_Z;
    static Delegate cb_setExposureCompensation_I;
    static IntPtr id_setExposureCompensation_I;
    static Delegate cb_setExposureSensitivity_Ljava_lang_String_;
    static IntPtr id_setExposureSensitivity_Ljava_lang_String_;
    static Delegate cb_setExposureValue_F;
    static IntPtr id_setExposureValue_F;
    /// <summary>
    /// Ljava_lang_Long_ names the boxed java.lang.Long object, not the primitive long, which JNI
    /// would code as J.
    /// </summary>
    static Delegate cb_setFixedExposureTime_Ljava_lang_Long_;
    static IntPtr id_setFixedExposureTime_Ljava_lang_Long_;
    static Delegate cb_setFocus_Lcom_rensanor_camera_Focus_;
    static IntPtr id_setFocus_Lcom_rensanor_camera_Focus_;
    static Delegate cb_setFocusDistance_F;
    static IntPtr id_setFocusDistance_F;
    static Delegate cb_setLicenseCallback_Lcom_rensanor_licensing_LicenseCallback_;
    static IntPtr id_setLicenseCallback_Lcom_rensanor_licensing_LicenseCallback_;
    static Delegate cb_setNumberOfBarcodesToDecode_I;
    static IntPtr id_setNumberOfBarcodesToDecode_I;
    static Delegate cb_setPreprocessType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_PreprocessType_;
    static IntPtr id_setPreprocessType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_PreprocessType_;
    /// <summary>
    /// Four ints followed by a boolean, as the IIIIZ suffix shows.
    /// </summary>
    static Delegate cb_setRegionOfInterest_IIIIZ;
    static IntPtr id_setRegionOfInterest_IIIIZ;
    static Delegate cb_setTorch_Z;
    static IntPtr id_setTorch_Z;
    static Delegate cb_setVerificationType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_;
    static IntPtr id_setVerificationType_Lcom_rensanor_decoder_CortexDecoderLibrary_CD_VerificationType_;
    static Delegate cb_setWhiteBalance_ZLjava_lang_String_;
    static IntPtr id_setWhiteBalance_ZLjava_lang_String_;
    /// <summary>
    /// Method ID taking an Android Context and a String, with no delegate beside it.
    /// </summary>
    static IntPtr id_sharedObject_Landroid_content_Context_Ljava_lang_String_;
    /// <summary>
    /// The start and stop pairs for camera preview and decoding each get their own delegate and ID
    /// cache, like the entries above.
    /// </summary>
    static Delegate cb_startCameraPreview;
    static IntPtr id_startCameraPreview;
    static Delegate cb_startDecoding;
    static IntPtr id_startDecoding;
    static Delegate cb_stopCameraPreview;
    static IntPtr id_stopCameraPreview;
    static Delegate cb_stopDecoding;
    static IntPtr id_stopDecoding;
    /// <summary>
    /// Takes a Java SymbologyType object. Like sharedObject, only a method ID is cached for it
    /// here.
    /// </summary>
    static IntPtr id_stringFromSymbologyType_Lcom_rensanor_symbology_SymbologyType_;
  }
}
