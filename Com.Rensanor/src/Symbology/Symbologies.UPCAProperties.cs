/*
 * Exposes a Java UPC-A settings object to managed code, with bindings in both directions. Each
 * Java method gets a public virtual wrapper. The wrapper caches the JNI method ID, packs its
 * arguments into a stack-allocated JValue array, and calls into Java. A static handler getter and
 * an n_ callback let Java call back into a managed override of the same method, and the Register
 * attribute on each wrapper links the Java name and JNI signature to that getter. Getters take an
 * Android Context and return a boolean, setters take a Context plus a boolean, and SaveProperties
 * takes nothing. Cached method IDs and callback delegates are kept in fields shared across calls.
 */
using System;
using Android.Runtime;

namespace Com.Rensanor.Symbology {
	public sealed partial class Symbologies {

		public partial class UPCAProperties {

			/// <summary>
			/// Calls Java isRequireSupplemental and returns its boolean. In the JNI signature
			/// "(Landroid/content/Context;)Z", L...; is one object argument of type Context and Z
			/// is a boolean result. The third Register argument names the static getter used to
			/// route Java calls to a managed override.
			/// </summary>
			[Register ("isRequireSupplemental", "(Landroid/content/Context;)Z", "GetIsRequireSupplemental_Landroid_content_Context_Handler")]
			public virtual unsafe bool IsRequireSupplemental (Android.Content.Context p0)
			{
				// The method ID is resolved against class_ref once and kept, so later calls skip
				// the lookup. If two threads reach this at once, both fetch and store the same ID.
				if (id_isRequireSupplemental_Landroid_content_Context_ == IntPtr.Zero)
					id_isRequireSupplemental_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isRequireSupplemental", "(Landroid/content/Context;)Z");
				try {
					// One slot for the single Context argument. Stack allocation is why the method
					// is marked unsafe, and the array is gone when the method returns.
					JValue* __args = stackalloc JValue [1];
					// Wraps the Context's Java handle so the JNI call can receive it as an object
					// argument.
					__args [0] = new JValue (p0);
					// When the runtime type is exactly the binding type, a normal virtual Java
					// call is made. For a managed subclass, the else path makes a nonvirtual call
					// to the ThresholdClass implementation. That way, a subclass override calling
					// base reaches the Java code instead of dispatching back into its own override
					// and recursing.
					if (GetType () == ThresholdType)
						return JNIEnv.CallBooleanMethod (Handle, id_isRequireSupplemental_Landroid_content_Context_, __args);
					// On this path the method ID is looked up on ThresholdClass at each call
					// rather than taken from the cached field.
					return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isRequireSupplemental", "(Landroid/content/Context;)Z"), __args);
				} finally {
					// Keeps the Context wrapper reachable until the Java call has returned, so the
					// handle placed in __args is not released by a collection mid-call. Being in
					// finally, it also runs when the call throws.
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// The handler getter named by the Register attribute on IsStripCheckDigitEnabled. It
			/// builds the callback delegate on first request and returns the same instance
			/// afterwards.
			/// </summary>
			static Delegate GetIsStripCheckDigitEnabled_Landroid_content_Context_Handler ()
			{
				// CreateDelegate wraps the n_ method so Java can invoke it. Storing the result in
				// a static field keeps the delegate reachable for later calls.
				if (cb_isStripCheckDigitEnabled_Landroid_content_Context_ == null)
					cb_isStripCheckDigitEnabled_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_Z (n_IsStripCheckDigitEnabled_Landroid_content_Context_));
				return cb_isStripCheckDigitEnabled_Landroid_content_Context_;
			}

			/// <summary>
			/// Entry point when Java calls isStripCheckDigitEnabled on an object whose managed type
			/// provides the method. It turns raw JNI handles into managed objects, then calls the
			/// virtual method so any override runs.
			/// </summary>
			static bool n_IsStripCheckDigitEnabled_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				// DoNotTransfer leaves ownership of the incoming references with the JNI caller;
				// the wrapper found or created here does not delete them.
				var __this = Java.Lang.Object.GetObject<Symbologies.UPCAProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				var p0 = Java.Lang.Object.GetObject<Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				// The boolean result flows straight back to Java as the return value of the native
				// call.
				return __this.IsStripCheckDigitEnabled (p0);
			}

			/// <summary>
			/// Same call pattern as IsRequireSupplemental, for the Java isStripCheckDigitEnabled
			/// method with one Context argument and a boolean result.
			/// </summary>
			[Register ("isStripCheckDigitEnabled", "(Landroid/content/Context;)Z", "GetIsStripCheckDigitEnabled_Landroid_content_Context_Handler")]
			public virtual unsafe bool IsStripCheckDigitEnabled (Android.Content.Context p0)
			{
				// Lazily cached ID, as in the other wrappers; the name and signature strings must
				// match the Register attribute exactly or the lookup fails.
				if (id_isStripCheckDigitEnabled_Landroid_content_Context_ == IntPtr.Zero)
					id_isStripCheckDigitEnabled_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isStripCheckDigitEnabled", "(Landroid/content/Context;)Z");
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (p0);
					// Virtual call for the exact binding type; nonvirtual call on ThresholdClass
					// for managed subclasses, which avoids re-entering a managed override.
					if (GetType () == ThresholdType)
						return JNIEnv.CallBooleanMethod (Handle, id_isStripCheckDigitEnabled_Landroid_content_Context_, __args);
					return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isStripCheckDigitEnabled", "(Landroid/content/Context;)Z"), __args);
				} finally {
					// Holds the Context wrapper alive across the Java call.
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// Supplies the cached callback delegate for isStripUPCASystemNumberDigitEnabled,
			/// creating it only when the field is still null.
			/// </summary>
			static Delegate GetIsStripUPCASystemNumberDigitEnabled_Landroid_content_Context_Handler ()
			{
				if (cb_isStripUPCASystemNumberDigitEnabled_Landroid_content_Context_ == null)
					cb_isStripUPCASystemNumberDigitEnabled_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_Z (n_IsStripUPCASystemNumberDigitEnabled_Landroid_content_Context_));
				return cb_isStripUPCASystemNumberDigitEnabled_Landroid_content_Context_;
			}

			/// <summary>
			/// Converts the Java receiver and Context handles and forwards to the managed
			/// IsStripUPCASystemNumberDigitEnabled.
			/// </summary>
			static bool n_IsStripUPCASystemNumberDigitEnabled_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				var __this = Java.Lang.Object.GetObject<Symbologies.UPCAProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				var p0 = Java.Lang.Object.GetObject<Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				return __this.IsStripUPCASystemNumberDigitEnabled (p0);
			}

			/// <summary>
			/// Reads the Java isStripUPCASystemNumberDigitEnabled flag for the given Context, using
			/// the same ID cache and virtual/nonvirtual dispatch as the other getters.
			/// </summary>
			[Register ("isStripUPCASystemNumberDigitEnabled", "(Landroid/content/Context;)Z", "GetIsStripUPCASystemNumberDigitEnabled_Landroid_content_Context_Handler")]
			public virtual unsafe bool IsStripUPCASystemNumberDigitEnabled (Android.Content.Context p0)
			{
				if (id_isStripUPCASystemNumberDigitEnabled_Landroid_content_Context_ == IntPtr.Zero)
					id_isStripUPCASystemNumberDigitEnabled_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isStripUPCASystemNumberDigitEnabled", "(Landroid/content/Context;)Z");
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (p0);
					// The exact-type check decides between a virtual call and a nonvirtual call
					// pinned to ThresholdClass.
					if (GetType () == ThresholdType)
						return JNIEnv.CallBooleanMethod (Handle, id_isStripUPCASystemNumberDigitEnabled_Landroid_content_Context_, __args);
					return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isStripUPCASystemNumberDigitEnabled", "(Landroid/content/Context;)Z"), __args);
				} finally {
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// Handler getter for isSupplemental2DigitDecodingEnabled; the Register attribute below
			/// refers to it by name, so renaming one requires renaming the other.
			/// </summary>
			static Delegate GetIsSupplemental2DigitDecodingEnabled_Landroid_content_Context_Handler ()
			{
				if (cb_isSupplemental2DigitDecodingEnabled_Landroid_content_Context_ == null)
					cb_isSupplemental2DigitDecodingEnabled_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_Z (n_IsSupplemental2DigitDecodingEnabled_Landroid_content_Context_));
				return cb_isSupplemental2DigitDecodingEnabled_Landroid_content_Context_;
			}

			/// <summary>
			/// Java-to-managed bridge: the receiver and Context arrive as JNI handles and are
			/// mapped to managed objects before the virtual call.
			/// </summary>
			static bool n_IsSupplemental2DigitDecodingEnabled_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				var __this = Java.Lang.Object.GetObject<Symbologies.UPCAProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				var p0 = Java.Lang.Object.GetObject<Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				return __this.IsSupplemental2DigitDecodingEnabled (p0);
			}

			/// <summary>
			/// Queries the Java isSupplemental2DigitDecodingEnabled flag; a single Context argument
			/// is packed into one JValue.
			/// </summary>
			[Register ("isSupplemental2DigitDecodingEnabled", "(Landroid/content/Context;)Z", "GetIsSupplemental2DigitDecodingEnabled_Landroid_content_Context_Handler")]
			public virtual unsafe bool IsSupplemental2DigitDecodingEnabled (Android.Content.Context p0)
			{
				if (id_isSupplemental2DigitDecodingEnabled_Landroid_content_Context_ == IntPtr.Zero)
					id_isSupplemental2DigitDecodingEnabled_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isSupplemental2DigitDecodingEnabled", "(Landroid/content/Context;)Z");
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (p0);
					// Exact binding type gives a virtual call; a managed subclass gives a
					// nonvirtual base call.
					if (GetType () == ThresholdType)
						return JNIEnv.CallBooleanMethod (Handle, id_isSupplemental2DigitDecodingEnabled_Landroid_content_Context_, __args);
					return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isSupplemental2DigitDecodingEnabled", "(Landroid/content/Context;)Z"), __args);
				} finally {
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// Returns the cached delegate for isSupplemental5DigitDecodingEnabled, building it on
			/// the first request.
			/// </summary>
			static Delegate GetIsSupplemental5DigitDecodingEnabled_Landroid_content_Context_Handler ()
			{
				if (cb_isSupplemental5DigitDecodingEnabled_Landroid_content_Context_ == null)
					cb_isSupplemental5DigitDecodingEnabled_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_Z (n_IsSupplemental5DigitDecodingEnabled_Landroid_content_Context_));
				return cb_isSupplemental5DigitDecodingEnabled_Landroid_content_Context_;
			}

			/// <summary>
			/// Forwards a Java call on isSupplemental5DigitDecodingEnabled to the managed virtual
			/// method and returns its result.
			/// </summary>
			static bool n_IsSupplemental5DigitDecodingEnabled_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				var __this = Java.Lang.Object.GetObject<Symbologies.UPCAProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				var p0 = Java.Lang.Object.GetObject<Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				return __this.IsSupplemental5DigitDecodingEnabled (p0);
			}

			/// <summary>
			/// Reads the Java isSupplemental5DigitDecodingEnabled flag with the same pattern as the
			/// 2-digit variant; only the method name in the strings differs.
			/// </summary>
			[Register ("isSupplemental5DigitDecodingEnabled", "(Landroid/content/Context;)Z", "GetIsSupplemental5DigitDecodingEnabled_Landroid_content_Context_Handler")]
			public virtual unsafe bool IsSupplemental5DigitDecodingEnabled (Android.Content.Context p0)
			{
				if (id_isSupplemental5DigitDecodingEnabled_Landroid_content_Context_ == IntPtr.Zero)
					id_isSupplemental5DigitDecodingEnabled_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isSupplemental5DigitDecodingEnabled", "(Landroid/content/Context;)Z");
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (p0);
					if (GetType () == ThresholdType)
						return JNIEnv.CallBooleanMethod (Handle, id_isSupplemental5DigitDecodingEnabled_Landroid_content_Context_, __args);
					return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isSupplemental5DigitDecodingEnabled", "(Landroid/content/Context;)Z"), __args);
				} finally {
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// Handler getter for restoreSavedSettings. It uses a different delegate type from the
			/// boolean getters because the Java method returns void.
			/// </summary>
			static Delegate GetRestoreSavedSettings_Landroid_content_Context_Handler ()
			{
				if (cb_restoreSavedSettings_Landroid_content_Context_ == null)
					cb_restoreSavedSettings_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_V (n_RestoreSavedSettings_Landroid_content_Context_));
				return cb_restoreSavedSettings_Landroid_content_Context_;
			}

			/// <summary>
			/// Bridges a Java restoreSavedSettings call to the managed method; there is no result
			/// to pass back.
			/// </summary>
			static void n_RestoreSavedSettings_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				var __this = Java.Lang.Object.GetObject<Symbologies.UPCAProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				var p0 = Java.Lang.Object.GetObject<Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.RestoreSavedSettings (p0);
			}

			/// <summary>
			/// Calls Java restoreSavedSettings with a Context. The trailing V in the signature
			/// marks a void return, so CallVoidMethod is used and nothing is returned.
			/// </summary>
			[Register ("restoreSavedSettings", "(Landroid/content/Context;)V", "GetRestoreSavedSettings_Landroid_content_Context_Handler")]
			public virtual unsafe void RestoreSavedSettings (Android.Content.Context p0)
			{
				if (id_restoreSavedSettings_Landroid_content_Context_ == IntPtr.Zero)
					id_restoreSavedSettings_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "restoreSavedSettings", "(Landroid/content/Context;)V");
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (p0);
					// With no result to return, the two dispatch paths are an if/else rather than
					// two return statements.
					if (GetType () == ThresholdType)
						JNIEnv.CallVoidMethod (Handle, id_restoreSavedSettings_Landroid_content_Context_, __args);
					else
						JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "restoreSavedSettings", "(Landroid/content/Context;)V"), __args);
				} finally {
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// Handler getter for saveProperties. Its delegate type differs from the others because
			/// the Java method takes no arguments beyond the receiver.
			/// </summary>
			static Delegate GetSavePropertiesHandler ()
			{
				if (cb_saveProperties == null)
					cb_saveProperties = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_V (n_SaveProperties));
				return cb_saveProperties;
			}

			/// <summary>
			/// The Java call carries only the receiver handle, so no Context conversion is needed
			/// before invoking SaveProperties.
			/// </summary>
			static void n_SaveProperties (IntPtr jnienv, IntPtr native__this)
			{
				var __this = Java.Lang.Object.GetObject<Symbologies.UPCAProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.SaveProperties ();
			}

			/// <summary>
			/// Calls Java saveProperties with no arguments (signature "()V"). With no JValue array
			/// and no object argument, the method needs neither unsafe nor a try/finally
			/// keep-alive.
			/// </summary>
			[Register ("saveProperties", "()V", "GetSavePropertiesHandler")]
			public virtual void SaveProperties ()
			{
				if (id_saveProperties == IntPtr.Zero)
					id_saveProperties = JNIEnv.GetMethodID (class_ref, "saveProperties", "()V");
				// Same exact-type test as the other wrappers: a virtual call for the binding type,
				// a nonvirtual ThresholdClass call otherwise.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_saveProperties);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "saveProperties", "()V"));
			}

			/// <summary>
			/// Handler getter for setAddSpaceEnabled, whose delegate type covers a Context handle
			/// plus a boolean.
			/// </summary>
			static Delegate GetSetAddSpaceEnabled_Landroid_content_Context_ZHandler ()
			{
				if (cb_setAddSpaceEnabled_Landroid_content_Context_Z == null)
					cb_setAddSpaceEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLZ_V (n_SetAddSpaceEnabled_Landroid_content_Context_Z));
				return cb_setAddSpaceEnabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// The boolean p1 arrives as a plain value and is passed on unchanged; only the
			/// receiver and Context need handle conversion.
			/// </summary>
			static void n_SetAddSpaceEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				var __this = Java.Lang.Object.GetObject<Symbologies.UPCAProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				var p0 = Java.Lang.Object.GetObject<Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetAddSpaceEnabled (p0, p1);
			}

			/// <summary>
			/// Calls Java setAddSpaceEnabled. In "(Landroid/content/Context;Z)V", the Context comes
			/// first, then a boolean (Z), with a void result (V), matching the order in which
			/// __args is filled.
			/// </summary>
			[Register ("setAddSpaceEnabled", "(Landroid/content/Context;Z)V", "GetSetAddSpaceEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetAddSpaceEnabled (Android.Content.Context p0, bool p1)
			{
				if (id_setAddSpaceEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setAddSpaceEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setAddSpaceEnabled", "(Landroid/content/Context;Z)V");
				try {
					// Two slots: index 0 for the Context and index 1 for the flag. The order must
					// follow the JNI signature.
					JValue* __args = stackalloc JValue [2];
					__args [0] = new JValue (p0);
					__args [1] = new JValue (p1);
					if (GetType () == ThresholdType)
						JNIEnv.CallVoidMethod (Handle, id_setAddSpaceEnabled_Landroid_content_Context_Z, __args);
					else
						JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setAddSpaceEnabled", "(Landroid/content/Context;Z)V"), __args);
				} finally {
					// Only p0 is kept alive, because p1 is a value already copied into __args.
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// Returns the cached delegate for setConvertToEAN13Enabled, building it on first use.
			/// </summary>
			static Delegate GetSetConvertToEAN13Enabled_Landroid_content_Context_ZHandler ()
			{
				if (cb_setConvertToEAN13Enabled_Landroid_content_Context_Z == null)
					cb_setConvertToEAN13Enabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLZ_V (n_SetConvertToEAN13Enabled_Landroid_content_Context_Z));
				return cb_setConvertToEAN13Enabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// Maps the Java receiver and Context to managed objects and forwards the flag to
			/// SetConvertToEAN13Enabled.
			/// </summary>
			static void n_SetConvertToEAN13Enabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				var __this = Java.Lang.Object.GetObject<Symbologies.UPCAProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				var p0 = Java.Lang.Object.GetObject<Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetConvertToEAN13Enabled (p0, p1);
			}

			/// <summary>
			/// Passes a Context and a boolean to Java setConvertToEAN13Enabled, using the
			/// two-argument layout of SetAddSpaceEnabled.
			/// </summary>
			[Register ("setConvertToEAN13Enabled", "(Landroid/content/Context;Z)V", "GetSetConvertToEAN13Enabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetConvertToEAN13Enabled (Android.Content.Context p0, bool p1)
			{
				if (id_setConvertToEAN13Enabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setConvertToEAN13Enabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setConvertToEAN13Enabled", "(Landroid/content/Context;Z)V");
				try {
					JValue* __args = stackalloc JValue [2];
					__args [0] = new JValue (p0);
					__args [1] = new JValue (p1);
					// Virtual call for the exact binding type; the nonvirtual base call keeps a
					// managed override that calls base from recursing.
					if (GetType () == ThresholdType)
						JNIEnv.CallVoidMethod (Handle, id_setConvertToEAN13Enabled_Landroid_content_Context_Z, __args);
					else
						JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setConvertToEAN13Enabled", "(Landroid/content/Context;Z)V"), __args);
				} finally {
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// Handler getter for setDefaults, a Context-only void method.
			/// </summary>
			static Delegate GetSetDefaults_Landroid_content_Context_Handler ()
			{
				if (cb_setDefaults_Landroid_content_Context_ == null)
					cb_setDefaults_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_V (n_SetDefaults_Landroid_content_Context_));
				return cb_setDefaults_Landroid_content_Context_;
			}

			/// <summary>
			/// Forwards a Java setDefaults call to the managed virtual method.
			/// </summary>
			static void n_SetDefaults_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				var __this = Java.Lang.Object.GetObject<Symbologies.UPCAProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				var p0 = Java.Lang.Object.GetObject<Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetDefaults (p0);
			}

			/// <summary>
			/// Calls Java setDefaults with the given Context; the void result means nothing is
			/// returned.
			/// </summary>
			[Register ("setDefaults", "(Landroid/content/Context;)V", "GetSetDefaults_Landroid_content_Context_Handler")]
			public virtual unsafe void SetDefaults (Android.Content.Context p0)
			{
				if (id_setDefaults_Landroid_content_Context_ == IntPtr.Zero)
					id_setDefaults_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "setDefaults", "(Landroid/content/Context;)V");
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (p0);
					if (GetType () == ThresholdType)
						JNIEnv.CallVoidMethod (Handle, id_setDefaults_Landroid_content_Context_, __args);
					else
						JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setDefaults", "(Landroid/content/Context;)V"), __args);
				} finally {
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// Returns the cached delegate for setEnabled.
			/// </summary>
			static Delegate GetSetEnabled_Landroid_content_Context_ZHandler ()
			{
				if (cb_setEnabled_Landroid_content_Context_Z == null)
					cb_setEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLZ_V (n_SetEnabled_Landroid_content_Context_Z));
				return cb_setEnabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// Bridges Java setEnabled to the managed method, passing the flag through as received.
			/// </summary>
			static void n_SetEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				var __this = Java.Lang.Object.GetObject<Symbologies.UPCAProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				var p0 = Java.Lang.Object.GetObject<Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetEnabled (p0, p1);
			}

			/// <summary>
			/// Sends a Context and a boolean to Java setEnabled; the argument order in __args
			/// matches "(Landroid/content/Context;Z)V".
			/// </summary>
			[Register ("setEnabled", "(Landroid/content/Context;Z)V", "GetSetEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetEnabled (Android.Content.Context p0, bool p1)
			{
				if (id_setEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setEnabled", "(Landroid/content/Context;Z)V");
				try {
					JValue* __args = stackalloc JValue [2];
					__args [0] = new JValue (p0);
					__args [1] = new JValue (p1);
					if (GetType () == ThresholdType)
						JNIEnv.CallVoidMethod (Handle, id_setEnabled_Landroid_content_Context_Z, __args);
					else
						JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setEnabled", "(Landroid/content/Context;Z)V"), __args);
				} finally {
					// Keeps the Context wrapper alive until the Java call finishes, including when
					// it throws.
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// Handler getter for setRequireSupplemental, creating the delegate only while the
			/// cache field is null.
			/// </summary>
			static Delegate GetSetRequireSupplemental_Landroid_content_Context_ZHandler ()
			{
				if (cb_setRequireSupplemental_Landroid_content_Context_Z == null)
					cb_setRequireSupplemental_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLZ_V (n_SetRequireSupplemental_Landroid_content_Context_Z));
				return cb_setRequireSupplemental_Landroid_content_Context_Z;
			}

			/// <summary>
			/// Converts handles and forwards to SetRequireSupplemental so a managed override
			/// receives the Java call.
			/// </summary>
			static void n_SetRequireSupplemental_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				var __this = Java.Lang.Object.GetObject<Symbologies.UPCAProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				var p0 = Java.Lang.Object.GetObject<Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetRequireSupplemental (p0, p1);
			}

			/// <summary>
			/// Sets the Java requireSupplemental flag for a Context; IsRequireSupplemental reads
			/// the same Java-side setting through its own method.
			/// </summary>
			[Register ("setRequireSupplemental", "(Landroid/content/Context;Z)V", "GetSetRequireSupplemental_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetRequireSupplemental (Android.Content.Context p0, bool p1)
			{
				if (id_setRequireSupplemental_Landroid_content_Context_Z == IntPtr.Zero)
					id_setRequireSupplemental_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setRequireSupplemental", "(Landroid/content/Context;Z)V");
				try {
					JValue* __args = stackalloc JValue [2];
					__args [0] = new JValue (p0);
					__args [1] = new JValue (p1);
					// The exact-type test selects a virtual call or a nonvirtual ThresholdClass
					// call, as in every wrapper here.
					if (GetType () == ThresholdType)
						JNIEnv.CallVoidMethod (Handle, id_setRequireSupplemental_Landroid_content_Context_Z, __args);
					else
						JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setRequireSupplemental", "(Landroid/content/Context;Z)V"), __args);
				} finally {
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// Returns the cached delegate for setStripCheckDigitEnabled.
			/// </summary>
			static Delegate GetSetStripCheckDigitEnabled_Landroid_content_Context_ZHandler ()
			{
				if (cb_setStripCheckDigitEnabled_Landroid_content_Context_Z == null)
					cb_setStripCheckDigitEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLZ_V (n_SetStripCheckDigitEnabled_Landroid_content_Context_Z));
				return cb_setStripCheckDigitEnabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// Forwards a Java setStripCheckDigitEnabled call, with its Context and flag, to the
			/// managed method.
			/// </summary>
			static void n_SetStripCheckDigitEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				var __this = Java.Lang.Object.GetObject<Symbologies.UPCAProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				var p0 = Java.Lang.Object.GetObject<Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetStripCheckDigitEnabled (p0, p1);
			}

			/// <summary>
			/// Writes the Java stripCheckDigit flag; IsStripCheckDigitEnabled reads it back through
			/// its own Java method.
			/// </summary>
			[Register ("setStripCheckDigitEnabled", "(Landroid/content/Context;Z)V", "GetSetStripCheckDigitEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetStripCheckDigitEnabled (Android.Content.Context p0, bool p1)
			{
				if (id_setStripCheckDigitEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setStripCheckDigitEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setStripCheckDigitEnabled", "(Landroid/content/Context;Z)V");
				try {
					JValue* __args = stackalloc JValue [2];
					__args [0] = new JValue (p0);
					__args [1] = new JValue (p1);
					if (GetType () == ThresholdType)
						JNIEnv.CallVoidMethod (Handle, id_setStripCheckDigitEnabled_Landroid_content_Context_Z, __args);
					else
						JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setStripCheckDigitEnabled", "(Landroid/content/Context;Z)V"), __args);
				} finally {
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// Handler getter for setStripUPCASystemNumberDigitEnabled, cached in its static field
			/// after the first request.
			/// </summary>
			static Delegate GetSetStripUPCASystemNumberDigitEnabled_Landroid_content_Context_ZHandler ()
			{
				if (cb_setStripUPCASystemNumberDigitEnabled_Landroid_content_Context_Z == null)
					cb_setStripUPCASystemNumberDigitEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLZ_V (n_SetStripUPCASystemNumberDigitEnabled_Landroid_content_Context_Z));
				return cb_setStripUPCASystemNumberDigitEnabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// Receives Java's call with receiver, Context and flag. The first two are JNI handles;
			/// the flag is already a managed bool.
			/// </summary>
			static void n_SetStripUPCASystemNumberDigitEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				// The receiver lookup passes jnienv, while the Context lookup does not; both use
				// DoNotTransfer so the caller keeps its references.
				var __this = Java.Lang.Object.GetObject<Symbologies.UPCAProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				var p0 = Java.Lang.Object.GetObject<Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				// Dispatches through the virtual method, so an override in a managed subclass
				// handles the Java call.
				__this.SetStripUPCASystemNumberDigitEnabled (p0, p1);
			}
		}

	}
}
