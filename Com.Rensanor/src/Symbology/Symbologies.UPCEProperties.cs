/*
 * Bridges a Java UPC-E settings object into .NET. Each public virtual method forwards to the Java
 * method of the same name through JNI, and the static handler pairs let Java call back into
 * managed overrides. An outgoing call looks up the JNI method ID on first use and caches it in a
 * static field, packs its arguments into a stack-allocated JValue array, and then chooses virtual
 * or nonvirtual dispatch depending on whether the instance is a managed subclass. An incoming call
 * wraps the raw JNI handles as managed objects without taking ownership and invokes the virtual
 * method, so a subclass override receives them. Every setting is read or written with an Android
 * Context passed in on each call.
 */
using System;
using Android.Runtime;

namespace Com.Rensanor.Symbology
{
	public sealed partial class Symbologies
	{
		#region UPCEProperties

		// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCEProperties']"
		[global::Android.Runtime.Register ("com/rensanor/symbology/Symbologies$UPCEProperties", DoNotGenerateAcw=true)]
		public partial class UPCEProperties : global::Java.Lang.Object, global::Com.Rensanor.Symbology.ISymbologyProperties {

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCEProperties']/method[@name='isStripCheckDigitEnabled' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("isStripCheckDigitEnabled", "(Landroid/content/Context;)Z", "GetIsStripCheckDigitEnabled_Landroid_content_Context_Handler")]
			public virtual unsafe bool IsStripCheckDigitEnabled (global::Android.Content.Context p0)
			{
				// The method ID is looked up once, on first use, and cached in a static field. If
				// two threads race on the first call, both look up the same class and signature
				// and store the same ID.
				if (id_isStripCheckDigitEnabled_Landroid_content_Context_ == IntPtr.Zero)
					id_isStripCheckDigitEnabled_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isStripCheckDigitEnabled", "(Landroid/content/Context;)Z");
				// One slot for the single Context argument. It is allocated on the stack, so
				// nothing lands on the managed heap, and it is freed when the method returns; the
				// pointer must not outlive this call.
				JValue* __args = stackalloc JValue [1];
				// The JValue carries the Context's JNI handle. A null Context goes to Java as a
				// null reference.
				__args [0] = new JValue (p0);
			// The result is filled by whichever dispatch branch runs below.
			bool __ret;
			// If the object is exactly this binding type, a normal virtual JNI call is enough. If
			// it is a managed subclass that overrides this method and calls base, a virtual call
			// would reach Java, which would dispatch back to the override and recurse. The
			// nonvirtual call runs the Java implementation of this class directly. In that branch
			// the method ID is looked up again on every call rather than cached.
			if (GetType () == ThresholdType)
				__ret = JNIEnv.CallBooleanMethod (Handle, id_isStripCheckDigitEnabled_Landroid_content_Context_, __args);
			else
				__ret = JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isStripCheckDigitEnabled", "(Landroid/content/Context;)Z"), __args);
				// Keeps the managed Context wrapper reachable until the JNI call has finished, so
				// its handle is not released while Java is still using it.
				GC.KeepAlive (p0);
				// The Java boolean from the "Z" return in the descriptor arrives here already
				// converted to a C# bool.
				return __ret;
			}

#pragma warning disable 0169
			/// <summary>
			/// The Register attribute on IsStripUPCESystemNumberDigitEnabled names this method as
			/// its connector. It hands over the delegate that Java's native method entry uses to
			/// call into managed code.
			/// </summary>
			static Delegate GetIsStripUPCESystemNumberDigitEnabled_Landroid_content_Context_Handler ()
			{
				// Creates the delegate only on the first request and reuses it after that. The
				// wrapper from JNINativeWrapper.CreateDelegate is what routes managed exceptions
				// back across the JNI boundary.
				if (cb_isStripUPCESystemNumberDigitEnabled_Landroid_content_Context_ == null)
					cb_isStripUPCESystemNumberDigitEnabled_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_IsStripUPCESystemNumberDigitEnabled_Landroid_content_Context_);
				return cb_isStripUPCESystemNumberDigitEnabled_Landroid_content_Context_;
			}

			/// <summary>
			/// Entry point from Java: the JNI environment, the Java object, and the Context come in
			/// as raw handles.
			/// </summary>
			private static bool n_IsStripUPCESystemNumberDigitEnabled_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				// DoNotTransfer leaves the handles owned by the JNI caller, so the wrapper does
				// not delete these local references. GetObject returns the managed peer for the
				// Java object.
				global::Com.Rensanor.Symbology.Symbologies.UPCEProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.UPCEProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// The Context handle is wrapped the same way, again without taking ownership.
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				// A virtual call, so a managed subclass override is the code that answers Java.
				bool __ret = __this.IsStripUPCESystemNumberDigitEnabled (p0);
				return __ret;
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCEProperties']/method[@name='isStripUPCESystemNumberDigitEnabled' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("isStripUPCESystemNumberDigitEnabled", "(Landroid/content/Context;)Z", "GetIsStripUPCESystemNumberDigitEnabled_Landroid_content_Context_Handler")]
			public virtual unsafe bool IsStripUPCESystemNumberDigitEnabled (global::Android.Content.Context p0)
			{
				// Caches the ID for "(Landroid/content/Context;)Z": one Context argument in, a
				// Java boolean out.
				if (id_isStripUPCESystemNumberDigitEnabled_Landroid_content_Context_ == IntPtr.Zero)
					id_isStripUPCESystemNumberDigitEnabled_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isStripUPCESystemNumberDigitEnabled", "(Landroid/content/Context;)Z");
				// A single argument slot, laid out like the one in IsStripCheckDigitEnabled.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
			// Assigned in exactly one of the two branches below.
			bool __ret;
			// Same rule as the other calls: a virtual call for the exact binding type, and a
			// nonvirtual call into the Java class for a managed subclass, to avoid the
			// override-to-Java-to-override loop.
			if (GetType () == ThresholdType)
				__ret = JNIEnv.CallBooleanMethod (Handle, id_isStripUPCESystemNumberDigitEnabled_Landroid_content_Context_, __args);
			else
				__ret = JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isStripUPCESystemNumberDigitEnabled", "(Landroid/content/Context;)Z"), __args);
				// The Context must stay alive until after the JNI call returns.
				GC.KeepAlive (p0);
				return __ret;
			}

#pragma warning disable 0169
			/// <summary>
			/// Connector named by the Register attribute of IsSupplemental2DigitDecodingEnabled.
			/// The delegate type _JniMarshal_PPL_Z matches the shape: environment pointer, object
			/// pointer, one object handle, and a boolean result.
			/// </summary>
			static Delegate GetIsSupplemental2DigitDecodingEnabled_Landroid_content_Context_Handler ()
			{
				// Lazily created once and cached in the static cb_ field.
				if (cb_isSupplemental2DigitDecodingEnabled_Landroid_content_Context_ == null)
					cb_isSupplemental2DigitDecodingEnabled_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_IsSupplemental2DigitDecodingEnabled_Landroid_content_Context_);
				return cb_isSupplemental2DigitDecodingEnabled_Landroid_content_Context_;
			}

			/// <summary>
			/// Called from Java when the 2-digit supplemental query reaches a managed override.
			/// </summary>
			private static bool n_IsSupplemental2DigitDecodingEnabled_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				// Neither handle is owned here, so no reference is released when this method
				// returns.
				global::Com.Rensanor.Symbology.Symbologies.UPCEProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.UPCEProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				// Forwards to the virtual method and returns its bool to Java unchanged.
				bool __ret = __this.IsSupplemental2DigitDecodingEnabled (p0);
				return __ret;
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCEProperties']/method[@name='isSupplemental2DigitDecodingEnabled' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("isSupplemental2DigitDecodingEnabled", "(Landroid/content/Context;)Z", "GetIsSupplemental2DigitDecodingEnabled_Landroid_content_Context_Handler")]
			public virtual unsafe bool IsSupplemental2DigitDecodingEnabled (global::Android.Content.Context p0)
			{
				// Caches the JNI ID for the 2-digit supplemental query on the first call.
				if (id_isSupplemental2DigitDecodingEnabled_Landroid_content_Context_ == IntPtr.Zero)
					id_isSupplemental2DigitDecodingEnabled_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isSupplemental2DigitDecodingEnabled", "(Landroid/content/Context;)Z");
				// The same one-slot stack argument block as the other Context-only queries.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
			bool __ret;
			// In the nonvirtual branch, ThresholdClass is the Java class these methods are looked
			// up on, and GetMethodID is called again each time.
			if (GetType () == ThresholdType)
				__ret = JNIEnv.CallBooleanMethod (Handle, id_isSupplemental2DigitDecodingEnabled_Landroid_content_Context_, __args);
			else
				__ret = JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isSupplemental2DigitDecodingEnabled", "(Landroid/content/Context;)Z"), __args);
				// Keeps the Context wrapper alive through the native call.
				GC.KeepAlive (p0);
				return __ret;
			}

#pragma warning disable 0169
			/// <summary>
			/// Connector for the 5-digit supplemental query, registered by name through the
			/// Register attribute on IsSupplemental5DigitDecodingEnabled.
			/// </summary>
			static Delegate GetIsSupplemental5DigitDecodingEnabled_Landroid_content_Context_Handler ()
			{
				// The cached delegate avoids building a new marshalling wrapper on every
				// registration request.
				if (cb_isSupplemental5DigitDecodingEnabled_Landroid_content_Context_ == null)
					cb_isSupplemental5DigitDecodingEnabled_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_IsSupplemental5DigitDecodingEnabled_Landroid_content_Context_);
				return cb_isSupplemental5DigitDecodingEnabled_Landroid_content_Context_;
			}

			/// <summary>
			/// Turns Java's call into a managed call on the peer object.
			/// </summary>
			private static bool n_IsSupplemental5DigitDecodingEnabled_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				// Looks up the managed peer of the Java object without taking ownership of its
				// handle.
				global::Com.Rensanor.Symbology.Symbologies.UPCEProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.UPCEProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				// The bool returned by the managed method becomes the Java boolean result.
				bool __ret = __this.IsSupplemental5DigitDecodingEnabled (p0);
				return __ret;
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCEProperties']/method[@name='isSupplemental5DigitDecodingEnabled' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("isSupplemental5DigitDecodingEnabled", "(Landroid/content/Context;)Z", "GetIsSupplemental5DigitDecodingEnabled_Landroid_content_Context_Handler")]
			public virtual unsafe bool IsSupplemental5DigitDecodingEnabled (global::Android.Content.Context p0)
			{
				// The ID is cached per method. Each method has its own field, so looking up one
				// method never fills another's cache.
				if (id_isSupplemental5DigitDecodingEnabled_Landroid_content_Context_ == IntPtr.Zero)
					id_isSupplemental5DigitDecodingEnabled_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isSupplemental5DigitDecodingEnabled", "(Landroid/content/Context;)Z");
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
			bool __ret;
			// Dispatch is chosen by the runtime type, not by a flag, so any managed subclass
			// always takes the nonvirtual path.
			if (GetType () == ThresholdType)
				__ret = JNIEnv.CallBooleanMethod (Handle, id_isSupplemental5DigitDecodingEnabled_Landroid_content_Context_, __args);
			else
				__ret = JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isSupplemental5DigitDecodingEnabled", "(Landroid/content/Context;)Z"), __args);
				// GC.KeepAlive comes after the call on purpose; placed earlier, it would not
				// protect the handle during the call.
				GC.KeepAlive (p0);
				return __ret;
			}

#pragma warning disable 0169
			/// <summary>
			/// Connector for restoreSavedSettings. _JniMarshal_PPL_V takes one object handle and
			/// returns void.
			/// </summary>
			static Delegate GetRestoreSavedSettings_Landroid_content_Context_Handler ()
			{
				// The delegate is built only once.
				if (cb_restoreSavedSettings_Landroid_content_Context_ == null)
					cb_restoreSavedSettings_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_RestoreSavedSettings_Landroid_content_Context_);
				return cb_restoreSavedSettings_Landroid_content_Context_;
			}

			/// <summary>
			/// Java-to-managed entry for restoring saved settings; there is no result to pass back.
			/// </summary>
			private static void n_RestoreSavedSettings_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				global::Com.Rensanor.Symbology.Symbologies.UPCEProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.UPCEProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				// Runs the managed RestoreSavedSettings, which may be a subclass override.
				__this.RestoreSavedSettings (p0);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCEProperties']/method[@name='restoreSavedSettings' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("restoreSavedSettings", "(Landroid/content/Context;)V", "GetRestoreSavedSettings_Landroid_content_Context_Handler")]
			public virtual unsafe void RestoreSavedSettings (global::Android.Content.Context p0)
			{
				// Caches the ID for "(Landroid/content/Context;)V": Context in, nothing out.
				if (id_restoreSavedSettings_Landroid_content_Context_ == IntPtr.Zero)
					id_restoreSavedSettings_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "restoreSavedSettings", "(Landroid/content/Context;)V");
				// One stack slot for the Context handle.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
			// Void calls use CallVoidMethod and CallNonvirtualVoidMethod, but pick between them by
			// the same runtime-type test as the queries.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_restoreSavedSettings_Landroid_content_Context_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "restoreSavedSettings", "(Landroid/content/Context;)V"), __args);
				// Holds the Context until Java has finished restoring from it.
				GC.KeepAlive (p0);
			}

#pragma warning disable 0169
			/// <summary>
			/// Connector for saveProperties. _JniMarshal_PP_V carries only the environment and the
			/// object, because the Java method takes no arguments.
			/// </summary>
			static Delegate GetSavePropertiesHandler ()
			{
				// Created on first use and reused afterwards.
				if (cb_saveProperties == null)
					cb_saveProperties = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_SaveProperties);
				return cb_saveProperties;
			}

			/// <summary>
			/// Only the object handle arrives, because saveProperties takes no Context, unlike the
			/// other methods here.
			/// </summary>
			private static void n_SaveProperties (IntPtr jnienv, IntPtr native__this)
			{
				// Wraps the Java object as its managed peer without taking ownership.
				global::Com.Rensanor.Symbology.Symbologies.UPCEProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.UPCEProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// Calls the virtual SaveProperties so an override receives the save request.
				__this.SaveProperties ();
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCEProperties']/method[@name='saveProperties' and count(parameter)=0]"
			[Register ("saveProperties", "()V", "GetSavePropertiesHandler")]
			public virtual unsafe void SaveProperties ()
			{
				// The descriptor "()V" has no parameters, so no argument array is built and there
				// is no argument to keep alive afterwards.
				if (id_saveProperties == IntPtr.Zero)
					id_saveProperties = JNIEnv.GetMethodID (class_ref, "saveProperties", "()V");
			// The argument-free overloads of the JNI call helpers are used here; the dispatch rule
			// is the same as in the other methods.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_saveProperties);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "saveProperties", "()V"));
			}

#pragma warning disable 0169
			/// <summary>
			/// Connector for setAddSpaceEnabled. _JniMarshal_PPLZ_V adds a Java boolean after the
			/// Context handle and returns void.
			/// </summary>
			static Delegate GetSetAddSpaceEnabled_Landroid_content_Context_ZHandler ()
			{
				// Lazily creates and caches the delegate.
				if (cb_setAddSpaceEnabled_Landroid_content_Context_Z == null)
					cb_setAddSpaceEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLZ_V) n_SetAddSpaceEnabled_Landroid_content_Context_Z);
				return cb_setAddSpaceEnabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// p1 arrives as a bool value, not a handle, so only p0 needs wrapping.
			/// </summary>
			private static void n_SetAddSpaceEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				// Resolves the managed peer of the Java object.
				global::Com.Rensanor.Symbology.Symbologies.UPCEProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.UPCEProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				// Passes the Context and the flag to the virtual setter in the same order Java
				// sent them.
				__this.SetAddSpaceEnabled (p0, p1);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCEProperties']/method[@name='setAddSpaceEnabled' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
			[Register ("setAddSpaceEnabled", "(Landroid/content/Context;Z)V", "GetSetAddSpaceEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetAddSpaceEnabled (global::Android.Content.Context p0, bool p1)
			{
				// "(Landroid/content/Context;Z)V" means a Context then a boolean in, nothing out.
				if (id_setAddSpaceEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setAddSpaceEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setAddSpaceEnabled", "(Landroid/content/Context;Z)V");
				// Two slots, because this setter takes a Context and a flag.
				JValue* __args = stackalloc JValue [2];
				// Slot 0 holds the Context, matching the first parameter in the descriptor.
				__args [0] = new JValue (p0);
				// Slot 1 holds the flag as a Java boolean. Swapping the slots would not match the
				// descriptor's order.
				__args [1] = new JValue (p1);
			// A managed subclass goes through the nonvirtual branch to avoid re-entering its own
			// override.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setAddSpaceEnabled_Landroid_content_Context_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setAddSpaceEnabled", "(Landroid/content/Context;Z)V"), __args);
				// Only the Context needs keeping alive; the bool is a plain value copied into the
				// JValue.
				GC.KeepAlive (p0);
			}

#pragma warning disable 0169
			/// <summary>
			/// Connector for setDefaults, which takes just a Context and returns void.
			/// </summary>
			static Delegate GetSetDefaults_Landroid_content_Context_Handler ()
			{
				// The delegate is cached after the first request.
				if (cb_setDefaults_Landroid_content_Context_ == null)
					cb_setDefaults_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetDefaults_Landroid_content_Context_);
				return cb_setDefaults_Landroid_content_Context_;
			}

			/// <summary>
			/// Entry point used when Java invokes setDefaults on an object with a managed override.
			/// </summary>
			private static void n_SetDefaults_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				global::Com.Rensanor.Symbology.Symbologies.UPCEProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.UPCEProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				// Runs the managed SetDefaults with the wrapped Context.
				__this.SetDefaults (p0);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCEProperties']/method[@name='setDefaults' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("setDefaults", "(Landroid/content/Context;)V", "GetSetDefaults_Landroid_content_Context_Handler")]
			public virtual unsafe void SetDefaults (global::Android.Content.Context p0)
			{
				// Caches the setDefaults method ID on the first call.
				if (id_setDefaults_Landroid_content_Context_ == IntPtr.Zero)
					id_setDefaults_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "setDefaults", "(Landroid/content/Context;)V");
				// One slot for the Context handle.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
			// The same exact-type test as the other calls decides between virtual and nonvirtual
			// dispatch.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setDefaults_Landroid_content_Context_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setDefaults", "(Landroid/content/Context;)V"), __args);
				// Keeps the Context wrapper alive until the defaults call returns.
				GC.KeepAlive (p0);
			}

#pragma warning disable 0169
			/// <summary>
			/// Connector for setEnabled. Like the other setters, it uses the Context-plus-boolean
			/// marshalling shape.
			/// </summary>
			static Delegate GetSetEnabled_Landroid_content_Context_ZHandler ()
			{
				// Created once, then reused.
				if (cb_setEnabled_Landroid_content_Context_Z == null)
					cb_setEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLZ_V) n_SetEnabled_Landroid_content_Context_Z);
				return cb_setEnabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// Java-to-managed path for turning the setting on or off.
			/// </summary>
			private static void n_SetEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				global::Com.Rensanor.Symbology.Symbologies.UPCEProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.UPCEProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				// The bool flag from Java is forwarded unchanged.
				__this.SetEnabled (p0, p1);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCEProperties']/method[@name='setEnabled' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
			[Register ("setEnabled", "(Landroid/content/Context;Z)V", "GetSetEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetEnabled (global::Android.Content.Context p0, bool p1)
			{
				// Caches the setEnabled ID for the "(Landroid/content/Context;Z)V" signature.
				if (id_setEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setEnabled", "(Landroid/content/Context;Z)V");
				// Two argument slots in descriptor order.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (p1);
			// The nonvirtual branch makes base calls from a managed override reach Java rather
			// than loop back.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setEnabled_Landroid_content_Context_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setEnabled", "(Landroid/content/Context;Z)V"), __args);
				// The Context is held until after the native call.
				GC.KeepAlive (p0);
			}

#pragma warning disable 0169
			/// <summary>
			/// Connector for setExpansionEnabled, registered by name through the Register attribute
			/// below.
			/// </summary>
			static Delegate GetSetExpansionEnabled_Landroid_content_Context_ZHandler ()
			{
				// A lazily built delegate, cached in its own static field.
				if (cb_setExpansionEnabled_Landroid_content_Context_Z == null)
					cb_setExpansionEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLZ_V) n_SetExpansionEnabled_Landroid_content_Context_Z);
				return cb_setExpansionEnabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// Wraps the incoming handles and calls the managed setter.
			/// </summary>
			private static void n_SetExpansionEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				global::Com.Rensanor.Symbology.Symbologies.UPCEProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.UPCEProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				// Forwards to the virtual SetExpansionEnabled.
				__this.SetExpansionEnabled (p0, p1);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCEProperties']/method[@name='setExpansionEnabled' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
			[Register ("setExpansionEnabled", "(Landroid/content/Context;Z)V", "GetSetExpansionEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetExpansionEnabled (global::Android.Content.Context p0, bool p1)
			{
				// Cached on first use; later calls skip the lookup.
				if (id_setExpansionEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setExpansionEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setExpansionEnabled", "(Landroid/content/Context;Z)V");
				// The Context goes in slot 0 and the flag in slot 1.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (p1);
			// The runtime-type check decides the dispatch path, as in the other calls.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setExpansionEnabled_Landroid_content_Context_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setExpansionEnabled", "(Landroid/content/Context;Z)V"), __args);
				// Keeps the Context reachable through the call.
				GC.KeepAlive (p0);
			}

#pragma warning disable 0169
			/// <summary>
			/// Connector for setRequireSupplemental.
			/// </summary>
			static Delegate GetSetRequireSupplemental_Landroid_content_Context_ZHandler ()
			{
				// The marshalling delegate is created once.
				if (cb_setRequireSupplemental_Landroid_content_Context_Z == null)
					cb_setRequireSupplemental_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLZ_V) n_SetRequireSupplemental_Landroid_content_Context_Z);
				return cb_setRequireSupplemental_Landroid_content_Context_Z;
			}

			/// <summary>
			/// Entry point used when Java calls setRequireSupplemental on a managed subclass.
			/// </summary>
			private static void n_SetRequireSupplemental_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				global::Com.Rensanor.Symbology.Symbologies.UPCEProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.UPCEProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				// Invokes the virtual method so an override handles it.
				__this.SetRequireSupplemental (p0, p1);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCEProperties']/method[@name='setRequireSupplemental' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
			[Register ("setRequireSupplemental", "(Landroid/content/Context;Z)V", "GetSetRequireSupplemental_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetRequireSupplemental (global::Android.Content.Context p0, bool p1)
			{
				// Looks up and caches the method ID for the boolean setter signature.
				if (id_setRequireSupplemental_Landroid_content_Context_Z == IntPtr.Zero)
					id_setRequireSupplemental_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setRequireSupplemental", "(Landroid/content/Context;Z)V");
				// A two-slot argument block on the stack.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (p1);
			// For a managed subclass, the Java implementation is called directly so there is no
			// recursion.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setRequireSupplemental_Landroid_content_Context_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setRequireSupplemental", "(Landroid/content/Context;Z)V"), __args);
				// Releases nothing; it only keeps the Context wrapper alive until here.
				GC.KeepAlive (p0);
			}

#pragma warning disable 0169
			/// <summary>
			/// Connector for setStripCheckDigitEnabled, the setter that pairs with
			/// IsStripCheckDigitEnabled.
			/// </summary>
			static Delegate GetSetStripCheckDigitEnabled_Landroid_content_Context_ZHandler ()
			{
				// Built once and cached.
				if (cb_setStripCheckDigitEnabled_Landroid_content_Context_Z == null)
					cb_setStripCheckDigitEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLZ_V) n_SetStripCheckDigitEnabled_Landroid_content_Context_Z);
				return cb_setStripCheckDigitEnabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// Wraps the Java object and the Context, then calls the managed setter.
			/// </summary>
			private static void n_SetStripCheckDigitEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				global::Com.Rensanor.Symbology.Symbologies.UPCEProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.UPCEProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				// The flag is passed through to the virtual method unchanged.
				__this.SetStripCheckDigitEnabled (p0, p1);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCEProperties']/method[@name='setStripCheckDigitEnabled' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
			[Register ("setStripCheckDigitEnabled", "(Landroid/content/Context;Z)V", "GetSetStripCheckDigitEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetStripCheckDigitEnabled (global::Android.Content.Context p0, bool p1)
			{
				// Caches the setter's ID, separately from the getter's cached ID.
				if (id_setStripCheckDigitEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setStripCheckDigitEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setStripCheckDigitEnabled", "(Landroid/content/Context;Z)V");
				// The Context and the flag are packed in the descriptor's order.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (p1);
			// The dispatch rule is shared with every other call in this class.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setStripCheckDigitEnabled_Landroid_content_Context_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setStripCheckDigitEnabled", "(Landroid/content/Context;Z)V"), __args);
				// The Context stays alive until Java returns.
				GC.KeepAlive (p0);
			}

#pragma warning disable 0169
			/// <summary>
			/// Connector for setStripUPCESystemNumberDigitEnabled, the setter that pairs with
			/// IsStripUPCESystemNumberDigitEnabled.
			/// </summary>
			static Delegate GetSetStripUPCESystemNumberDigitEnabled_Landroid_content_Context_ZHandler ()
			{
				// Lazily creates the delegate.
				if (cb_setStripUPCESystemNumberDigitEnabled_Landroid_content_Context_Z == null)
					cb_setStripUPCESystemNumberDigitEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLZ_V) n_SetStripUPCESystemNumberDigitEnabled_Landroid_content_Context_Z);
				return cb_setStripUPCESystemNumberDigitEnabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// Java-to-managed entry for this setter.
			/// </summary>
			private static void n_SetStripUPCESystemNumberDigitEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				global::Com.Rensanor.Symbology.Symbologies.UPCEProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.UPCEProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				// Calls the virtual setter with the wrapped Context and the raw flag.
				__this.SetStripUPCESystemNumberDigitEnabled (p0, p1);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCEProperties']/method[@name='setStripUPCESystemNumberDigitEnabled' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
			[Register ("setStripUPCESystemNumberDigitEnabled", "(Landroid/content/Context;Z)V", "GetSetStripUPCESystemNumberDigitEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetStripUPCESystemNumberDigitEnabled (global::Android.Content.Context p0, bool p1)
			{
				// The method ID is cached on the first invocation.
				if (id_setStripUPCESystemNumberDigitEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setStripUPCESystemNumberDigitEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setStripUPCESystemNumberDigitEnabled", "(Landroid/content/Context;Z)V");
				// Two stack slots hold the JNI arguments.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (p1);
			// A managed subclass takes the nonvirtual branch, which looks up the ID again on each
			// call.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setStripUPCESystemNumberDigitEnabled_Landroid_content_Context_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setStripUPCESystemNumberDigitEnabled", "(Landroid/content/Context;Z)V"), __args);
				// Keeps the Context wrapper alive across the native call.
				GC.KeepAlive (p0);
			}

#pragma warning disable 0169
			/// <summary>
			/// Connector for setSupplemental2DigitDecodingEnabled. Its delegate shape is the same
			/// Context-plus-boolean void signature as the other setters.
			/// </summary>
			static Delegate GetSetSupplemental2DigitDecodingEnabled_Landroid_content_Context_ZHandler ()
			{
				// Created on the first request and cached in a static field.
				if (cb_setSupplemental2DigitDecodingEnabled_Landroid_content_Context_Z == null)
					cb_setSupplemental2DigitDecodingEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLZ_V) n_SetSupplemental2DigitDecodingEnabled_Landroid_content_Context_Z);
				return cb_setSupplemental2DigitDecodingEnabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// Receives Java's call and forwards it to the managed setter.
			/// </summary>
			private static void n_SetSupplemental2DigitDecodingEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				global::Com.Rensanor.Symbology.Symbologies.UPCEProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.UPCEProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				// A virtual call, so a subclass override of SetSupplemental2DigitDecodingEnabled
				// runs.
				__this.SetSupplemental2DigitDecodingEnabled (p0, p1);
			}
#pragma warning restore 0169
		}
		#endregion
	}
}
