/*
 * Exposes Java settings classes to managed code as peers of Java objects, reading and writing
 * their Java fields and calling their Java methods through JNI. Each wrapper method looks up a JNI
 * method or field ID on first use and caches it. It then packs its arguments into a
 * stack-allocated JValue array and calls the Java method, virtually for the bound type itself or
 * non-virtually on the bound class for a managed subclass. Calls from Java go the other way
 * through static n_ callbacks: a Get...Handler creates and caches a delegate for each one, and the
 * callback finds the managed peer of the Java object and invokes the virtual managed method.
 * Instance state lives in the Java object, while the static fields shown hold only cached IDs,
 * class handles and delegates.
 */
using System;
using Android.Runtime;

namespace Com.Rensanor.Symbology {
	public sealed partial class Symbologies : global::Java.Lang.Object {
		public partial class NEC2of5Properties : global::Java.Lang.Object, global::Com.Rensanor.Symbology.ISymbologyProperties {

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.NEC2of5Properties']/method[@name='restoreSavedSettings' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("restoreSavedSettings", "(Landroid/content/Context;)V", "GetRestoreSavedSettings_Landroid_content_Context_Handler")]
			public virtual unsafe void RestoreSavedSettings (global::Android.Content.Context p0)
			{
				// The method ID is resolved once against class_ref and kept in a static field.
				// IntPtr.Zero means not yet looked up, so only the first call pays for the JNI
				// lookup.
				if (id_restoreSavedSettings_Landroid_content_Context_ == IntPtr.Zero)
					id_restoreSavedSettings_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "restoreSavedSettings", "(Landroid/content/Context;)V");
				// The finally block runs even if the Java method throws back across JNI, so the
				// argument stays alive for the whole call.
				try {
					// One JValue per Java parameter, allocated on the stack, so the call needs no
					// heap allocation or pinning and the buffer vanishes when the method returns.
					JValue* __args = stackalloc JValue [1];
					// A null Context becomes IntPtr.Zero, which Java receives as null. Otherwise
					// only the raw JNI handle of the peer crosses into Java.
					__args [0] = new JValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
					// If the runtime type is exactly the bound type, an ordinary virtual JNI call
					// lets Java dispatch. For a managed subclass the call is non-virtual on
					// ThresholdClass, so an override that calls base reaches the Java
					// implementation instead of going through the Java-side override back into
					// itself. That branch resolves the method ID on every call rather than caching
					// it.
					if (((object) this).GetType () == ThresholdType)
						JNIEnv.CallVoidMethod (Handle, id_restoreSavedSettings_Landroid_content_Context_, __args);
					else
						JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "restoreSavedSettings", "(Landroid/content/Context;)V"), __args);
				} finally {
					// Keeps p0 reachable until the JNI call has returned. Only its handle was
					// passed, so without this the managed peer could be collected and its Java
					// reference released while Java is still using it.
					GC.KeepAlive (p0);
				}
			}

#pragma warning disable 0169
			/// <summary>
			/// This is the connector named by the Register attribute on SaveProperties, and the
			/// runtime asks it for the delegate to bind when Java calls that method on an object
			/// backed by a managed subclass. The delegate is built once and held in a static field,
			/// which keeps it alive for as long as native code may call it.
			/// </summary>
			static Delegate GetSavePropertiesHandler ()
			{
				// JNINativeWrapper.CreateDelegate wraps n_SaveProperties so that exceptions are
				// handled at the boundary rather than unwinding through native frames. The cast
				// picks the delegate type whose shape matches the callback's parameters.
				if (cb_saveProperties == null)
					cb_saveProperties = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_SaveProperties);
				return cb_saveProperties;
			}

			/// <summary>
			/// Entry point for calls from Java. GetObject with DoNotTransfer finds or creates the
			/// managed peer for native__this without taking over the caller's local reference.
			/// Calling the virtual SaveProperties then runs any managed override.
			/// </summary>
			static void n_SaveProperties (IntPtr jnienv, IntPtr native__this)
			{
				global::Com.Rensanor.Symbology.Symbologies.NEC2of5Properties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.NEC2of5Properties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.SaveProperties ();
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.NEC2of5Properties']/method[@name='saveProperties' and count(parameter)=0]"
			[Register ("saveProperties", "()V", "GetSavePropertiesHandler")]
			public virtual void SaveProperties ()
			{
				// The method ID is cached the same way as in the other wrappers: resolved on first
				// call, reused afterwards.
				if (id_saveProperties == IntPtr.Zero)
					id_saveProperties = JNIEnv.GetMethodID (class_ref, "saveProperties", "()V");
				// With no arguments there is no JValue buffer and nothing to keep alive, so the
				// finally block is empty.
				try {
					if (((object) this).GetType () == ThresholdType)
						JNIEnv.CallVoidMethod (Handle, id_saveProperties);
					else
						JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "saveProperties", "()V"));
				} finally {
				}
			}

#pragma warning disable 0169
			/// <summary>
			/// Connector for setChecksumProperties. It builds the delegate once and caches it in a
			/// static field so that native code never calls a collected delegate.
			/// </summary>
			static Delegate GetSetChecksumProperties_Landroid_content_Context_Lcom_rensanor_symbology_Symbologies_Symbology2of5PropertiesChecksum_Handler ()
			{
				if (cb_setChecksumProperties_Landroid_content_Context_Lcom_rensanor_symbology_Symbologies_Symbology2of5PropertiesChecksum_ == null)
					cb_setChecksumProperties_Landroid_content_Context_Lcom_rensanor_symbology_Symbologies_Symbology2of5PropertiesChecksum_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_V) n_SetChecksumProperties_Landroid_content_Context_Lcom_rensanor_symbology_Symbologies_Symbology2of5PropertiesChecksum_);
				return cb_setChecksumProperties_Landroid_content_Context_Lcom_rensanor_symbology_Symbologies_Symbology2of5PropertiesChecksum_;
			}

			/// <summary>
			/// Both reference arguments arrive as raw handles. Each is turned into its managed peer
			/// with DoNotTransfer, because the local references still belong to the JNI caller.
			/// </summary>
			static void n_SetChecksumProperties_Landroid_content_Context_Lcom_rensanor_symbology_Symbologies_Symbology2of5PropertiesChecksum_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
			{
				global::Com.Rensanor.Symbology.Symbologies.NEC2of5Properties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.NEC2of5Properties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				global::Com.Rensanor.Symbology.Symbologies.Symbology2of5PropertiesChecksum p1 = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.Symbology2of5PropertiesChecksum> (native_p1, JniHandleOwnership.DoNotTransfer);
				// Dispatches through the virtual method, so a managed subclass's override handles
				// the Java call.
				__this.SetChecksumProperties (p0, p1);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.NEC2of5Properties']/method[@name='setChecksumProperties' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='com.rensanor.symbology.Symbologies.Symbology2of5PropertiesChecksum']]"
			[Register ("setChecksumProperties", "(Landroid/content/Context;Lcom/rensanor/symbology/Symbologies$Symbology2of5PropertiesChecksum;)V", "GetSetChecksumProperties_Landroid_content_Context_Lcom_rensanor_symbology_Symbologies_Symbology2of5PropertiesChecksum_Handler")]
			public virtual unsafe void SetChecksumProperties (global::Android.Content.Context p0, global::Com.Rensanor.Symbology.Symbologies.Symbology2of5PropertiesChecksum p1)
			{
				// Resolved once against class_ref using the full JNI signature. That signature
				// must match the Java method exactly, or the lookup fails.
				if (id_setChecksumProperties_Landroid_content_Context_Lcom_rensanor_symbology_Symbologies_Symbology2of5PropertiesChecksum_ == IntPtr.Zero)
					id_setChecksumProperties_Landroid_content_Context_Lcom_rensanor_symbology_Symbologies_Symbology2of5PropertiesChecksum_ = JNIEnv.GetMethodID (class_ref, "setChecksumProperties", "(Landroid/content/Context;Lcom/rensanor/symbology/Symbologies$Symbology2of5PropertiesChecksum;)V");
				try {
					// Two slots hold the Context handle and the checksum settings handle, in the
					// order of the Java parameters.
					JValue* __args = stackalloc JValue [2];
					__args [0] = new JValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
					__args [1] = new JValue ((p1 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
					// Same dispatch rule as the other wrappers: virtual for the exact bound type,
					// non-virtual on ThresholdClass for managed subclasses.
					if (((object) this).GetType () == ThresholdType)
						JNIEnv.CallVoidMethod (Handle, id_setChecksumProperties_Landroid_content_Context_Lcom_rensanor_symbology_Symbologies_Symbology2of5PropertiesChecksum_, __args);
					else
						JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setChecksumProperties", "(Landroid/content/Context;Lcom/rensanor/symbology/Symbologies$Symbology2of5PropertiesChecksum;)V"), __args);
				} finally {
					// Both arguments crossed into Java only as handles, so both peers are kept
					// reachable until the call ends.
					GC.KeepAlive (p0);
					GC.KeepAlive (p1);
				}
			}

#pragma warning disable 0169
			/// <summary>
			/// Connector for setDefaults. The cached delegate wraps
			/// n_SetDefaults_Landroid_content_Context_ for calls coming from Java.
			/// </summary>
			static Delegate GetSetDefaults_Landroid_content_Context_Handler ()
			{
				if (cb_setDefaults_Landroid_content_Context_ == null)
					cb_setDefaults_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetDefaults_Landroid_content_Context_);
				return cb_setDefaults_Landroid_content_Context_;
			}

			/// <summary>
			/// Converts the Java this and the Context handle to managed peers without taking over
			/// either reference, then runs the virtual SetDefaults.
			/// </summary>
			static void n_SetDefaults_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				global::Com.Rensanor.Symbology.Symbologies.NEC2of5Properties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.NEC2of5Properties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetDefaults (p0);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.NEC2of5Properties']/method[@name='setDefaults' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("setDefaults", "(Landroid/content/Context;)V", "GetSetDefaults_Landroid_content_Context_Handler")]
			public virtual unsafe void SetDefaults (global::Android.Content.Context p0)
			{
				// Lazy method-ID lookup, shared by every later call to SetDefaults on any
				// instance.
				if (id_setDefaults_Landroid_content_Context_ == IntPtr.Zero)
					id_setDefaults_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "setDefaults", "(Landroid/content/Context;)V");
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
					if (((object) this).GetType () == ThresholdType)
						JNIEnv.CallVoidMethod (Handle, id_setDefaults_Landroid_content_Context_, __args);
					else
						JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setDefaults", "(Landroid/content/Context;)V"), __args);
				} finally {
					GC.KeepAlive (p0);
				}
			}

#pragma warning disable 0169
			/// <summary>
			/// Connector for setEnabled. The boolean parameter changes the delegate shape, so this
			/// connector uses a different marshal delegate type than the one-argument connectors.
			/// </summary>
			static Delegate GetSetEnabled_Landroid_content_Context_ZHandler ()
			{
				if (cb_setEnabled_Landroid_content_Context_Z == null)
					cb_setEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLZ_V) n_SetEnabled_Landroid_content_Context_Z);
				return cb_setEnabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// p1 arrives as a plain bool, so only the Context handle needs a peer lookup.
			/// </summary>
			static void n_SetEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				global::Com.Rensanor.Symbology.Symbologies.NEC2of5Properties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.NEC2of5Properties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetEnabled (p0, p1);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.NEC2of5Properties']/method[@name='setEnabled' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
			[Register ("setEnabled", "(Landroid/content/Context;Z)V", "GetSetEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetEnabled (global::Android.Content.Context p0, bool p1)
			{
				if (id_setEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setEnabled", "(Landroid/content/Context;Z)V");
				try {
					// Slot 0 holds a handle and slot 1 a primitive boolean.
					JValue* __args = stackalloc JValue [2];
					__args [0] = new JValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
					// A bool goes into the JValue by value, so there is no handle and no lifetime
					// to manage.
					__args [1] = new JValue (p1);
					if (((object) this).GetType () == ThresholdType)
						JNIEnv.CallVoidMethod (Handle, id_setEnabled_Landroid_content_Context_Z, __args);
					else
						JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setEnabled", "(Landroid/content/Context;Z)V"), __args);
				} finally {
					// Only p0 is kept alive, because p1 is a value type with no Java reference
					// behind it.
					GC.KeepAlive (p0);
				}
			}

		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PDF417Properties']"
		[global::Android.Runtime.Register ("com/rensanor/symbology/Symbologies$PDF417Properties", DoNotGenerateAcw=true)]
		public class PDF417Properties : global::Java.Lang.Object, global::Com.Rensanor.Symbology.ISymbologyProperties {
			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PDF417Properties']/field[@name='enabled']"
			[Register ("enabled")]
			public bool Enabled {
				// Reads the Java field named enabled (JNI type Z, boolean) directly, not through a
				// Java method. Any logic inside the Java isEnabled(Context) therefore does not run
				// here.
				get {
					if (id_enabled == IntPtr.Zero)
						id_enabled = JNIEnv.GetFieldID (class_ref, "enabled", "Z");
					return JNIEnv.GetBooleanField (Handle, id_enabled);
				}
				// Writes the Java field directly and shares the cached field ID with the getter,
				// so whichever accessor runs first performs the lookup.
				set {
					if (id_enabled == IntPtr.Zero)
						id_enabled = JNIEnv.GetFieldID (class_ref, "enabled", "Z");
					JNIEnv.SetField (Handle, id_enabled, value);
				}
			}

			/// <summary>
			/// The field ID for enabled, shared by both accessors. It stays zero until the first
			/// get or set.
			/// </summary>
			static IntPtr id_enabled;
			/// <summary>
			/// The cached method ID of the no-argument Java constructor, used only when the exact
			/// bound type is constructed.
			/// </summary>
			static IntPtr id_ctor;
			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PDF417Properties']/constructor[@name='Symbologies.PDF417Properties' and count(parameter)=0]"
			[Register (".ctor", "()V", "")]
			public unsafe PDF417Properties ()
				: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// The base constructor was given a null handle. If a handle is nevertheless set by
				// now, the peer already has a Java object, and the body returns rather than
				// creating a second one.
				if (Handle != IntPtr.Zero)
					return;

				try {
					// For a managed subclass the Java object is created from GetType(), so it is
					// an instance of the Java class registered for that subclass, whose overridden
					// methods call back into managed code. The ()V signature selects its
					// no-argument constructor.
					if (GetType () != typeof (PDF417Properties)) {
						// TransferLocalRef lets this peer take over the local reference returned
						// by StartCreateInstance, so the caller must not release it.
						SetHandle (
								JNIEnv.StartCreateInstance (GetType (), "()V"),
								JniHandleOwnership.TransferLocalRef);
						// Creation happens in two steps. The object is allocated and bound to this
						// peer first, and only then does FinishCreateInstance run the Java
						// constructor, so a call back into managed code during construction finds
						// this peer.
						JNIEnv.FinishCreateInstance (Handle, "()V");
						return;
					}

					// For the exact bound type the constructor ID is cached and the instance is
					// created directly from class_ref.
					if (id_ctor == IntPtr.Zero)
						id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
					SetHandle (
							JNIEnv.StartCreateInstance (class_ref, id_ctor),
							JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
				} finally {
				}
			}

			/// <summary>
			/// Lets the runtime wrap an existing Java object. transfer decides whether this peer
			/// takes over javaReference or leaves it with the caller.
			/// </summary>
			protected PDF417Properties (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			/// <summary>
			/// Holds the class handle that FindClass fills in on first use.
			/// </summary>
			static IntPtr java_class_handle;
			/// <summary>
			/// Every field and method lookup in this class resolves against this Java class.
			/// FindClass fills java_class_handle on first access and reuses it afterwards, so the
			/// name string must match the Java binary name exactly, including the $ for the nested
			/// class.
			/// </summary>
			internal static IntPtr class_ref {
				get {
					return JNIEnv.FindClass ("com/rensanor/symbology/Symbologies$PDF417Properties", ref java_class_handle);
				}
			}

			/// <summary>
			/// ThresholdClass pairs with ThresholdType below. Each wrapper compares GetType() with
			/// ThresholdType to choose virtual dispatch, or non-virtual dispatch against this
			/// class.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			/// <summary>
			/// Any managed subclass reports a different GetType(), which is what routes its calls
			/// down the non-virtual path.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return typeof (PDF417Properties); }
			}

			/// <summary>
			/// The cached connector delegate and method ID for isEnabled(Context). Both stay null
			/// or zero until first needed.
			/// </summary>
			static Delegate cb_isEnabled_Landroid_content_Context_;
			static IntPtr id_isEnabled_Landroid_content_Context_;
#pragma warning disable 0169
			/// <summary>
			/// Connector for isEnabled. The marshal delegate type must match
			/// n_IsEnabled_Landroid_content_Context_, which returns a bool.
			/// </summary>
			static Delegate GetIsEnabled_Landroid_content_Context_Handler ()
			{
				if (cb_isEnabled_Landroid_content_Context_ == null)
					cb_isEnabled_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_IsEnabled_Landroid_content_Context_);
				return cb_isEnabled_Landroid_content_Context_;
			}

			/// <summary>
			/// Callback from Java that returns a value. The managed result goes back to Java as the
			/// return of the native method.
			/// </summary>
			static bool n_IsEnabled_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				global::Com.Rensanor.Symbology.Symbologies.PDF417Properties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.PDF417Properties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				bool __ret = __this.IsEnabled (p0);
				return __ret;
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PDF417Properties']/method[@name='isEnabled' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("isEnabled", "(Landroid/content/Context;)Z", "GetIsEnabled_Landroid_content_Context_Handler")]
			public virtual unsafe bool IsEnabled (global::Android.Content.Context p0)
			{
				// Lazy lookup of isEnabled with signature (Context) returning boolean.
				if (id_isEnabled_Landroid_content_Context_ == IntPtr.Zero)
					id_isEnabled_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isEnabled", "(Landroid/content/Context;)Z");
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
					// __rm receives the Java result on both dispatch paths.
					bool __rm;
					if (GetType () == ThresholdType)
						__rm = JNIEnv.CallBooleanMethod  (Handle, id_isEnabled_Landroid_content_Context_, __args);
					else
						__rm = JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isEnabled", "(Landroid/content/Context;)Z"), __args);
					// Returning from inside try still runs the finally block, so p0 stays alive
					// until after the call and its result are complete.
					return __rm;
				} finally {
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// The cached delegate and method ID for restoreSavedSettings(Context) in this class.
			/// They are separate from the same-named statics of other nested classes because each
			/// resolves against its own class_ref.
			/// </summary>
			static Delegate cb_restoreSavedSettings_Landroid_content_Context_;
			static IntPtr id_restoreSavedSettings_Landroid_content_Context_;
#pragma warning disable 0169
			/// <summary>
			/// Creates the callback delegate once and caches it.
			/// </summary>
			static Delegate GetRestoreSavedSettings_Landroid_content_Context_Handler ()
			{
				if (cb_restoreSavedSettings_Landroid_content_Context_ == null)
					cb_restoreSavedSettings_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_RestoreSavedSettings_Landroid_content_Context_);
				return cb_restoreSavedSettings_Landroid_content_Context_;
			}

			/// <summary>
			/// Resolves both handles to peers without ownership transfer, then calls the virtual
			/// managed method.
			/// </summary>
			static void n_RestoreSavedSettings_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				global::Com.Rensanor.Symbology.Symbologies.PDF417Properties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.PDF417Properties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.RestoreSavedSettings (p0);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PDF417Properties']/method[@name='restoreSavedSettings' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("restoreSavedSettings", "(Landroid/content/Context;)V", "GetRestoreSavedSettings_Landroid_content_Context_Handler")]
			public virtual unsafe void RestoreSavedSettings (global::Android.Content.Context p0)
			{
				// Method-ID lookup runs only on the first call.
				if (id_restoreSavedSettings_Landroid_content_Context_ == IntPtr.Zero)
					id_restoreSavedSettings_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "restoreSavedSettings", "(Landroid/content/Context;)V");
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
					if (((object) this).GetType () == ThresholdType)
						JNIEnv.CallVoidMethod (Handle, id_restoreSavedSettings_Landroid_content_Context_, __args);
					else
						JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "restoreSavedSettings", "(Landroid/content/Context;)V"), __args);
				} finally {
					// Keeps the Context peer alive for the duration of the JNI call.
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// The cached delegate and method ID for the no-argument saveProperties.
			/// </summary>
			static Delegate cb_saveProperties;
			static IntPtr id_saveProperties;
#pragma warning disable 0169
			/// <summary>
			/// Connector for saveProperties. The delegate's shape carries only the environment and
			/// this pointers.
			/// </summary>
			static Delegate GetSavePropertiesHandler ()
			{
				if (cb_saveProperties == null)
					cb_saveProperties = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_SaveProperties);
				return cb_saveProperties;
			}

			/// <summary>
			/// Resolves only the Java this, since saveProperties has no parameters.
			/// </summary>
			static void n_SaveProperties (IntPtr jnienv, IntPtr native__this)
			{
				global::Com.Rensanor.Symbology.Symbologies.PDF417Properties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.PDF417Properties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.SaveProperties ();
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PDF417Properties']/method[@name='saveProperties' and count(parameter)=0]"
			[Register ("saveProperties", "()V", "GetSavePropertiesHandler")]
			public virtual void SaveProperties ()
			{
				// First use resolves the method ID against this class's class_ref.
				if (id_saveProperties == IntPtr.Zero)
					id_saveProperties = JNIEnv.GetMethodID (class_ref, "saveProperties", "()V");
				try {
					// The dispatch choice follows ThresholdType as in the other wrappers. No
					// arguments means no JValue array.
					if (((object) this).GetType () == ThresholdType)
						JNIEnv.CallVoidMethod (Handle, id_saveProperties);
					else
						JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "saveProperties", "()V"));
				} finally {
				}
			}

			/// <summary>
			/// The cached delegate and method ID for setDefaults(Context).
			/// </summary>
			static Delegate cb_setDefaults_Landroid_content_Context_;
			static IntPtr id_setDefaults_Landroid_content_Context_;
#pragma warning disable 0169
			/// <summary>
			/// Built once per process and kept reachable through the static field.
			/// </summary>
			static Delegate GetSetDefaults_Landroid_content_Context_Handler ()
			{
				if (cb_setDefaults_Landroid_content_Context_ == null)
					cb_setDefaults_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetDefaults_Landroid_content_Context_);
				return cb_setDefaults_Landroid_content_Context_;
			}

			/// <summary>
			/// Peer lookup for this and the Context, then virtual dispatch to SetDefaults.
			/// </summary>
			static void n_SetDefaults_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				global::Com.Rensanor.Symbology.Symbologies.PDF417Properties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.PDF417Properties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetDefaults (p0);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PDF417Properties']/method[@name='setDefaults' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("setDefaults", "(Landroid/content/Context;)V", "GetSetDefaults_Landroid_content_Context_Handler")]
			public virtual unsafe void SetDefaults (global::Android.Content.Context p0)
			{
				// Method ID cached after the first lookup.
				if (id_setDefaults_Landroid_content_Context_ == IntPtr.Zero)
					id_setDefaults_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "setDefaults", "(Landroid/content/Context;)V");
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
					if (((object) this).GetType () == ThresholdType)
						JNIEnv.CallVoidMethod (Handle, id_setDefaults_Landroid_content_Context_, __args);
					else
						JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setDefaults", "(Landroid/content/Context;)V"), __args);
				} finally {
					// Keeps the Context reachable until Java returns.
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// The cached delegate and method ID for setEnabled(Context, boolean).
			/// </summary>
			static Delegate cb_setEnabled_Landroid_content_Context_Z;
			static IntPtr id_setEnabled_Landroid_content_Context_Z;
#pragma warning disable 0169
			/// <summary>
			/// Connector whose delegate shape includes the boolean parameter.
			/// </summary>
			static Delegate GetSetEnabled_Landroid_content_Context_ZHandler ()
			{
				if (cb_setEnabled_Landroid_content_Context_Z == null)
					cb_setEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLZ_V) n_SetEnabled_Landroid_content_Context_Z);
				return cb_setEnabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// The boolean arrives as a managed bool, and only the Context handle is turned into a
			/// peer.
			/// </summary>
			static void n_SetEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				global::Com.Rensanor.Symbology.Symbologies.PDF417Properties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.PDF417Properties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetEnabled (p0, p1);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PDF417Properties']/method[@name='setEnabled' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
			[Register ("setEnabled", "(Landroid/content/Context;Z)V", "GetSetEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetEnabled (global::Android.Content.Context p0, bool p1)
			{
				// Looked up once with signature (Context, boolean) returning void.
				if (id_setEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setEnabled", "(Landroid/content/Context;Z)V");
				try {
					JValue* __args = stackalloc JValue [2];
					__args [0] = new JValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
					// The boolean is passed by value in the second JValue slot.
					__args [1] = new JValue (p1);
					// Virtual call for the exact type, non-virtual on ThresholdClass for
					// subclasses.
					if (((object) this).GetType () == ThresholdType)
						JNIEnv.CallVoidMethod (Handle, id_setEnabled_Landroid_content_Context_Z, __args);
					else
						JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setEnabled", "(Landroid/content/Context;Z)V"), __args);
				} finally {
					// p1 needs no KeepAlive, so only the Context is held.
					GC.KeepAlive (p0);
				}
			}

		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PharmacodeProperties']"
		[global::Android.Runtime.Register ("com/rensanor/symbology/Symbologies$PharmacodeProperties", DoNotGenerateAcw=true)]
		public partial class PharmacodeProperties : global::Java.Lang.Object, global::Com.Rensanor.Symbology.ISymbologyProperties {
			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PharmacodeProperties']/field[@name='enabled']"
			[Register ("enabled")]
			public bool Enabled {
				// Reads the Java boolean field enabled directly, caching its field ID on first
				// access.
				get {
					if (id_enabled == IntPtr.Zero)
						id_enabled = JNIEnv.GetFieldID (class_ref, "enabled", "Z");
					return JNIEnv.GetBooleanField (Handle, id_enabled);
				}
				// Writes the Java field directly. No Java setter runs, so whatever
				// setEnabled(Context, boolean) does beyond the field is skipped.
				set {
					if (id_enabled == IntPtr.Zero)
						id_enabled = JNIEnv.GetFieldID (class_ref, "enabled", "Z");
					JNIEnv.SetField (Handle, id_enabled, value);
				}
			}

			static IntPtr id_enabled;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PharmacodeProperties']/field[@name='maximumBars']"
			[Register ("maximumBars")]
			public int MaximumBars {
				// Reads the Java int field (JNI type I) directly. Any int value Java holds is
				// returned as-is, with no range check here.
				get {
					if (id_maximumBars == IntPtr.Zero)
						id_maximumBars = JNIEnv.GetFieldID (class_ref, "maximumBars", "I");
					return JNIEnv.GetIntField (Handle, id_maximumBars);
				}
				// Stores the given int straight into the Java field without validation. For
				// example, a value below MinimumBars is written unchanged.
				set {
					if (id_maximumBars == IntPtr.Zero)
						id_maximumBars = JNIEnv.GetFieldID (class_ref, "maximumBars", "I");
					JNIEnv.SetField (Handle, id_maximumBars, value);
				}
			}

			static IntPtr id_maximumBars;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PharmacodeProperties']/field[@name='maximumValue']"
			[Register ("maximumValue")]
			public int MaximumValue {
				// Direct read of the Java int field maximumValue through a cached field ID.
				get {
					if (id_maximumValue == IntPtr.Zero)
						id_maximumValue = JNIEnv.GetFieldID (class_ref, "maximumValue", "I");
					return JNIEnv.GetIntField (Handle, id_maximumValue);
				}
				// Writes the value without checking it against MinimumValue or any other bound.
				set {
					if (id_maximumValue == IntPtr.Zero)
						id_maximumValue = JNIEnv.GetFieldID (class_ref, "maximumValue", "I");
					JNIEnv.SetField (Handle, id_maximumValue, value);
				}
			}

			static IntPtr id_maximumValue;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PharmacodeProperties']/field[@name='minimumBars']"
			[Register ("minimumBars")]
			public int MinimumBars {
				// Direct read of the Java int field minimumBars through a cached field ID.
				get {
					if (id_minimumBars == IntPtr.Zero)
						id_minimumBars = JNIEnv.GetFieldID (class_ref, "minimumBars", "I");
					return JNIEnv.GetIntField (Handle, id_minimumBars);
				}
				// Writes minimumBars unchanged. Keeping it no larger than MaximumBars is left to
				// the caller or the Java side.
				set {
					if (id_minimumBars == IntPtr.Zero)
						id_minimumBars = JNIEnv.GetFieldID (class_ref, "minimumBars", "I");
					JNIEnv.SetField (Handle, id_minimumBars, value);
				}
			}

			static IntPtr id_minimumBars;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PharmacodeProperties']/field[@name='minimumValue']"
			[Register ("minimumValue")]
			public int MinimumValue {
				// Direct read of the Java int field minimumValue through a cached field ID.
				get {
					if (id_minimumValue == IntPtr.Zero)
						id_minimumValue = JNIEnv.GetFieldID (class_ref, "minimumValue", "I");
					return JNIEnv.GetIntField (Handle, id_minimumValue);
				}
				// Writes minimumValue unchanged, with no check against MaximumValue.
				set {
					if (id_minimumValue == IntPtr.Zero)
						id_minimumValue = JNIEnv.GetFieldID (class_ref, "minimumValue", "I");
					JNIEnv.SetField (Handle, id_minimumValue, value);
				}
			}

			static IntPtr id_minimumValue;
			static IntPtr reverseDecodingEnabled_jfieldId;
			/// <summary>
			/// Filled by FindClass on first use, and reused as the class handle for all lookups in
			/// this class.
			/// </summary>
			static IntPtr java_class_handle;
			/// <summary>
			/// The cached no-argument constructor ID, zero until the first direct construction.
			/// </summary>
			static IntPtr id_ctor;
			/// <summary>
			/// Each cb_ field caches the delegate that a connector creates once for a
			/// Java-to-managed callback, and each id_ field caches a JNI method ID. A null or zero
			/// value means not yet created.
			/// </summary>
			static Delegate cb_getMaximumBars_Landroid_content_Context_;
			static IntPtr id_getMaximumBars_Landroid_content_Context_;
			static Delegate cb_getMaximumValue_Landroid_content_Context_;
			static IntPtr id_getMaximumValue_Landroid_content_Context_;
			static Delegate cb_getMinimumBars_Landroid_content_Context_;
			static IntPtr id_getMinimumBars_Landroid_content_Context_;
			static Delegate cb_getMinimumValue_Landroid_content_Context_;
			static IntPtr id_getMinimumValue_Landroid_content_Context_;
			static Delegate cb_isEnabled_Landroid_content_Context_;
			static IntPtr id_isEnabled_Landroid_content_Context_;
			static Delegate cb_isReverseDecodingEnabled_Landroid_content_Context_;
			static IntPtr id_isReverseDecodingEnabled_Landroid_content_Context_;
			static Delegate cb_restoreSavedSettings_Landroid_content_Context_;
			static IntPtr id_restoreSavedSettings_Landroid_content_Context_;
			static Delegate cb_saveProperties;
			static IntPtr id_saveProperties;
			static Delegate cb_setDefaults_Landroid_content_Context_;
			static IntPtr id_setDefaults_Landroid_content_Context_;
			static Delegate cb_setEnabled_Landroid_content_Context_Z;
			static IntPtr id_setEnabled_Landroid_content_Context_Z;
			static Delegate cb_setMaximumBars_Landroid_content_Context_I;
			static IntPtr id_setMaximumBars_Landroid_content_Context_I;
			static Delegate cb_setMaximumValue_Landroid_content_Context_I;
			static IntPtr id_setMaximumValue_Landroid_content_Context_I;
			static Delegate cb_setMinimumBars_Landroid_content_Context_I;
			static IntPtr id_setMinimumBars_Landroid_content_Context_I;
			static Delegate cb_setMinimumValue_Landroid_content_Context_I;
			static IntPtr id_setMinimumValue_Landroid_content_Context_I;
			static Delegate cb_setReverseDecodingEnabled_Landroid_content_Context_Z;
			static IntPtr id_setReverseDecodingEnabled_Landroid_content_Context_Z;
		}
	}
}
