/*
 * Wraps the per-symbology settings classes nested in the Java class Symbologies, so managed code
 * can create them and call their setters. Each wrapper caches its Java class and the JNI method
 * IDs it needs in static fields, filling each one on first use. The public constructors allocate a
 * Java object through JNIEnv and bind it to the new managed wrapper. The setters pack their
 * arguments into a JValue array and call the Java method, either directly or nonvirtually,
 * depending on whether the object is a managed subclass. QRProperties also carries the reverse
 * path: when Java calls setEnabled, the call is routed to the managed override.
 */
using System;
using Android.Runtime;

namespace Com.Rensanor.Symbology {

	public sealed partial class Symbologies {

		[Register ("com/rensanor/symbology/Symbologies$NEC2of5Properties", DoNotGenerateAcw=true)]
		public partial class NEC2of5Properties : global::Java.Lang.Object, global::Com.Rensanor.Symbology.ISymbologyProperties {
			/// <summary>
			/// Static IntPtr fields hold JNI method IDs and Delegate fields hold native callbacks.
			/// All of them are shared by every instance and start at zero or null.
			/// </summary>
			static IntPtr id_setChecksumProperties_Landroid_content_Context_Lcom_rensanor_symbology_Symbologies_Symbology2of5PropertiesChecksum_;
			static Delegate cb_setDefaults_Landroid_content_Context_;
			static IntPtr id_restoreSavedSettings_Landroid_content_Context_;
			static IntPtr id_setDefaults_Landroid_content_Context_;
			static Delegate cb_setEnabled_Landroid_content_Context_Z;
			static IntPtr id_setEnabled_Landroid_content_Context_Z;
			static Delegate cb_saveProperties;
			static IntPtr id_saveProperties;
			static Delegate cb_setChecksumProperties_Landroid_content_Context_Lcom_rensanor_symbology_Symbologies_Symbology2of5PropertiesChecksum_;
			static IntPtr id_ctor;
			internal static IntPtr java_class_handle;
			internal static IntPtr class_ref {
				get { return JNIEnv.FindClass ("com/rensanor/symbology/Symbologies$NEC2of5Properties", ref java_class_handle); }
			}

			/// <summary>
			/// The setters compare GetType() with ThresholdType; only an exact match calls Java
			/// virtually, while anything else calls through ThresholdClass nonvirtually.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (NEC2of5Properties); }
			}

			/// <summary>
			/// Used when Java hands back an existing object of this class: the wrapper adopts the
			/// given reference instead of constructing a new Java object.
			/// </summary>
			protected NEC2of5Properties (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.NEC2of5Properties']/constructor[@name='Symbologies.NEC2of5Properties' and count(parameter)=0]"
			[Register (".ctor", "()V", "")]
			public unsafe NEC2of5Properties () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// A nonzero handle means this wrapper is already bound to a Java instance, so the
				// constructor stops rather than creating another.
				if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
					return;

				// A managed subclass has its own Java counterpart class, so the Java object is
				// created from the subclass type with the no-argument signature rather than from
				// class_ref.
				if (((object) this).GetType () != typeof (NEC2of5Properties)) {
					SetHandle (JNIEnv.StartCreateInstance (((object) this).GetType (), "()V"), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
					return;
				}

				// id_ctor is looked up once and reused; <init> with ()V is the JNI name and
				// descriptor of the no-argument constructor.
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				// Creation is split in two. StartCreateInstance allocates the object, and
				// SetHandle binds it to this wrapper and takes over the local reference. Only then
				// does FinishCreateInstance run the Java constructor.
				SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, class_ref, id_ctor);
			}
		}

		[Register ("com/rensanor/symbology/Symbologies$UPCAProperties", DoNotGenerateAcw=true)]
		public partial class UPCAProperties : global::Java.Lang.Object, global::Com.Rensanor.Symbology.ISymbologyProperties {
			/// <summary>
			/// The same ID and callback cache pattern, named after each Java method and its
			/// parameter types; for example, _Landroid_content_Context_Z marks a Context followed
			/// by a boolean.
			/// </summary>
			static IntPtr id_isStripUPCASystemNumberDigitEnabled_Landroid_content_Context_;
			static Delegate cb_isSupplemental2DigitDecodingEnabled_Landroid_content_Context_;
			static IntPtr id_isSupplemental2DigitDecodingEnabled_Landroid_content_Context_;
			static Delegate cb_isSupplemental5DigitDecodingEnabled_Landroid_content_Context_;
			static IntPtr id_isSupplemental5DigitDecodingEnabled_Landroid_content_Context_;
			static Delegate cb_restoreSavedSettings_Landroid_content_Context_;
			static IntPtr id_restoreSavedSettings_Landroid_content_Context_;
			static IntPtr id_isRequireSupplemental_Landroid_content_Context_;
			static Delegate cb_saveProperties;
			static IntPtr id_saveProperties;
			static Delegate cb_setAddSpaceEnabled_Landroid_content_Context_Z;
			static IntPtr id_setAddSpaceEnabled_Landroid_content_Context_Z;
			static Delegate cb_setConvertToEAN13Enabled_Landroid_content_Context_Z;
			static IntPtr id_setConvertToEAN13Enabled_Landroid_content_Context_Z;
			static Delegate cb_setDefaults_Landroid_content_Context_;
			static IntPtr id_setDefaults_Landroid_content_Context_;
			static Delegate cb_setEnabled_Landroid_content_Context_Z;
			static IntPtr id_setEnabled_Landroid_content_Context_Z;
			static Delegate cb_setRequireSupplemental_Landroid_content_Context_Z;
			static IntPtr id_setRequireSupplemental_Landroid_content_Context_Z;
			static Delegate cb_setStripCheckDigitEnabled_Landroid_content_Context_Z;
			static IntPtr id_setStripCheckDigitEnabled_Landroid_content_Context_Z;
			static Delegate cb_setStripUPCASystemNumberDigitEnabled_Landroid_content_Context_Z;
			static Delegate cb_isStripCheckDigitEnabled_Landroid_content_Context_;
			static IntPtr id_isStripCheckDigitEnabled_Landroid_content_Context_;
			static Delegate cb_isStripUPCASystemNumberDigitEnabled_Landroid_content_Context_;
			static IntPtr id_ctor;
			internal static IntPtr java_class_handle;
			internal static IntPtr class_ref {
				get { return JNIEnv.FindClass ("com/rensanor/symbology/Symbologies$UPCAProperties", ref java_class_handle); }
			}

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (UPCAProperties); }
			}

			protected UPCAProperties (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCAProperties']/constructor[@name='Symbologies.UPCAProperties' and count(parameter)=0]"
			[Register (".ctor", "()V", "")]
			public unsafe UPCAProperties () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// Same three cases as the NEC2of5Properties constructor: already bound, managed
				// subclass, or a plain instance built from the cached no-argument constructor.
				if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
					return;

				if (((object) this).GetType () != typeof (UPCAProperties)) {
					SetHandle (JNIEnv.StartCreateInstance (((object) this).GetType (), "()V"), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
					return;
				}

				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, class_ref, id_ctor);
			}

			/// <summary>
			/// Declared beside its method and filled the first time
			/// SetStripUPCASystemNumberDigitEnabled runs.
			/// </summary>
			static IntPtr id_setStripUPCASystemNumberDigitEnabled_Landroid_content_Context_Z;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCAProperties']/method[@name='setStripUPCASystemNumberDigitEnabled' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
			[Register ("setStripUPCASystemNumberDigitEnabled", "(Landroid/content/Context;Z)V", "GetSetStripUPCASystemNumberDigitEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetStripUPCASystemNumberDigitEnabled (global::Android.Content.Context p0, bool p1)
			{
				// Resolves the Java method ID once, against class_ref, and caches it for every
				// later call from any instance.
				if (id_setStripUPCASystemNumberDigitEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setStripUPCASystemNumberDigitEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setStripUPCASystemNumberDigitEnabled", "(Landroid/content/Context;Z)V");
				// stackalloc keeps the two JValue arguments on the stack for the call; p0 becomes
				// a JNI object reference and p1 a jboolean.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (p1);
				// When this object is exactly UPCAProperties, the call goes through normal Java
				// dispatch. For a managed subclass it is made nonvirtual against ThresholdClass,
				// so the Java UPCAProperties implementation runs. A virtual call there could land
				// back in the subclass's override and loop.
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_setStripUPCASystemNumberDigitEnabled_Landroid_content_Context_Z, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setStripUPCASystemNumberDigitEnabled", "(Landroid/content/Context;Z)V"), __args);
				// Keeps the Context wrapper from being collected, and its JNI reference released,
				// before the Java call has finished with it.
				global::System.GC.KeepAlive (p0);
			}
		}

		public partial class UPCEProperties : global::Java.Lang.Object, global::Com.Rensanor.Symbology.ISymbologyProperties {
			static Delegate cb_isSupplemental2DigitDecodingEnabled_Landroid_content_Context_;
			static IntPtr id_isSupplemental2DigitDecodingEnabled_Landroid_content_Context_;
			static Delegate cb_isSupplemental5DigitDecodingEnabled_Landroid_content_Context_;
			static IntPtr id_isSupplemental5DigitDecodingEnabled_Landroid_content_Context_;
			static Delegate cb_restoreSavedSettings_Landroid_content_Context_;
			static IntPtr id_isStripCheckDigitEnabled_Landroid_content_Context_;
			static IntPtr id_restoreSavedSettings_Landroid_content_Context_;
			static Delegate cb_saveProperties;
			static IntPtr id_saveProperties;
			static Delegate cb_setAddSpaceEnabled_Landroid_content_Context_Z;
			static IntPtr id_setAddSpaceEnabled_Landroid_content_Context_Z;
			static Delegate cb_setDefaults_Landroid_content_Context_;
			static IntPtr id_setDefaults_Landroid_content_Context_;
			static Delegate cb_setEnabled_Landroid_content_Context_Z;
			static IntPtr id_setEnabled_Landroid_content_Context_Z;
			static Delegate cb_setExpansionEnabled_Landroid_content_Context_Z;
			static IntPtr id_setExpansionEnabled_Landroid_content_Context_Z;
			static Delegate cb_setRequireSupplemental_Landroid_content_Context_Z;
			static IntPtr id_setRequireSupplemental_Landroid_content_Context_Z;
			static Delegate cb_setStripCheckDigitEnabled_Landroid_content_Context_Z;
			static IntPtr id_setStripCheckDigitEnabled_Landroid_content_Context_Z;
			static Delegate cb_setStripUPCESystemNumberDigitEnabled_Landroid_content_Context_Z;
			static Delegate cb_isStripUPCESystemNumberDigitEnabled_Landroid_content_Context_;
			static IntPtr id_setStripUPCESystemNumberDigitEnabled_Landroid_content_Context_Z;
			static Delegate cb_setSupplemental2DigitDecodingEnabled_Landroid_content_Context_Z;
			static IntPtr id_isStripUPCESystemNumberDigitEnabled_Landroid_content_Context_;
			static IntPtr id_ctor;
			internal static IntPtr java_class_handle;
			internal static IntPtr class_ref {
				get { return JNIEnv.FindClass ("com/rensanor/symbology/Symbologies$UPCEProperties", ref java_class_handle); }
			}

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (UPCEProperties); }
			}

			protected UPCEProperties (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCEProperties']/constructor[@name='Symbologies.UPCEProperties' and count(parameter)=0]"
			[Register (".ctor", "()V", "")]
			public unsafe UPCEProperties () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
					return;

				// typeof(UPCEProperties) decides the subclass case here; ThresholdType names the
				// same type in this class.
				if (((object) this).GetType () != typeof (UPCEProperties)) {
					SetHandle (JNIEnv.StartCreateInstance (((object) this).GetType (), "()V"), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
					return;
				}

				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, class_ref, id_ctor);
			}

			/// <summary>
			/// Example: the first SetSupplemental2DigitDecodingEnabled call on any UPCEProperties
			/// fills this ID, and every later call on any instance reuses it.
			/// </summary>
			static IntPtr id_setSupplemental2DigitDecodingEnabled_Landroid_content_Context_Z;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.UPCEProperties']/method[@name='setSupplemental2DigitDecodingEnabled' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
			[Register ("setSupplemental2DigitDecodingEnabled", "(Landroid/content/Context;Z)V", "GetSetSupplemental2DigitDecodingEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetSupplemental2DigitDecodingEnabled (global::Android.Content.Context p0, bool p1)
			{
				if (id_setSupplemental2DigitDecodingEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setSupplemental2DigitDecodingEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setSupplemental2DigitDecodingEnabled", "(Landroid/content/Context;Z)V");
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (p1);
				// Only the direct-instance branch uses the cached ID; the subclass branch calls
				// GetMethodID on ThresholdClass on every call.
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_setSupplemental2DigitDecodingEnabled_Landroid_content_Context_Z, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setSupplemental2DigitDecodingEnabled", "(Landroid/content/Context;Z)V"), __args);
				// Example: for a call with context c and true, c stays reachable until this point
				// even if the caller drops its own reference during the call.
				global::System.GC.KeepAlive (p0);
			}
		}

		[Register ("com/rensanor/symbology/Symbologies$USPSIntelligentMailProperties", DoNotGenerateAcw=true)]
		public partial class USPSIntelligentMailProperties : global::Java.Lang.Object, global::Com.Rensanor.Symbology.ISymbologyProperties {
			static IntPtr id_setEnabled_Landroid_content_Context_Z;
			static IntPtr id_ctor;
			internal static IntPtr java_class_handle;
			internal static IntPtr class_ref {
				get { return JNIEnv.FindClass ("com/rensanor/symbology/Symbologies$USPSIntelligentMailProperties", ref java_class_handle); }
			}

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (USPSIntelligentMailProperties); }
			}

			protected USPSIntelligentMailProperties (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.USPSIntelligentMailProperties']/constructor[@name='Symbologies.USPSIntelligentMailProperties' and count(parameter)=0]"
			[Register (".ctor", "()V", "")]
			public unsafe USPSIntelligentMailProperties () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
					return;

				// Example: for a managed class deriving from this one, GetType() differs from
				// typeof(USPSIntelligentMailProperties). The Java object therefore comes from the
				// subclass's Java type, and id_ctor is not filled on this path.
				if (((object) this).GetType () != typeof (USPSIntelligentMailProperties)) {
					SetHandle (JNIEnv.StartCreateInstance (((object) this).GetType (), "()V"), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
					return;
				}

				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, class_ref, id_ctor);
			}
		}

		public partial class QRProperties {
#pragma warning disable 0169
			/// <summary>
			/// Handed to the runtime, through the connector name in SetEnabled's Register
			/// attribute, when a managed subclass's Java counterpart is registered. The delegate is
			/// built once and kept in a static field so it stays referenced.
			/// </summary>
			static Delegate GetSetEnabled_Landroid_content_Context_ZHandler ()
			{
				// CreateDelegate wraps n_SetEnabled so that an exception thrown by the managed
				// override is caught at the JNI boundary instead of unwinding into Java.
				if (cb_setEnabled_Landroid_content_Context_Z == null)
					cb_setEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLZ_V) n_SetEnabled_Landroid_content_Context_Z);
				return cb_setEnabled_Landroid_content_Context_Z;
			}

			/// <summary>
			/// Entry point for a call from Java: jnienv and native__this identify the calling
			/// thread's environment and the Java object, and native_p0 is the Context reference.
			/// </summary>
			static void n_SetEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
			{
				// Finds the managed wrapper bound to the Java object; DoNotTransfer leaves the
				// local reference with the JNI caller.
				global::Com.Rensanor.Symbology.Symbologies.QRProperties __this = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Symbology.Symbologies.QRProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// The Context reference is wrapped the same way, without taking ownership of it.
				global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
				// Calls the virtual method, so a managed override runs; its base call then reaches
				// Java nonvirtually through the type check in SetEnabled.
				__this.SetEnabled (p0, p1);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.QRProperties']/method[@name='setEnabled' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
			[Register ("setEnabled", "(Landroid/content/Context;Z)V", "GetSetEnabled_Landroid_content_Context_ZHandler")]
			public virtual unsafe void SetEnabled (global::Android.Content.Context p0, bool p1)
			{
				if (id_setEnabled_Landroid_content_Context_Z == IntPtr.Zero)
					id_setEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setEnabled", "(Landroid/content/Context;Z)V");
				JValue* __args = stackalloc JValue [2];
				// p1 becomes a jboolean; JValue has constructors for each JNI primitive and for
				// object wrappers.
				__args [0] = new JValue (p0);
				__args [1] = new JValue (p1);
				// Same dispatch rule as the other setters: a direct QRProperties instance calls
				// setEnabled virtually, while a subclass calls the Java base implementation
				// nonvirtually.
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_setEnabled_Landroid_content_Context_Z, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setEnabled", "(Landroid/content/Context;Z)V"), __args);
				global::System.GC.KeepAlive (p0);
			}
		}
	}
}
