/*
 * Wraps three Java classes nested in com.rensanor.symbology.Symbologies (PharmacodeProperties,
 * PlesseyProperties and QRProperties) so that managed code can call them through JNI. Each wrapper
 * method works the same way. It finds a JNI method or field ID on first use and caches it in a
 * static field. It packs its arguments into a JValue buffer. It then calls Java either virtually
 * or non-virtually, depending on whether the instance is a managed subclass. Calls in the other
 * direction arrive through the n_ methods, whose delegates are built lazily by the matching
 * Get...Handler method. The field properties read and write Java instance fields directly, and the
 * QRProperties polarity accessors manage the local references they create.
 */
using System;
using Android.Runtime;

namespace Com.Rensanor.Symbology {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies']"
	public sealed partial class Symbologies : global::Java.Lang.Object {


		// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PharmacodeProperties']"
		public partial class PharmacodeProperties : global::Java.Lang.Object, global::Com.Rensanor.Symbology.ISymbologyProperties {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PharmacodeProperties']/method[@name='setMinimumValue' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='int']]"
			[Register ("setMinimumValue", "(Landroid/content/Context;I)V", "GetSetMinimumValue_Landroid_content_Context_IHandler")]
			public virtual unsafe void SetMinimumValue (global::Android.Content.Context? p0, int p1)
			{
				// The JNI method ID is looked up against class_ref only on the first call and kept
				// in a static field, so later calls skip the lookup; a zero pointer means the ID
				// is not yet resolved.
				if (id_setMinimumValue_Landroid_content_Context_I == IntPtr.Zero)
					id_setMinimumValue_Landroid_content_Context_I = JNIEnv.GetMethodID (class_ref, "setMinimumValue", "(Landroid/content/Context;I)V");
				try {
					// The arguments go into a stack buffer in the order of the Java signature,
					// Context first and int second, because the JNI call takes them by position;
					// for SetMinimumValue(ctx, 5), slot 0 holds the Context's handle and slot 1
					// holds 5.
					JValue* __args = stackalloc JValue [2];
					// Only the Java handle of the Context is stored in the JValue, not the managed
					// wrapper itself.
					__args [0] = new JValue (p0);
					__args [1] = new JValue (p1);

					// ThresholdType is this class, so an exact type match means no managed
					// subclass is involved and ordinary Java virtual dispatch is used. A managed
					// subclass that overrides SetMinimumValue and calls base takes the else branch
					// instead. That branch binds to this class's Java implementation, so the call
					// does not bounce back into the managed override.
					if (((global::Java.Lang.Object) this).GetType () == ThresholdType) {
						JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_setMinimumValue_Landroid_content_Context_I, __args);
					} else {
						// The non-virtual branch resolves its method ID against ThresholdClass on
						// every call instead of using the cached ID.
						JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setMinimumValue", "(Landroid/content/Context;I)V"), __args);
					}
				} finally {
					// Keeps the managed Context reachable until the Java call returns, since the
					// argument buffer holds only its raw handle and the wrapper could otherwise be
					// collected during the call.
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// Supplies the delegate named in the Register attribute for this method; Java calls to
			/// setMinimumValue on a managed subclass enter managed code through it.
			/// </summary>
			static Delegate GetSetMinimumValue_Landroid_content_Context_IHandler ()
			{
				// The delegate is built once and reused by every instance; JNINativeWrapper wraps
				// the static n_ method so that native code can invoke it.
				if (cb_setMinimumValue_Landroid_content_Context_I == null)
					cb_setMinimumValue_Landroid_content_Context_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLI_V) n_SetMinimumValue_Landroid_content_Context_I);
				return cb_setMinimumValue_Landroid_content_Context_I;
			}

			/// <summary>
			/// Entry point from Java: turns the raw JNI handles back into managed objects and calls
			/// the virtual SetMinimumValue, so a managed override receives the call.
			/// </summary>
			static void n_SetMinimumValue_Landroid_content_Context_I (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1)
			{
				// DoNotTransfer because the handles belong to the JNI caller; the wrapper is found
				// or created without taking ownership of them, and the ! asserts that the receiver
				// is never null here.
				Symbologies.PharmacodeProperties __this = global::Java.Lang.Object.GetObject<Symbologies.PharmacodeProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				// The Context comes back null when Java passes a null reference.
				global::Android.Content.Context? p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetMinimumValue (p0, p1);
			}
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PharmacodeProperties']/method[@name='setReverseDecodingEnabled' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
			[Register ("setReverseDecodingEnabled", "(Landroid/content/Context;Z)V", "GetSetReverseDecodingEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetReverseDecodingEnabled (global::Android.Content.Context? p0, bool p1)
			{
				// Same lazy ID lookup as in SetMinimumValue, keyed on the (Context, boolean)
				// signature.
				if (id_setReverseDecodingEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setReverseDecodingEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setReverseDecodingEnabled", "(Landroid/content/Context;Z)V");
				try {
					JValue* __args = stackalloc JValue [2];
					__args [0] = new JValue (p0);
					// The bool fills the second slot, matching the Z in the signature.
					__args [1] = new JValue (p1);

					// Exact type gives a virtual Java call; a managed subclass gives a call bound
					// to this Java class.
					if (((global::Java.Lang.Object) this).GetType () == ThresholdType) {
						JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_setReverseDecodingEnabled_Landroid_content_Context_Z, __args);
					} else {
						JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setReverseDecodingEnabled", "(Landroid/content/Context;Z)V"), __args);
					}
				} finally {
					// Holds the Context wrapper alive across the native call, as in
					// SetMinimumValue.
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// Callback factory for setReverseDecodingEnabled; the marshal delegate type describes
			/// the native shape: env, receiver, object argument, boolean, no result.
			/// </summary>
			static Delegate GetSetReverseDecodingEnabled_Landroid_content_Context_ZHandler ()
			{
				if (cb_setReverseDecodingEnabled_Landroid_content_Context_Z == null)
					cb_setReverseDecodingEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLZ_V) n_SetReverseDecodingEnabled_Landroid_content_Context_Z);
				return cb_setReverseDecodingEnabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// Bridges a Java call back into the managed virtual method and passes the boolean
			/// through unchanged.
			/// </summary>
			static void n_SetReverseDecodingEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				Symbologies.PharmacodeProperties __this = global::Java.Lang.Object.GetObject<Symbologies.PharmacodeProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Android.Content.Context? p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetReverseDecodingEnabled (p0, p1);
			}
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PlesseyProperties']"
		[global::Android.Runtime.Register ("com/rensanor/symbology/Symbologies$PlesseyProperties", DoNotGenerateAcw=true)]
		public partial class PlesseyProperties : global::Java.Lang.Object, global::Com.Rensanor.Symbology.ISymbologyProperties {

			/// <summary>
			/// Cached JNI field ID of the Java boolean field enabled, shared by both accessors and
			/// resolved by whichever runs first.
			/// </summary>
			static IntPtr enabled_jfieldId;

			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PlesseyProperties']/field[@name='enabled']"
			[Register ("enabled")]
			public bool Enabled {
				// Reads the Java instance field directly, without calling any Java method.
				get {
					if (enabled_jfieldId == IntPtr.Zero)
						enabled_jfieldId = JNIEnv.GetFieldID (class_ref, "enabled", "Z");
					return JNIEnv.GetBooleanField (((global::Java.Lang.Object) this).Handle, enabled_jfieldId);
				}
				// Writes the value straight into the Java object's field, again with no Java
				// method involved.
				set {
					if (enabled_jfieldId == IntPtr.Zero)
						enabled_jfieldId = JNIEnv.GetFieldID (class_ref, "enabled", "Z");
					JNIEnv.SetField (((global::Java.Lang.Object) this).Handle, enabled_jfieldId, value);
				}
			}

			/// <summary>
			/// Receives the Java class reference that class_ref looks up on first use.
			/// </summary>
			internal static IntPtr java_class_handle;
			/// <summary>
			/// Hides the inherited class_ref so that ID lookups in this class resolve against
			/// Symbologies$PlesseyProperties; in JNI form, $ separates the nested class name from
			/// its outer class.
			/// </summary>
			internal static  new IntPtr class_ref {
				get {
					// FindClass stores the class it finds in java_class_handle through the ref
					// parameter, so later reads reuse the stored handle.
					return JNIEnv.FindClass ("com/rensanor/symbology/Symbologies$PlesseyProperties", ref java_class_handle);
				}
			}

			/// <summary>
			/// Cached ID of the Java no-argument constructor; it is used only when the exact type
			/// PlesseyProperties is being built.
			/// </summary>
			static IntPtr id_ctor;
			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PlesseyProperties']/constructor[@name='Symbologies.PlesseyProperties' and count(parameter)=0]"
			[Register (".ctor", "()V", "")]
			public PlesseyProperties () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// A Java peer is already attached to this wrapper, so creating another Java object
				// here would pair one wrapper with two Java objects.
				if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
					return;

				// A managed subclass needs an instance of its own Java counterpart class, so the
				// Java object is created from the managed type rather than from class_ref.
				if (GetType () != typeof (PlesseyProperties)) {
					// Creation is split into two steps. StartCreateInstance allocates the object
					// and returns a local reference, which SetHandle takes over with
					// TransferLocalRef. FinishCreateInstance runs the Java constructor only after
					// that, so the wrapper already has its handle if the constructor calls back
					// into managed code.
					SetHandle (
							JNIEnv.StartCreateInstance (GetType (), "()V"),
							JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
					// Returns early so the path below does not create a second Java object.
					return;
				}

				// The constructor ID is resolved once and reused for every later PlesseyProperties
				// instance.
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor),
						JniHandleOwnership.TransferLocalRef);
				// Runs the no-argument constructor of Symbologies$PlesseyProperties on the object
				// allocated just above.
				JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, class_ref, id_ctor);
			}

			/// <summary>
			/// Wraps an existing Java reference; the transfer value tells the base class whether it
			/// takes ownership of that reference.
			/// </summary>
			protected PlesseyProperties (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Cached method ID for isEnabled(Context), which returns a Java boolean.
			/// </summary>
			static IntPtr id_isEnabled_Landroid_content_Context_;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PlesseyProperties']/method[@name='isEnabled' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("isEnabled", "(Landroid/content/Context;)Z", "GetIsEnabled_Landroid_content_Context_Handler")]
			public virtual unsafe bool IsEnabled (global::Android.Content.Context? p0)
			{
				if (id_isEnabled_Landroid_content_Context_ == IntPtr.Zero)
					id_isEnabled_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isEnabled", "(Landroid/content/Context;)Z");
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (p0);

					// Holds the result of whichever dispatch branch runs; the JNI boolean arrives
					// as a C# bool.
					bool __rm;
					if (((global::Java.Lang.Object) this).GetType () == ThresholdType)
						__rm = JNIEnv.CallBooleanMethod (((global::Java.Lang.Object) this).Handle, id_isEnabled_Landroid_content_Context_, __args);
					else
						__rm = JNIEnv.CallNonvirtualBooleanMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isEnabled", "(Landroid/content/Context;)Z"), __args);
					return __rm;
				} finally {
					// Keeps the Context alive until isEnabled has returned.
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// Lazily built callback delegate for isEnabled, shared across all instances.
			/// </summary>
			static Delegate? cb_isEnabled_Landroid_content_Context_;
			static Delegate GetIsEnabled_Landroid_content_Context_Handler ()
			{
				if (cb_isEnabled_Landroid_content_Context_ == null)
					cb_isEnabled_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_IsEnabled_Landroid_content_Context_);
				return cb_isEnabled_Landroid_content_Context_;
			}

			/// <summary>
			/// Java-to-managed entry for isEnabled; the managed override's result goes back to Java
			/// as the JNI boolean.
			/// </summary>
			static bool n_IsEnabled_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				Symbologies.PlesseyProperties __this = global::Java.Lang.Object.GetObject<Symbologies.PlesseyProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Android.Content.Context? p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				bool __ret = __this.IsEnabled (p0);
				return __ret;
			}

			/// <summary>
			/// Cached method ID for restoreSavedSettings(Context).
			/// </summary>
			static IntPtr id_restoreSavedSettings_Landroid_content_Context_;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PlesseyProperties']/method[@name='restoreSavedSettings' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("restoreSavedSettings", "(Landroid/content/Context;)V", "GetRestoreSavedSettings_Landroid_content_Context_Handler")]
			public virtual unsafe void RestoreSavedSettings (global::Android.Content.Context? p0)
			{
				if (id_restoreSavedSettings_Landroid_content_Context_ == IntPtr.Zero)
					id_restoreSavedSettings_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "restoreSavedSettings", "(Landroid/content/Context;)V");
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (p0);

					// Same dispatch rule: a managed subclass gets the non-virtual call so that its
					// override is not re-entered.
					if (((global::Java.Lang.Object) this).GetType () == ThresholdType) {
						JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_restoreSavedSettings_Landroid_content_Context_, __args);
					} else {
						JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "restoreSavedSettings", "(Landroid/content/Context;)V"), __args);
					}
				} finally {
					GC.KeepAlive (p0);
				}
			}

			static Delegate? cb_restoreSavedSettings_Landroid_content_Context_;
			static Delegate GetRestoreSavedSettings_Landroid_content_Context_Handler ()
			{
				if (cb_restoreSavedSettings_Landroid_content_Context_ == null)
					cb_restoreSavedSettings_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_RestoreSavedSettings_Landroid_content_Context_);
				return cb_restoreSavedSettings_Landroid_content_Context_;
			}

			/// <summary>
			/// Converts the receiver and the Context from raw handles before calling the managed
			/// RestoreSavedSettings.
			/// </summary>
			static void n_RestoreSavedSettings_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				Symbologies.PlesseyProperties __this = global::Java.Lang.Object.GetObject<Symbologies.PlesseyProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Android.Content.Context? p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.RestoreSavedSettings (p0);
			}

			/// <summary>
			/// Cached method ID for saveProperties(); it takes no arguments, so the method below
			/// needs no argument buffer or KeepAlive.
			/// </summary>
			static IntPtr id_saveProperties;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PlesseyProperties']/method[@name='saveProperties' and count(parameter)=0]"
			[Register ("saveProperties", "()V", "GetSavePropertiesHandler")]
			public virtual void SaveProperties ()
			{
				if (id_saveProperties == IntPtr.Zero)
					id_saveProperties = JNIEnv.GetMethodID (class_ref, "saveProperties", "()V");
				// Without arguments, the JNI call overloads that take no JValue buffer are used.
				if (((global::Java.Lang.Object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_saveProperties);
				else
					JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "saveProperties", "()V"));
			}

			static Delegate? cb_saveProperties;
			static Delegate GetSavePropertiesHandler ()
			{
				if (cb_saveProperties == null)
					cb_saveProperties = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_SaveProperties);
				return cb_saveProperties;
			}

			/// <summary>
			/// Only the receiver handle needs converting before the managed SaveProperties runs.
			/// </summary>
			static void n_SaveProperties (IntPtr jnienv, IntPtr native__this)
			{
				Symbologies.PlesseyProperties __this = global::Java.Lang.Object.GetObject<Symbologies.PlesseyProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				__this.SaveProperties ();
			}

			/// <summary>
			/// Cached method ID for setDefaults(Context).
			/// </summary>
			static IntPtr id_setDefaults_Landroid_content_Context_;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PlesseyProperties']/method[@name='setDefaults' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("setDefaults", "(Landroid/content/Context;)V", "GetSetDefaults_Landroid_content_Context_Handler")]
			public virtual unsafe void SetDefaults (global::Android.Content.Context? p0)
			{
				if (id_setDefaults_Landroid_content_Context_ == IntPtr.Zero)
					id_setDefaults_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "setDefaults", "(Landroid/content/Context;)V");
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (p0);

					if (((global::Java.Lang.Object) this).GetType () == ThresholdType) {
						JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_setDefaults_Landroid_content_Context_, __args);
					} else {
						JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setDefaults", "(Landroid/content/Context;)V"), __args);
					}
				} finally {
					GC.KeepAlive (p0);
				}
			}

			static Delegate? cb_setDefaults_Landroid_content_Context_;
			static Delegate GetSetDefaults_Landroid_content_Context_Handler ()
			{
				if (cb_setDefaults_Landroid_content_Context_ == null)
					cb_setDefaults_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetDefaults_Landroid_content_Context_);
				return cb_setDefaults_Landroid_content_Context_;
			}

			/// <summary>
			/// Routes a Java setDefaults call to the managed virtual method, so an override
			/// receives it.
			/// </summary>
			static void n_SetDefaults_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				Symbologies.PlesseyProperties __this = global::Java.Lang.Object.GetObject<Symbologies.PlesseyProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Android.Content.Context? p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetDefaults (p0);
			}

			/// <summary>
			/// Cached method ID for setEnabled(Context, boolean); this Java method call is a
			/// separate path from writing the Enabled field directly.
			/// </summary>
			static IntPtr id_setEnabled_Landroid_content_Context_Z;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.PlesseyProperties']/method[@name='setEnabled' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
			[Register ("setEnabled", "(Landroid/content/Context;Z)V", "GetSetEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetEnabled (global::Android.Content.Context? p0, bool p1)
			{
				if (id_setEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setEnabled", "(Landroid/content/Context;Z)V");
				try {
					JValue* __args = stackalloc JValue [2];
					__args [0] = new JValue (p0);
					// The bool occupies slot 1 to match the (Context, boolean) order of the
					// signature.
					__args [1] = new JValue (p1);

					if (((global::Java.Lang.Object) this).GetType () == ThresholdType) {
						JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_setEnabled_Landroid_content_Context_Z, __args);
					} else {
						JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setEnabled", "(Landroid/content/Context;Z)V"), __args);
					}
				} finally {
					GC.KeepAlive (p0);
				}
			}

			static Delegate? cb_setEnabled_Landroid_content_Context_Z;
			static Delegate GetSetEnabled_Landroid_content_Context_ZHandler ()
			{
				if (cb_setEnabled_Landroid_content_Context_Z == null)
					cb_setEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLZ_V) n_SetEnabled_Landroid_content_Context_Z);
				return cb_setEnabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// Passes the Java boolean straight through to the managed SetEnabled.
			/// </summary>
			static void n_SetEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				Symbologies.PlesseyProperties __this = global::Java.Lang.Object.GetObject<Symbologies.PlesseyProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Android.Content.Context? p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.SetEnabled (p0, p1);
			}

			/// <summary>
			/// The Java class that the non-virtual dispatch branches bind to; it is the same class
			/// that class_ref resolves.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			/// <summary>
			/// The managed type that every wrapper method compares with GetType(); an exact match
			/// selects the virtual Java call.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return typeof (PlesseyProperties); }
			}
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.QRProperties']"
		[global::Android.Runtime.Register ("com/rensanor/symbology/Symbologies$QRProperties", DoNotGenerateAcw=true)]
		public partial class QRProperties : global::Java.Lang.Object, global::Com.Rensanor.Symbology.ISymbologyProperties {

			/// <summary>
			/// Cached field ID for QRProperties' own enabled field, which is separate from
			/// PlesseyProperties' field of the same name.
			/// </summary>
			static IntPtr enabled_jfieldId;

			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.QRProperties']/field[@name='enabled']"
			[Register ("enabled")]
			public bool Enabled {
				// Reads the boolean directly from the Java object.
				get {
					if (enabled_jfieldId == IntPtr.Zero)
						enabled_jfieldId = JNIEnv.GetFieldID (class_ref, "enabled", "Z");
					return JNIEnv.GetBooleanField (((global::Java.Lang.Object) this).Handle, enabled_jfieldId);
				}
				set {
					if (enabled_jfieldId == IntPtr.Zero)
						enabled_jfieldId = JNIEnv.GetFieldID (class_ref, "enabled", "Z");
					JNIEnv.SetField (((global::Java.Lang.Object) this).Handle, enabled_jfieldId, value);
				}
			}

			/// <summary>
			/// Cached field ID of mirrorDecodingEnabled, resolved by whichever accessor runs first.
			/// </summary>
			static IntPtr mirrorDecodingEnabled_jfieldId;

			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.QRProperties']/field[@name='mirrorDecodingEnabled']"
			[Register ("mirrorDecodingEnabled")]
			public bool MirrorDecodingEnabled {
				// A direct field read; no Java method runs.
				get {
					if (mirrorDecodingEnabled_jfieldId == IntPtr.Zero)
						mirrorDecodingEnabled_jfieldId = JNIEnv.GetFieldID (class_ref, "mirrorDecodingEnabled", "Z");
					return JNIEnv.GetBooleanField (((global::Java.Lang.Object) this).Handle, mirrorDecodingEnabled_jfieldId);
				}
				set {
					if (mirrorDecodingEnabled_jfieldId == IntPtr.Zero)
						mirrorDecodingEnabled_jfieldId = JNIEnv.GetFieldID (class_ref, "mirrorDecodingEnabled", "Z");
					JNIEnv.SetField (((global::Java.Lang.Object) this).Handle, mirrorDecodingEnabled_jfieldId, value);
				}
			}

			/// <summary>
			/// Cached field ID of model1DecodingEnabled.
			/// </summary>
			static IntPtr model1DecodingEnabled_jfieldId;

			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.QRProperties']/field[@name='model1DecodingEnabled']"
			[Register ("model1DecodingEnabled")]
			public bool Model1DecodingEnabled {
				// Reads the Java boolean field as is.
				get {
					if (model1DecodingEnabled_jfieldId == IntPtr.Zero)
						model1DecodingEnabled_jfieldId = JNIEnv.GetFieldID (class_ref, "model1DecodingEnabled", "Z");
					return JNIEnv.GetBooleanField (((global::Java.Lang.Object) this).Handle, model1DecodingEnabled_jfieldId);
				}
				set {
					if (model1DecodingEnabled_jfieldId == IntPtr.Zero)
						model1DecodingEnabled_jfieldId = JNIEnv.GetFieldID (class_ref, "model1DecodingEnabled", "Z");
					JNIEnv.SetField (((global::Java.Lang.Object) this).Handle, model1DecodingEnabled_jfieldId, value);
				}
			}

			/// <summary>
			/// Cached field ID of polarity, an object field whose JNI type names the nested class
			/// Symbologies$QRPropertiesPolarity.
			/// </summary>
			static IntPtr polarity_jfieldId;

			// Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.QRProperties']/field[@name='polarity']"
			[Register ("polarity")]
			public global::Com.Rensanor.Symbology.Symbologies.QRPropertiesPolarity? Polarity {
				get {
					if (polarity_jfieldId == IntPtr.Zero)
						polarity_jfieldId = JNIEnv.GetFieldID (class_ref, "polarity", "Lcom/rensanor/symbology/Symbologies$QRPropertiesPolarity;");
					// GetObjectField returns a new local reference to the current field value.
					IntPtr __ret = JNIEnv.GetObjectField (((global::Java.Lang.Object) this).Handle, polarity_jfieldId);
					// TransferLocalRef hands that local reference to GetObject, which releases it,
					// so repeated reads do not pile up local references; a null field yields null.
					return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.QRPropertiesPolarity> (__ret, JniHandleOwnership.TransferLocalRef);
				}
				set {
					if (polarity_jfieldId == IntPtr.Zero)
						polarity_jfieldId = JNIEnv.GetFieldID (class_ref, "polarity", "Lcom/rensanor/symbology/Symbologies$QRPropertiesPolarity;");
					// ToLocalJniHandle makes a fresh local reference for the value being stored.
					IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
					try {
						JNIEnv.SetField (((global::Java.Lang.Object) this).Handle, polarity_jfieldId, native_value);
					} finally {
						// The local reference is deleted in finally even if SetField throws,
						// because local references are limited per thread; the Java field keeps
						// its own reference to the object.
						JNIEnv.DeleteLocalRef (native_value);
					}
				}
			}

			/// <summary>
			/// Receives the Java class reference for Symbologies$QRProperties on first lookup.
			/// </summary>
			internal static IntPtr java_class_handle;
			internal static  new IntPtr class_ref {
				get {
					// Looks up the class once and returns the stored handle on later reads.
					return JNIEnv.FindClass ("com/rensanor/symbology/Symbologies$QRProperties", ref java_class_handle);
				}
			}

			static IntPtr id_ctor;
			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.QRProperties']/constructor[@name='Symbologies.QRProperties' and count(parameter)=0]"
			[Register (".ctor", "()V", "")]
			public QRProperties () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// A handle is already attached, so no new Java object is created.
				if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
					return;

				// A managed subclass is created as its own Java counterpart type rather than as
				// Symbologies$QRProperties.
				if (GetType () != typeof (QRProperties)) {
					SetHandle (
							JNIEnv.StartCreateInstance (GetType (), "()V"),
							JniHandleOwnership.TransferLocalRef);
					// Runs the Java constructor only after SetHandle has stored the new reference.
					JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
					return;
				}

				// The constructor ID is cached for later QRProperties instances.
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, class_ref, id_ctor);
			}

			/// <summary>
			/// Used to wrap a Java object that already exists, with ownership set by transfer.
			/// </summary>
			protected QRProperties (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Cached method ID of getPolarity(Context), which returns an object rather than a
			/// primitive.
			/// </summary>
			static IntPtr id_getPolarity_Landroid_content_Context_;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.QRProperties']/method[@name='getPolarity' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("getPolarity", "(Landroid/content/Context;)Lcom/rensanor/symbology/Symbologies$QRPropertiesPolarity;", "GetGetPolarity_Landroid_content_Context_Handler")]
			public virtual unsafe global::Com.Rensanor.Symbology.Symbologies.QRPropertiesPolarity GetPolarity (global::Android.Content.Context? p0)
			{
				if (id_getPolarity_Landroid_content_Context_ == IntPtr.Zero)
					id_getPolarity_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "getPolarity", "(Landroid/content/Context;)Lcom/rensanor/symbology/Symbologies$QRPropertiesPolarity;");
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (p0);

					global::Com.Rensanor.Symbology.Symbologies.QRPropertiesPolarity __ret;
					// The local reference that Java returns goes straight to GetObject with
					// TransferLocalRef, so the wrapper lookup owns that reference and releases it.
					if (((global::Java.Lang.Object) this).GetType () == ThresholdType)
						__ret = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.QRPropertiesPolarity> (JNIEnv.CallObjectMethod (((global::Java.Lang.Object) this).Handle, id_getPolarity_Landroid_content_Context_, __args), JniHandleOwnership.TransferLocalRef);
					else
						__ret = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.QRPropertiesPolarity> (JNIEnv.CallNonvirtualObjectMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getPolarity", "(Landroid/content/Context;)Lcom/rensanor/symbology/Symbologies$QRPropertiesPolarity;"), __args), JniHandleOwnership.TransferLocalRef);
					return __ret;
				} finally {
					GC.KeepAlive (p0);
				}
			}

			/// <summary>
			/// Lazily created callback delegate for getPolarity.
			/// </summary>
			static Delegate? cb_getPolarity_Landroid_content_Context_;
			static Delegate GetGetPolarity_Landroid_content_Context_Handler ()
			{
				if (cb_getPolarity_Landroid_content_Context_ == null)
					cb_getPolarity_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_GetPolarity_Landroid_content_Context_);
				return cb_getPolarity_Landroid_content_Context_;
			}

			/// <summary>
			/// Java-to-managed entry for getPolarity; the managed result goes back to Java as a new
			/// local reference made by ToLocalJniHandle.
			/// </summary>
			static IntPtr n_GetPolarity_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				Symbologies.QRProperties __this = global::Java.Lang.Object.GetObject<Symbologies.QRProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Android.Content.Context? p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.GetPolarity (p0));
				return __ret;
			}

			/// <summary>
			/// Cached method ID of QRProperties' isEnabled(Context).
			/// </summary>
			static IntPtr id_isEnabled_Landroid_content_Context_;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.QRProperties']/method[@name='isEnabled' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
			[Register ("isEnabled", "(Landroid/content/Context;)Z", "GetIsEnabled_Landroid_content_Context_Handler")]
			public virtual unsafe bool IsEnabled (global::Android.Content.Context? p0)
			{
				if (id_isEnabled_Landroid_content_Context_ == IntPtr.Zero)
					id_isEnabled_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isEnabled", "(Landroid/content/Context;)Z");
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (p0);

					bool __rm;
					// Virtual call for the exact type, non-virtual call for a managed subclass.
					if (((global::Java.Lang.Object) this).GetType () == ThresholdType)
						__rm = JNIEnv.CallBooleanMethod (((global::Java.Lang.Object) this).Handle, id_isEnabled_Landroid_content_Context_, __args);
					else
						__rm = JNIEnv.CallNonvirtualBooleanMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isEnabled", "(Landroid/content/Context;)Z"), __args);
					return __rm;
				} finally {
					GC.KeepAlive (p0);
				}
			}

			static Delegate? cb_isEnabled_Landroid_content_Context_;
			static Delegate GetIsEnabled_Landroid_content_Context_Handler ()
			{
				if (cb_isEnabled_Landroid_content_Context_ == null)
					cb_isEnabled_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_IsEnabled_Landroid_content_Context_);
				return cb_isEnabled_Landroid_content_Context_;
			}

			/// <summary>
			/// Converts the handles and returns the managed IsEnabled result to Java.
			/// </summary>
			static bool n_IsEnabled_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				Symbologies.QRProperties __this = global::Java.Lang.Object.GetObject<Symbologies.QRProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Android.Content.Context? p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				bool __ret = __this.IsEnabled (p0);
				return __ret;
			}

			/// <summary>
			/// Cache slots for the method IDs and callback delegates of QRProperties' other Java
			/// methods; each starts at zero or null and is filled on first use.
			/// </summary>
			static Delegate? cb_isMirrorDecodingEnabled_Landroid_content_Context_;
			static IntPtr id_isMirrorDecodingEnabled_Landroid_content_Context_;
			static Delegate? cb_isModel1DecodingEnabled_Landroid_content_Context_;
			static IntPtr id_isModel1DecodingEnabled_Landroid_content_Context_;
			static Delegate? cb_restoreSavedSettings_Landroid_content_Context_;
			static IntPtr id_restoreSavedSettings_Landroid_content_Context_;
			static Delegate? cb_saveProperties;
			static IntPtr id_saveProperties;
			static Delegate? cb_setDefaults_Landroid_content_Context_;
			static IntPtr id_setDefaults_Landroid_content_Context_;
			static Delegate? cb_setEnabled_Landroid_content_Context_Z;
			static IntPtr id_setEnabled_Landroid_content_Context_Z;
			static Delegate? cb_setMirrorDecodingEnabled_Landroid_content_Context_Z;
			static IntPtr id_setMirrorDecodingEnabled_Landroid_content_Context_Z;
			static Delegate? cb_setModel1DecodingEnabled_Landroid_content_Context_Z;
			static IntPtr id_setModel1DecodingEnabled_Landroid_content_Context_Z;
			static Delegate? cb_setPolarity_Landroid_content_Context_Lcom_rensanor_symbology_Symbologies_QRPropertiesPolarity_;
			static IntPtr id_setPolarity_Landroid_content_Context_Lcom_rensanor_symbology_Symbologies_QRPropertiesPolarity_;

			/// <summary>
			/// Binds non-virtual calls to Symbologies$QRProperties.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			/// <summary>
			/// An exact match against this type selects virtual Java dispatch in every QRProperties
			/// wrapper method.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return typeof (QRProperties); }
			}
		}
	}
}
