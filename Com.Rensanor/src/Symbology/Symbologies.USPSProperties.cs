/*
 * Exposes Java symbology-properties objects to C# through JNI: a setEnabled member of
 * USPSIntelligentMailProperties, plus full wrappers for USPSPlanetProperties and
 * USPSPostnetProperties, each with an enabled field and isEnabled, restoreSavedSettings,
 * saveProperties, setDefaults and setEnabled methods. A call from C# looks up a JNI method or
 * field ID on first use and caches it in a static field. It then invokes the Java method virtually
 * when the object is exactly the wrapper type, or nonvirtually on ThresholdClass when it is a C#
 * subclass. Calls from Java come in through the handler getters named in the method Register
 * attributes, which return a cached delegate to a static n_ method that finds the managed peer and
 * calls its virtual C# method. The cached IDs, class handles and delegates are all static, so
 * every instance of a class shares them, and each is filled lazily when first needed.
 */
#pragma warning disable 1591

using System;
using Android.Runtime;

namespace Com.Rensanor.Symbology {
	public sealed partial class Symbologies : global::Java.Lang.Object {

		public partial class USPSIntelligentMailProperties : global::Java.Lang.Object, global::Com.Rensanor.Symbology.ISymbologyProperties {

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSIntelligentMailProperties']/method[@name='setEnabled' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
			[Register ("setEnabled", "(Landroid/content/Context;Z)V", "GetSetEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetEnabled (global::Android.Content.Context? p0, bool p1)
			{
				// A zero ID means setEnabled has not been resolved yet, so the JNI lookup by name
				// and signature "(Landroid/content/Context;Z)V" runs only on the first call and
				// later calls reuse the cached ID.
				if (id_setEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setEnabled", "(Landroid/content/Context;Z)V");
				// When the runtime type is exactly ThresholdType, a normal virtual Java call is
				// correct. For a C# subclass, the else branch calls the Java class's own
				// implementation nonvirtually. This way a C# override that calls base.SetEnabled
				// does not dispatch back through Java into that same override and recurse.
				if (((object) this).GetType () == ThresholdType) {
					// The two JNI arguments are built in a stack buffer. This avoids a heap
					// allocation, and the buffer stays valid until the method returns, which is
					// after CallVoidMethod has used it.
					var __args = stackalloc JValue [2];
					__args [0] = new JValue (p0);
					__args [1] = new JValue (p1);
					JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_setEnabled_Landroid_content_Context_Z, __args);
				} else
					JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setEnabled", "(Landroid/content/Context;Z)V"), new JValue (p0), new JValue (p1));
				// Only p0's JNI handle went into the JValue, so this keeps the managed Context
				// reachable until the Java call above has finished and the collector cannot
				// release it mid-call.
				global::System.GC.KeepAlive (p0);
			}

		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSPlanetProperties']"
		[global::Android.Runtime.Register ("com/rensanor/symbology/Symbologies$USPSPlanetProperties", DoNotGenerateAcw=true)]
		public partial class USPSPlanetProperties : global::Java.Lang.Object, global::Com.Rensanor.Symbology.ISymbologyProperties {

			/// <summary>
			/// Field ID for the Java boolean field "enabled", shared by every USPSPlanetProperties
			/// instance and resolved on the first get or set.
			/// </summary>
			static IntPtr id_enabled;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSPlanetProperties']/field[@name='enabled']"
			[Register ("enabled")]
			public bool Enabled {
				// Reads the Java field straight through JNI with signature "Z" (boolean); no Java
				// method runs, so isEnabled is not consulted.
				get {
					if (id_enabled == IntPtr.Zero)
						id_enabled = JNIEnv.GetFieldID (class_ref, "enabled", "Z");
					return JNIEnv.GetBooleanField (Handle, id_enabled);
				}
				// Writes the Java field directly through JNI. This does not call the Java
				// setEnabled method, so nothing that method does beyond the field itself happens
				// on this path.
				set {
					if (id_enabled == IntPtr.Zero)
						id_enabled = JNIEnv.GetFieldID (class_ref, "enabled", "Z");
					JNIEnv.SetField (Handle, id_enabled, value);
				}
			}

			/// <summary>
			/// Holds the class reference filled in by FindClass. The `new` modifier hides the
			/// member of the same name in the base wrapper type, so this class keeps its own
			/// handle.
			/// </summary>
			internal static new IntPtr java_class_handle;
			internal static new IntPtr class_ref {
				get {
					// FindClass resolves the Java class by its JNI name, where $ marks the nested
					// class, and stores the result in java_class_handle through the ref argument.
					// Later reads return that stored handle instead of searching again.
					return JNIEnv.FindClass ("com/rensanor/symbology/Symbologies$USPSPlanetProperties", ref java_class_handle);
				}
			}

			/// <summary>
			/// The Java class that nonvirtual calls target when the managed object is a subclass,
			/// so those calls reach the implementation declared on USPSPlanetProperties itself.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			/// <summary>
			/// Each wrapper method compares GetType() against this to choose between a virtual and
			/// a nonvirtual JNI call.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return typeof (USPSPlanetProperties); }
			}

			/// <summary>
			/// Wraps an existing Java object instead of creating one; transfer tells the base class
			/// whether it takes over the given JNI reference or leaves it with the caller.
			/// </summary>
			protected USPSPlanetProperties (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Cached ID of the Java no-argument constructor "&lt;init&gt;" with signature "()V",
			/// used only when the exact wrapper type is constructed.
			/// </summary>
			static IntPtr id_ctor;
			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSPlanetProperties']/constructor[@name='Symbologies.USPSPlanetProperties' and count(parameter)=0]"
			[Register (".ctor", "()V", "")]
			public USPSPlanetProperties () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// If the base constructor already bound a Java object, for example when Java
				// created the instance and the runtime is building its managed peer, a second Java
				// object must not be created.
				if (Handle != IntPtr.Zero)
					return;

				// The finally block is empty, so an exception from either creation path propagates
				// to the caller unchanged.
				try {
					// For a C# subclass, the Java object must be an instance of the Java type
					// registered for that subclass, not of the plain USPSPlanetProperties class,
					// so Java calls can reach its overrides.
					if (GetType () != typeof (USPSPlanetProperties)) {
						// Creation is split in two steps. StartCreateInstance allocates the
						// object, and SetHandle binds it to this wrapper before
						// FinishCreateInstance runs the Java constructor, so callbacks made during
						// construction can already find the managed peer. TransferLocalRef lets
						// the wrapper take over the local reference.
						SetHandle (JNIEnv.StartCreateInstance (GetType (), "()V"), JniHandleOwnership.TransferLocalRef);
						JNIEnv.FinishCreateInstance (Handle, "()V");
						return;
					}

					if (id_ctor == IntPtr.Zero)
						id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
					// Same two-step creation as the subclass path, but against class_ref with the
					// cached constructor ID.
					SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
				} finally {
				}
			}

			/// <summary>
			/// Delegate that Java calls for isEnabled. It is created once and kept in a static
			/// field so it stays alive and can be handed out again.
			/// </summary>
			static Delegate? cb_isEnabled_Landroid_content_Context_;
#pragma warning disable 0169
			/// <summary>
			/// The runtime locates this method through the Register attribute on IsEnabled when a
			/// Java override must forward isEnabled into managed code; the delegate is built on the
			/// first request only.
			/// </summary>
			static Delegate GetIsEnabled_Landroid_content_Context_Handler ()
			{
				if (cb_isEnabled_Landroid_content_Context_ == null)
					cb_isEnabled_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_IsEnabled_Landroid_content_Context_);
				return cb_isEnabled_Landroid_content_Context_;
			}

			/// <summary>
			/// Entry point from Java. GetObject with DoNotTransfer finds or creates the managed
			/// peer for native__this without taking ownership of the JNI reference. The call then
			/// goes to the virtual IsEnabled, so a C# override runs.
			/// </summary>
			static bool n_IsEnabled_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				// The null-forgiving operator assumes Java always passes a live receiver;
				// GetObject result is used without a check.
				global::Com.Rensanor.Symbology.Symbologies.USPSPlanetProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.USPSPlanetProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				// A null native_p0 from Java becomes a null Context here, and that null is passed
				// on unchanged.
				global::Android.Content.Context? p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				bool __ret = __this.IsEnabled (p0);
				return __ret;
			}
#pragma warning restore 0169

			/// <summary>
			/// Cached method ID for isEnabled, signature "(Landroid/content/Context;)Z": takes a
			/// Context and returns a Java boolean.
			/// </summary>
			static IntPtr id_isEnabled_Landroid_content_Context_;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSPlanetProperties']/method[@name='isEnabled' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("isEnabled", "(Landroid/content/Context;)Z", "GetIsEnabled_Landroid_content_Context_Handler")]
			public virtual unsafe bool IsEnabled (global::Android.Content.Context? p0)
			{
				// Resolved on the first call only; the ID stays valid for the lifetime of the
				// class reference it came from.
				if (id_isEnabled_Landroid_content_Context_ == IntPtr.Zero)
					id_isEnabled_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isEnabled", "(Landroid/content/Context;)Z");
				bool __ret;
				// Same choice as in SetEnabled: a virtual call for the exact wrapper type, and a
				// nonvirtual call on ThresholdClass for subclasses, so base calls from a C#
				// override do not loop back. The nonvirtual branch looks up its method ID on every
				// call.
				if (((object) this).GetType () == ThresholdType)
					__ret = JNIEnv.CallBooleanMethod (((global::Java.Lang.Object) this).Handle, id_isEnabled_Landroid_content_Context_, new JValue (p0));
				else
					__ret = JNIEnv.CallNonvirtualBooleanMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isEnabled", "(Landroid/content/Context;)Z"), new JValue (p0));
				// Keeps p0 reachable until the boolean result has come back from Java.
				global::System.GC.KeepAlive (p0);
				return __ret;
			}

			/// <summary>
			/// Cached delegate for the restoreSavedSettings callback from Java, built on first
			/// request and then reused.
			/// </summary>
			static Delegate? cb_restoreSavedSettings_Landroid_content_Context_;
#pragma warning disable 0169
			static Delegate GetRestoreSavedSettings_Landroid_content_Context_Handler ()
			{
				if (cb_restoreSavedSettings_Landroid_content_Context_ == null)
					cb_restoreSavedSettings_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_RestoreSavedSettings_Landroid_content_Context_);
				return cb_restoreSavedSettings_Landroid_content_Context_;
			}

			/// <summary>
			/// Converts both JNI references to managed objects without owning them and forwards to
			/// the virtual RestoreSavedSettings; a null Context from Java stays null.
			/// </summary>
			static void n_RestoreSavedSettings_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				global::Com.Rensanor.Symbology.Symbologies.USPSPlanetProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.USPSPlanetProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Android.Content.Context? p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.RestoreSavedSettings (p0);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cached ID for restoreSavedSettings, signature "(Landroid/content/Context;)V": takes
			/// a Context and returns nothing.
			/// </summary>
			static IntPtr id_restoreSavedSettings_Landroid_content_Context_;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSPlanetProperties']/method[@name='restoreSavedSettings' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("restoreSavedSettings", "(Landroid/content/Context;)V", "GetRestoreSavedSettings_Landroid_content_Context_Handler")]
			public virtual unsafe void RestoreSavedSettings (global::Android.Content.Context? p0)
			{
				if (id_restoreSavedSettings_Landroid_content_Context_ == IntPtr.Zero)
					id_restoreSavedSettings_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "restoreSavedSettings", "(Landroid/content/Context;)V");
				// For the exact type this is a plain virtual call. A subclass instead goes
				// nonvirtual to the Java implementation on ThresholdClass.
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_restoreSavedSettings_Landroid_content_Context_, new JValue (p0));
				else
					JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "restoreSavedSettings", "(Landroid/content/Context;)V"), new JValue (p0));
				// p0 must stay alive until the Java call returns, since only its handle crossed
				// into Java.
				global::System.GC.KeepAlive (p0);
			}

			/// <summary>
			/// Cached delegate for saveProperties; its marshal type (_JniMarshal_PP_V) takes only
			/// the JNI environment and receiver, because saveProperties has no parameters.
			/// </summary>
			static Delegate? cb_saveProperties;
#pragma warning disable 0169
			static Delegate GetSavePropertiesHandler ()
			{
				if (cb_saveProperties == null)
					cb_saveProperties = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_SaveProperties);
				return cb_saveProperties;
			}

			/// <summary>
			/// Java callback for saveProperties: finds the managed peer and calls the virtual
			/// SaveProperties, with no arguments to convert.
			/// </summary>
			static void n_SaveProperties (IntPtr jnienv, IntPtr native__this)
			{
				global::Com.Rensanor.Symbology.Symbologies.USPSPlanetProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.USPSPlanetProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				__this.SaveProperties ();
			}
#pragma warning restore 0169

			/// <summary>
			/// Cached ID for saveProperties, signature "()V"; no Context is involved, unlike the
			/// other methods.
			/// </summary>
			static IntPtr id_saveProperties;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSPlanetProperties']/method[@name='saveProperties' and count(parameter)=0]"
			[Register ("saveProperties", "()V", "GetSavePropertiesHandler")]
			public virtual unsafe void SaveProperties ()
			{
				if (id_saveProperties == IntPtr.Zero)
					id_saveProperties = JNIEnv.GetMethodID (class_ref, "saveProperties", "()V");
				// Same virtual-or-nonvirtual choice as the other methods. No GC.KeepAlive follows
				// because no managed object is passed to Java.
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_saveProperties);
				else
					JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "saveProperties", "()V"));
			}

			/// <summary>
			/// Cached delegate for the setDefaults callback, created once on first request.
			/// </summary>
			static Delegate? cb_setDefaults_Landroid_content_Context_;
#pragma warning disable 0169
			static Delegate GetSetDefaults_Landroid_content_Context_Handler ()
			{
				if (cb_setDefaults_Landroid_content_Context_ == null)
					cb_setDefaults_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetDefaults_Landroid_content_Context_);
				return cb_setDefaults_Landroid_content_Context_;
			}

			/// <summary>
			/// Forwards a Java setDefaults call to the managed peer's virtual SetDefaults, with the
			/// Context converted without taking ownership.
			/// </summary>
			static void n_SetDefaults_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				global::Com.Rensanor.Symbology.Symbologies.USPSPlanetProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.USPSPlanetProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Android.Content.Context? p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetDefaults (p0);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cached ID for setDefaults, signature "(Landroid/content/Context;)V".
			/// </summary>
			static IntPtr id_setDefaults_Landroid_content_Context_;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSPlanetProperties']/method[@name='setDefaults' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("setDefaults", "(Landroid/content/Context;)V", "GetSetDefaults_Landroid_content_Context_Handler")]
			public virtual unsafe void SetDefaults (global::Android.Content.Context? p0)
			{
				if (id_setDefaults_Landroid_content_Context_ == IntPtr.Zero)
					id_setDefaults_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "setDefaults", "(Landroid/content/Context;)V");
				// Dispatch chosen by exact runtime type, the same way as RestoreSavedSettings.
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_setDefaults_Landroid_content_Context_, new JValue (p0));
				else
					JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setDefaults", "(Landroid/content/Context;)V"), new JValue (p0));
				global::System.GC.KeepAlive (p0);
			}

			/// <summary>
			/// Cached delegate for the two-argument setEnabled callback; _JniMarshal_PPLZ_V adds a
			/// reference and a boolean parameter after the JNI environment and receiver.
			/// </summary>
			static Delegate? cb_setEnabled_Landroid_content_Context_Z;
#pragma warning disable 0169
			static Delegate GetSetEnabled_Landroid_content_Context_ZHandler ()
			{
				if (cb_setEnabled_Landroid_content_Context_Z == null)
					cb_setEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLZ_V) n_SetEnabled_Landroid_content_Context_Z);
				return cb_setEnabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// The boolean p1 arrives already as a C# bool and needs no conversion; only the
			/// Context reference is resolved before calling the virtual SetEnabled.
			/// </summary>
			static void n_SetEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				global::Com.Rensanor.Symbology.Symbologies.USPSPlanetProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.USPSPlanetProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Android.Content.Context? p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetEnabled (p0, p1);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cached ID for setEnabled, signature "(Landroid/content/Context;Z)V": a Context and a
			/// boolean, returning nothing.
			/// </summary>
			static IntPtr id_setEnabled_Landroid_content_Context_Z;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSPlanetProperties']/method[@name='setEnabled' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
			[Register ("setEnabled", "(Landroid/content/Context;Z)V", "GetSetEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetEnabled (global::Android.Content.Context? p0, bool p1)
			{
				if (id_setEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setEnabled", "(Landroid/content/Context;Z)V");
				// With two arguments the virtual path passes a stack-allocated JValue array. The
				// nonvirtual path passes the two JValues as separate arguments to
				// CallNonvirtualVoidMethod.
				if (((object) this).GetType () == ThresholdType) {
					var __args = stackalloc JValue [2];
					__args [0] = new JValue (p0);
					__args [1] = new JValue (p1);
					JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_setEnabled_Landroid_content_Context_Z, __args);
				} else
					JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setEnabled", "(Landroid/content/Context;Z)V"), new JValue (p0), new JValue (p1));
				// Keeps the Context alive past the JNI call; p1 is a value and needs no such
				// guard.
				global::System.GC.KeepAlive (p0);
			}

		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSPostnetProperties']"
		[global::Android.Runtime.Register ("com/rensanor/symbology/Symbologies$USPSPostnetProperties", DoNotGenerateAcw=true)]
		public partial class USPSPostnetProperties : global::Java.Lang.Object, global::Com.Rensanor.Symbology.ISymbologyProperties {

			/// <summary>
			/// USPSPostnetProperties has the same members and logic as USPSPlanetProperties, but
			/// every cached ID here belongs to the Postnet class and is resolved against its own
			/// class_ref. This one caches the "enabled" field ID.
			/// </summary>
			static IntPtr id_enabled;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSPostnetProperties']/field[@name='enabled']"
			[Register ("enabled")]
			public bool Enabled {
				// Reads the Java boolean field directly, without calling isEnabled.
				get {
					if (id_enabled == IntPtr.Zero)
						id_enabled = JNIEnv.GetFieldID (class_ref, "enabled", "Z");
					return JNIEnv.GetBooleanField (Handle, id_enabled);
				}
				// Writes the Java field directly, without calling the Java setEnabled method.
				set {
					if (id_enabled == IntPtr.Zero)
						id_enabled = JNIEnv.GetFieldID (class_ref, "enabled", "Z");
					JNIEnv.SetField (Handle, id_enabled, value);
				}
			}

			/// <summary>
			/// Postnet's own class handle, separate from the Planet one, filled by FindClass
			/// through the ref argument.
			/// </summary>
			internal static new IntPtr java_class_handle;
			internal static new IntPtr class_ref {
				get {
					// Resolves the Java class by its JNI name on first use and reuses the stored
					// handle afterwards.
					return JNIEnv.FindClass ("com/rensanor/symbology/Symbologies$USPSPostnetProperties", ref java_class_handle);
				}
			}

			/// <summary>
			/// Target class for nonvirtual calls when the managed object is a subclass of
			/// USPSPostnetProperties.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			/// <summary>
			/// Compared with GetType() in every method to pick virtual or nonvirtual dispatch.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return typeof (USPSPostnetProperties); }
			}

			/// <summary>
			/// Binds the wrapper to an existing Java object according to the transfer mode, without
			/// creating a new one.
			/// </summary>
			protected USPSPostnetProperties (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			static IntPtr id_ctor;
			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSPostnetProperties']/constructor[@name='Symbologies.USPSPostnetProperties' and count(parameter)=0]"
			[Register (".ctor", "()V", "")]
			public USPSPostnetProperties () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// Returns early if a Java object is already bound, so constructing the peer of a
				// Java-created object does not allocate another one.
				if (Handle != IntPtr.Zero)
					return;

				try {
					// A managed subclass gets a Java instance of its own registered type, created
					// in two steps with the handle bound before the Java constructor runs.
					if (GetType () != typeof (USPSPostnetProperties)) {
						SetHandle (JNIEnv.StartCreateInstance (GetType (), "()V"), JniHandleOwnership.TransferLocalRef);
						JNIEnv.FinishCreateInstance (Handle, "()V");
						return;
					}

					if (id_ctor == IntPtr.Zero)
						id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
					// Exact-type path: allocates with the cached "<init>" ID, binds the handle,
					// then runs the constructor.
					SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
				} finally {
				}
			}

			/// <summary>
			/// Cached delegate for Java calls to isEnabled on Postnet objects.
			/// </summary>
			static Delegate? cb_isEnabled_Landroid_content_Context_;
#pragma warning disable 0169
			static Delegate GetIsEnabled_Landroid_content_Context_Handler ()
			{
				if (cb_isEnabled_Landroid_content_Context_ == null)
					cb_isEnabled_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_IsEnabled_Landroid_content_Context_);
				return cb_isEnabled_Landroid_content_Context_;
			}

			/// <summary>
			/// Finds the managed Postnet peer and calls its virtual IsEnabled, returning the result
			/// to Java as the boolean answer.
			/// </summary>
			static bool n_IsEnabled_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				global::Com.Rensanor.Symbology.Symbologies.USPSPostnetProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.USPSPostnetProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Android.Content.Context? p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				bool __ret = __this.IsEnabled (p0);
				return __ret;
			}
#pragma warning restore 0169

			/// <summary>
			/// Cached ID for isEnabled, signature "(Landroid/content/Context;)Z".
			/// </summary>
			static IntPtr id_isEnabled_Landroid_content_Context_;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSPostnetProperties']/method[@name='isEnabled' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("isEnabled", "(Landroid/content/Context;)Z", "GetIsEnabled_Landroid_content_Context_Handler")]
			public virtual unsafe bool IsEnabled (global::Android.Content.Context? p0)
			{
				if (id_isEnabled_Landroid_content_Context_ == IntPtr.Zero)
					id_isEnabled_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isEnabled", "(Landroid/content/Context;)Z");
				bool __ret;
				// Virtual call for the exact type, nonvirtual on ThresholdClass for subclasses,
				// which keeps a base call from an override from recursing.
				if (((object) this).GetType () == ThresholdType)
					__ret = JNIEnv.CallBooleanMethod (((global::Java.Lang.Object) this).Handle, id_isEnabled_Landroid_content_Context_, new JValue (p0));
				else
					__ret = JNIEnv.CallNonvirtualBooleanMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isEnabled", "(Landroid/content/Context;)Z"), new JValue (p0));
				// Keeps p0 reachable until Java has returned the result.
				global::System.GC.KeepAlive (p0);
				return __ret;
			}

			/// <summary>
			/// Cached delegate for Java calls to restoreSavedSettings.
			/// </summary>
			static Delegate? cb_restoreSavedSettings_Landroid_content_Context_;
#pragma warning disable 0169
			static Delegate GetRestoreSavedSettings_Landroid_content_Context_Handler ()
			{
				if (cb_restoreSavedSettings_Landroid_content_Context_ == null)
					cb_restoreSavedSettings_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_RestoreSavedSettings_Landroid_content_Context_);
				return cb_restoreSavedSettings_Landroid_content_Context_;
			}

			/// <summary>
			/// Resolves the receiver and Context without owning them and calls the virtual
			/// RestoreSavedSettings.
			/// </summary>
			static void n_RestoreSavedSettings_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				global::Com.Rensanor.Symbology.Symbologies.USPSPostnetProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.USPSPostnetProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Android.Content.Context? p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.RestoreSavedSettings (p0);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cached ID for restoreSavedSettings, resolved on the first call.
			/// </summary>
			static IntPtr id_restoreSavedSettings_Landroid_content_Context_;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSPostnetProperties']/method[@name='restoreSavedSettings' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("restoreSavedSettings", "(Landroid/content/Context;)V", "GetRestoreSavedSettings_Landroid_content_Context_Handler")]
			public virtual unsafe void RestoreSavedSettings (global::Android.Content.Context? p0)
			{
				if (id_restoreSavedSettings_Landroid_content_Context_ == IntPtr.Zero)
					id_restoreSavedSettings_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "restoreSavedSettings", "(Landroid/content/Context;)V");
				// Dispatch follows the same exact-type check as the other Postnet methods.
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_restoreSavedSettings_Landroid_content_Context_, new JValue (p0));
				else
					JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "restoreSavedSettings", "(Landroid/content/Context;)V"), new JValue (p0));
				global::System.GC.KeepAlive (p0);
			}

			/// <summary>
			/// Cached delegate for the parameterless saveProperties callback.
			/// </summary>
			static Delegate? cb_saveProperties;
#pragma warning disable 0169
			static Delegate GetSavePropertiesHandler ()
			{
				if (cb_saveProperties == null)
					cb_saveProperties = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_SaveProperties);
				return cb_saveProperties;
			}

			/// <summary>
			/// Java callback that forwards to the managed peer's virtual SaveProperties.
			/// </summary>
			static void n_SaveProperties (IntPtr jnienv, IntPtr native__this)
			{
				global::Com.Rensanor.Symbology.Symbologies.USPSPostnetProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.USPSPostnetProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				__this.SaveProperties ();
			}
#pragma warning restore 0169

			/// <summary>
			/// Cached ID for saveProperties, signature "()V".
			/// </summary>
			static IntPtr id_saveProperties;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSPostnetProperties']/method[@name='saveProperties' and count(parameter)=0]"
			[Register ("saveProperties", "()V", "GetSavePropertiesHandler")]
			public virtual unsafe void SaveProperties ()
			{
				if (id_saveProperties == IntPtr.Zero)
					id_saveProperties = JNIEnv.GetMethodID (class_ref, "saveProperties", "()V");
				// No KeepAlive is needed after this call, since no managed object is passed.
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_saveProperties);
				else
					JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "saveProperties", "()V"));
			}

			/// <summary>
			/// Cached delegate for Java calls to setDefaults.
			/// </summary>
			static Delegate? cb_setDefaults_Landroid_content_Context_;
#pragma warning disable 0169
			static Delegate GetSetDefaults_Landroid_content_Context_Handler ()
			{
				if (cb_setDefaults_Landroid_content_Context_ == null)
					cb_setDefaults_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetDefaults_Landroid_content_Context_);
				return cb_setDefaults_Landroid_content_Context_;
			}

			/// <summary>
			/// Forwards a Java setDefaults call to the virtual SetDefaults with the converted
			/// Context.
			/// </summary>
			static void n_SetDefaults_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				global::Com.Rensanor.Symbology.Symbologies.USPSPostnetProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.USPSPostnetProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Android.Content.Context? p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetDefaults (p0);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cached ID for setDefaults, resolved on the first call.
			/// </summary>
			static IntPtr id_setDefaults_Landroid_content_Context_;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSPostnetProperties']/method[@name='setDefaults' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("setDefaults", "(Landroid/content/Context;)V", "GetSetDefaults_Landroid_content_Context_Handler")]
			public virtual unsafe void SetDefaults (global::Android.Content.Context? p0)
			{
				if (id_setDefaults_Landroid_content_Context_ == IntPtr.Zero)
					id_setDefaults_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "setDefaults", "(Landroid/content/Context;)V");
				// Virtual or nonvirtual call chosen by comparing the runtime type with
				// ThresholdType.
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_setDefaults_Landroid_content_Context_, new JValue (p0));
				else
					JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setDefaults", "(Landroid/content/Context;)V"), new JValue (p0));
				global::System.GC.KeepAlive (p0);
			}

			/// <summary>
			/// Cached delegate for the Context-and-boolean setEnabled callback.
			/// </summary>
			static Delegate? cb_setEnabled_Landroid_content_Context_Z;
#pragma warning disable 0169
			static Delegate GetSetEnabled_Landroid_content_Context_ZHandler ()
			{
				if (cb_setEnabled_Landroid_content_Context_Z == null)
					cb_setEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLZ_V) n_SetEnabled_Landroid_content_Context_Z);
				return cb_setEnabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// Converts the Context reference, passes the bool through as is, and calls the virtual
			/// SetEnabled.
			/// </summary>
			static void n_SetEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				global::Com.Rensanor.Symbology.Symbologies.USPSPostnetProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.USPSPostnetProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Android.Content.Context? p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetEnabled (p0, p1);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cached ID for setEnabled, signature "(Landroid/content/Context;Z)V".
			/// </summary>
			static IntPtr id_setEnabled_Landroid_content_Context_Z;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSPostnetProperties']/method[@name='setEnabled' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
			[Register ("setEnabled", "(Landroid/content/Context;Z)V", "GetSetEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetEnabled (global::Android.Content.Context? p0, bool p1)
			{
				if (id_setEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setEnabled", "(Landroid/content/Context;Z)V");
				// On the virtual path, both arguments go in a two-element stack buffer that stays
				// valid until CallVoidMethod returns.
				if (((object) this).GetType () == ThresholdType) {
					var __args = stackalloc JValue [2];
					__args [0] = new JValue (p0);
					__args [1] = new JValue (p1);
					JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_setEnabled_Landroid_content_Context_Z, __args);
				} else
					JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setEnabled", "(Landroid/content/Context;Z)V"), new JValue (p0), new JValue (p1));
				// Keeps the Context alive until the Java setEnabled call has returned.
				global::System.GC.KeepAlive (p0);
			}

		}
	}
}
#pragma warning restore 1591
