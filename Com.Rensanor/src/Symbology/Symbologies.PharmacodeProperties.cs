/*
 * Wraps a Java PharmacodeProperties object, nested in Symbologies, so that managed code can work
 * with it. Managed code can read and write its reverseDecodingEnabled field directly. It can also
 * call the object's Java methods: getters and setters for enabled state, bar counts and value
 * bounds, plus restore, save and default operations, most of which take an Android Context. Each
 * wrapped method resolves and caches a JNI method ID against class_ref, packs any arguments into a
 * stack-allocated JValue array and calls into the Java object behind Handle. Each method also has
 * a static handler getter and an n_ callback, so that Java calls on the peer of a managed subclass
 * reach that subclass's overrides. A constructor must have bound Handle to a Java object before
 * any member is used.
 */
using System;
using Android.Runtime;

namespace Com.Rensanor.Symbology
{
    public sealed partial class Symbologies : global::Java.Lang.Object
    {
        public partial class PharmacodeProperties : global::Java.Lang.Object, global::Com.Rensanor.Symbology.ISymbologyProperties
        {
            // Metadata.xml XPath field reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies']/class[@name='PharmacodeProperties']/field[@name='reverseDecodingEnabled']"
            [Register("reverseDecodingEnabled")]
            public bool ReverseDecodingEnabled
            {
                // Reads the Java boolean field of this object, resolving the field ID only the
                // first time; "Z" is the JNI type descriptor for boolean.
                get
                {
                    // A zero ID means the field has not been looked up yet. The ID is resolved
                    // against the class rather than an instance, so one lookup serves every
                    // instance.
                    if (reverseDecodingEnabled_jfieldId == IntPtr.Zero)
                        reverseDecodingEnabled_jfieldId = JNIEnv.GetFieldID (class_ref, "reverseDecodingEnabled", "Z");

                    // Reads the field straight from the Java object with no Java method in
                    // between, which is why, unlike IsReverseDecodingEnabled, this path needs no
                    // Context.
                    return JNIEnv.GetBooleanField (Handle, reverseDecodingEnabled_jfieldId);
                }
                // Shares the cached field ID with the getter, so whichever accessor runs first
                // performs the lookup.
                set
                {
                    if  (reverseDecodingEnabled_jfieldId == IntPtr.Zero)
                        reverseDecodingEnabled_jfieldId = JNIEnv.GetFieldID (class_ref, "reverseDecodingEnabled", "Z");
                    // Writes the value into the Java field of the object behind Handle. It runs no
                    // Java setter, so any side effects a Java method might add are bypassed.
                    JNIEnv.SetField (Handle, reverseDecodingEnabled_jfieldId, value);
                }
            }

            /// <summary>
            /// FindClass stores the class handle in java_class_handle the first time and returns
            /// the stored handle afterwards, so the lookup runs once even though every member reads
            /// this property. The name uses slashes and a dollar sign for the nested class, as JNI
            /// expects.
            /// </summary>
            internal static IntPtr class_ref => JNIEnv.FindClass ("com/rensanor/symbology/Symbologies$PharmacodeProperties", ref java_class_handle);

            /// <summary>
            /// The methods below compare against ThresholdType to decide whether this instance is
            /// exactly PharmacodeProperties or a managed subclass. In the subclass case they use
            /// this class handle for non-virtual calls.
            /// </summary>
            protected override IntPtr ThresholdClass => class_ref;

            /// <summary>
            /// Compared with GetType() in every wrapped method; a mismatch means a managed subclass
            /// is making the call.
            /// </summary>
            protected override global::System.Type ThresholdType => typeof (PharmacodeProperties);

            /// <summary>
            /// Wraps a Java object that already exists instead of creating one. The transfer value
            /// says whether the wrapper takes over the incoming reference or leaves it with the
            /// caller.
            /// </summary>
            protected PharmacodeProperties (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { }

            // Metadata.xml XPath constructor reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies']/class[@name='PharmacodeProperties']/constructor[@name='Symbologies.PharmacodeProperties' and count(parameter)=0]"
            [Register (".ctor", "()V", "")]
            public unsafe PharmacodeProperties () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
            {
                // Handle is already set when a Java object already backs this wrapper. In that
                // case returning here keeps a second Java object from being created.
                if (Handle != IntPtr.Zero)
                    return;

                // This try has an empty finally; the creation steps inside follow one of two
                // paths, chosen by the runtime type.
                try {

                    // For a managed subclass, the Java object must be an instance of that
                    // subclass's own Java peer class, found from GetType(). Only then are its
                    // overridden methods wired to the registered n_ callbacks; creating the base
                    // Java class would never call them.
                    if (GetType () != typeof (PharmacodeProperties)) {
                        // StartCreateInstance allocates the Java object. SetHandle binds it to
                        // this wrapper before the Java constructor runs, so any callback made
                        // during construction finds this managed instance.
                        SetHandle (
                            JNIEnv.StartCreateInstance (GetType (), "()V"),
                            JniHandleOwnership.TransferLocalRef);
                        // Runs the no-argument Java constructor, "()V", on the object allocated
                        // above, completing the two-step creation.
                        JNIEnv.FinishCreateInstance (Handle, "()V");
                        // Returning here skips the exact-type path below, so exactly one Java
                        // object is made.
                        return;
                    }

                    // Exact-type path: the constructor ID is cached like the other method IDs;
                    // "<init>" is the JNI name for a constructor.
                    if (id_ctor == IntPtr.Zero)
                        id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
                    // TransferLocalRef hands the local reference from StartCreateInstance to the
                    // wrapper, which keeps its own reference and releases the local one.
                    SetHandle (
                        JNIEnv.StartCreateInstance (class_ref, id_ctor),
                        JniHandleOwnership.TransferLocalRef);
                    // Completes construction with the cached constructor ID against class_ref,
                    // matching the allocation done just above.
                    JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
                } finally {
                }
            }


#pragma warning disable 0169
            /// <summary>
            /// Returns the callback for getMaximumBars, which the runtime uses to register native
            /// methods for a subclass's Java peer; this getter is named as the third argument of
            /// the Register attribute on GetMaximumBars.
            /// </summary>
            static Delegate GetGetMaximumBars_Landroid_content_Context_Handler ()
            {
                // CreateDelegate wraps the n_ method so a managed exception is handled at the JNI
                // boundary. The result is cached in a static so only one wrapper is made and it
                // stays reachable while Java may call it.
                if (cb_getMaximumBars_Landroid_content_Context_ == null)
                    cb_getMaximumBars_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_GetMaximumBars_Landroid_content_Context_);
                // Later registrations get the same delegate instance.
                return cb_getMaximumBars_Landroid_content_Context_;
            }

            /// <summary>
            /// Entry point when Java calls getMaximumBars on a subclass peer. native__this is the
            /// Java object and native_p0 is the Context argument, both as raw JNI references.
            /// </summary>
            static int n_GetMaximumBars_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
            {
                // Finds or creates the managed wrapper for the Java object. DoNotTransfer leaves
                // the reference owned by the JNI frame, which releases it when the call returns.
                var __this = global::Java.Lang.Object.GetObject<Com.Rensanor.Symbology.Symbologies.PharmacodeProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
                // Wraps the incoming Context the same way, so managed code receives an
                // Android.Content.Context instead of a raw handle.
                var p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer)!;
                // Virtual dispatch reaches the subclass override. If that override calls
                // base.GetMaximumBars, the base method takes its non-virtual branch, so control
                // does not bounce back here in a loop.
                int __ret = __this.GetMaximumBars (p0);
                // The int goes back to Java as the jint result of the native method.
                return __ret;
            }
#pragma warning restore 0169

            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies']/class[@name='PharmacodeProperties']/method[@name='getMaximumBars' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
            [Register ("getMaximumBars", "(Landroid/content/Context;)I", "GetGetMaximumBars_Landroid_content_Context_Handler")]
            public virtual unsafe int GetMaximumBars (global::Android.Content.Context? p0)
            {
                // The method ID is resolved once from the name and the descriptor
                // "(Landroid/content/Context;)I", which means it takes one Context and returns
                // int, and then kept for later calls.
                if (id_getMaximumBars_Landroid_content_Context_ == IntPtr.Zero)
                    id_getMaximumBars_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "getMaximumBars", "(Landroid/content/Context;)I");
                // The finally block exists for the KeepAlive below, which must run even if the
                // Java call throws.
                try {
                    // One JValue, the single argument, is reserved on the stack. It is freed when
                    // the method returns, so no heap allocation happens per call.
                    JValue* __args = stackalloc JValue [1];
                    // The JValue holds the JNI handle of the managed Context wrapper, which is
                    // what Java receives as its argument.
                    __args [0] = new JValue (p0);
                    int __ret;
                    // With a plain instance, a virtual call lets Java choose the implementation.
                    // With a managed subclass calling base.GetMaximumBars(ctx), a virtual call
                    // would land on the subclass peer's override and call back into the same
                    // managed override without end. The non-virtual call on ThresholdClass runs
                    // the Java implementation of this class instead. That branch resolves its
                    // method ID on each call.
                    if (GetType () == ThresholdType)
                        __ret = JNIEnv.CallIntMethod (Handle, id_getMaximumBars_Landroid_content_Context_, __args);
                    else
                        __ret = JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getMaximumBars", "(Landroid/content/Context;)I"), __args);
                    // Returns the value Java produced, unchanged.
                    return __ret;
                } finally {
                    // Keeps the Context wrapper reachable until the Java call finishes; otherwise
                    // it could be collected, releasing the handle Java is using mid-call.
                    GC.KeepAlive (p0);
                }
            }

#pragma warning disable 0169
            /// <summary>
            /// Handler getter for getMaximumValue, with the same caching and registration role as
            /// the getMaximumBars handler.
            /// </summary>
            static Delegate GetGetMaximumValue_Landroid_content_Context_Handler ()
            {
                // The delegate is built on first request only and then stored in its static field.
                if (cb_getMaximumValue_Landroid_content_Context_ == null)
                    cb_getMaximumValue_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_GetMaximumValue_Landroid_content_Context_);
                return cb_getMaximumValue_Landroid_content_Context_;
            }

            /// <summary>
            /// Java-to-managed path for getMaximumValue. It wraps both references without taking
            /// ownership and then calls the virtual method.
            /// </summary>
            static int n_GetMaximumValue_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
            {
                var __this = global::Java.Lang.Object.GetObject<Com.Rensanor.Symbology.Symbologies.PharmacodeProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
                var p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer)!;
                // Reaches an override of GetMaximumValue if a managed subclass defines one.
                int __ret = __this.GetMaximumValue (p0);
                return __ret;
            }
#pragma warning restore 0169

            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies']/class[@name='PharmacodeProperties']/method[@name='getMaximumValue' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
            [Register ("getMaximumValue", "(Landroid/content/Context;)I", "GetGetMaximumValue_Landroid_content_Context_Handler")]
            public virtual unsafe int GetMaximumValue (global::Android.Content.Context? p0)
            {
                // The same descriptor shape as GetMaximumBars: one Context in, int out.
                if (id_getMaximumValue_Landroid_content_Context_ == IntPtr.Zero)
                    id_getMaximumValue_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "getMaximumValue", "(Landroid/content/Context;)I");
                try {
                    // A single stack slot holds the Context argument.
                    JValue* __args = stackalloc JValue [1];
                    __args [0] = new JValue (p0);
                    int __ret;
                    // The non-virtual branch runs when a managed subclass calls through to this
                    // base implementation.
                    if (GetType () == ThresholdType)
                        __ret = JNIEnv.CallIntMethod (Handle, id_getMaximumValue_Landroid_content_Context_, __args);
                    else
                        __ret = JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getMaximumValue", "(Landroid/content/Context;)I"), __args);
                    return __ret;
                } finally {
                    // Holds the Context alive across the JNI call, as in the other Context-taking
                    // wrappers.
                    GC.KeepAlive (p0);
                }
            }

#pragma warning disable 0169
            /// <summary>
            /// Supplies the registered callback for getMinimumBars. Building it lazily means an app
            /// that never subclasses this type never pays for it.
            /// </summary>
            static Delegate GetGetMinimumBars_Landroid_content_Context_Handler ()
            {
                if (cb_getMinimumBars_Landroid_content_Context_ == null)
                    cb_getMinimumBars_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_GetMinimumBars_Landroid_content_Context_);
                return cb_getMinimumBars_Landroid_content_Context_;
            }

            /// <summary>
            /// Java calls on a subclass peer's getMinimumBars arrive here and are routed to the
            /// managed virtual method.
            /// </summary>
            static int n_GetMinimumBars_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
            {
                var __this = global::Java.Lang.Object.GetObject<Com.Rensanor.Symbology.Symbologies.PharmacodeProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
                var p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer)!;
                // The managed override, or this class's own wrapper, produces the int returned to
                // Java.
                int __ret = __this.GetMinimumBars (p0);
                return __ret;
            }
#pragma warning restore 0169

            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies']/class[@name='PharmacodeProperties']/method[@name='getMinimumBars' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
            [Register ("getMinimumBars", "(Landroid/content/Context;)I", "GetGetMinimumBars_Landroid_content_Context_Handler")]
            public virtual unsafe int GetMinimumBars (global::Android.Content.Context? p0)
            {
                // Resolves getMinimumBars once. A wrong name or descriptor would make the lookup
                // fail at run time, not at build time.
                if (id_getMinimumBars_Landroid_content_Context_ == IntPtr.Zero)
                    id_getMinimumBars_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "getMinimumBars", "(Landroid/content/Context;)I");
                try {
                    // The argument array is sized to the one Context parameter.
                    JValue* __args = stackalloc JValue [1];
                    __args [0] = new JValue (p0);
                    int __ret;
                    // An exact type uses a virtual call; a subclass uses a non-virtual call on
                    // ThresholdClass to avoid recursing into its own override.
                    if (GetType () == ThresholdType)
                        __ret = JNIEnv.CallIntMethod (Handle, id_getMinimumBars_Landroid_content_Context_, __args);
                    else
                        __ret = JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getMinimumBars", "(Landroid/content/Context;)I"), __args);
                    return __ret;
                } finally {
                    // Keeps the Context wrapper alive until the call returns.
                    GC.KeepAlive (p0);
                }
            }

#pragma warning disable 0169
            /// <summary>
            /// Handler getter for getMinimumValue, cached in its own static delegate field.
            /// </summary>
            static Delegate GetGetMinimumValue_Landroid_content_Context_Handler ()
            {
                if (cb_getMinimumValue_Landroid_content_Context_ == null)
                    cb_getMinimumValue_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_GetMinimumValue_Landroid_content_Context_);
                return cb_getMinimumValue_Landroid_content_Context_;
            }

            /// <summary>
            /// Callback from Java for getMinimumValue. It converts the raw handles to managed
            /// wrappers before dispatching.
            /// </summary>
            static int n_GetMinimumValue_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
            {
                var __this = global::Java.Lang.Object.GetObject<Com.Rensanor.Symbology.Symbologies.PharmacodeProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
                var p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer)!;
                // Virtual call, so a subclass override supplies the result Java sees.
                int __ret = __this.GetMinimumValue (p0);
                return __ret;
            }
#pragma warning restore 0169

            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies']/class[@name='PharmacodeProperties']/method[@name='getMinimumValue' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
            [Register ("getMinimumValue", "(Landroid/content/Context;)I", "GetGetMinimumValue_Landroid_content_Context_Handler")]
            public virtual unsafe int GetMinimumValue (global::Android.Content.Context? p0)
            {
                if (id_getMinimumValue_Landroid_content_Context_ == IntPtr.Zero)
                    id_getMinimumValue_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "getMinimumValue", "(Landroid/content/Context;)I");
                try {
                    JValue* __args = stackalloc JValue [1];
                    __args [0] = new JValue (p0);
                    int __ret;
                    // The type check picks between the virtual and non-virtual JNI calls on each
                    // invocation, because one wrapper class serves both plain and subclassed
                    // instances.
                    if (GetType () == ThresholdType)
                        __ret = JNIEnv.CallIntMethod (Handle, id_getMinimumValue_Landroid_content_Context_, __args);
                    else
                        __ret = JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getMinimumValue", "(Landroid/content/Context;)I"), __args);
                    return __ret;
                } finally {
                    // Guards the Context against collection during the call.
                    GC.KeepAlive (p0);
                }
            }

#pragma warning disable 0169
            /// <summary>
            /// Handler getter for isEnabled. It uses a boolean-returning delegate type, since the
            /// Java method returns boolean.
            /// </summary>
            static Delegate GetIsEnabled_Landroid_content_Context_Handler ()
            {
                if (cb_isEnabled_Landroid_content_Context_ == null)
                    cb_isEnabled_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_IsEnabled_Landroid_content_Context_);
                return cb_isEnabled_Landroid_content_Context_;
            }

            /// <summary>
            /// Java-to-managed entry for isEnabled; the bool result is passed back to Java as a
            /// jboolean.
            /// </summary>
            static bool n_IsEnabled_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
            {
                var __this = global::Java.Lang.Object.GetObject<Com.Rensanor.Symbology.Symbologies.PharmacodeProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
                var p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer)!;
                // Dispatches to IsEnabled, or to its override in a subclass.
                bool __ret = __this.IsEnabled (p0);
                return __ret;
            }
#pragma warning restore 0169

            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies']/class[@name='PharmacodeProperties']/method[@name='isEnabled' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
            [Register ("isEnabled", "(Landroid/content/Context;)Z", "GetIsEnabled_Landroid_content_Context_Handler")]
            public virtual unsafe bool IsEnabled (global::Android.Content.Context? p0)
            {
                // The descriptor ends in Z, so the boolean-returning JNI call functions are used
                // below instead of the int ones.
                if (id_isEnabled_Landroid_content_Context_ == IntPtr.Zero)
                    id_isEnabled_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isEnabled", "(Landroid/content/Context;)Z");
                try {
                    JValue* __args = stackalloc JValue [1];
                    __args [0] = new JValue (p0);
                    bool __ret;
                    // CallBooleanMethod and CallNonvirtualBooleanMethod mirror the int pair above
                    // and follow the same subclass rule.
                    if (GetType () == ThresholdType)
                        __ret = JNIEnv.CallBooleanMethod (Handle, id_isEnabled_Landroid_content_Context_, __args);
                    else
                        __ret = JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isEnabled", "(Landroid/content/Context;)Z"), __args);
                    return __ret;
                } finally {
                    // Context kept alive until Java returns.
                    GC.KeepAlive (p0);
                }
            }

#pragma warning disable 0169
            /// <summary>
            /// Handler getter for isReverseDecodingEnabled, cached after the first request.
            /// </summary>
            static Delegate GetIsReverseDecodingEnabled_Landroid_content_Context_Handler ()
            {
                if (cb_isReverseDecodingEnabled_Landroid_content_Context_ == null)
                    cb_isReverseDecodingEnabled_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_IsReverseDecodingEnabled_Landroid_content_Context_);
                return cb_isReverseDecodingEnabled_Landroid_content_Context_;
            }

            /// <summary>
            /// Routes a Java call of isReverseDecodingEnabled on a subclass peer into managed code.
            /// </summary>
            static bool n_IsReverseDecodingEnabled_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
            {
                var __this = global::Java.Lang.Object.GetObject<Com.Rensanor.Symbology.Symbologies.PharmacodeProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
                var p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer)!;
                // Calls the virtual method, so an override can replace the Java result.
                bool __ret = __this.IsReverseDecodingEnabled (p0);
                return __ret;
            }
#pragma warning restore 0169

            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies']/class[@name='PharmacodeProperties']/method[@name='isReverseDecodingEnabled' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
            [Register ("isReverseDecodingEnabled", "(Landroid/content/Context;)Z", "GetIsReverseDecodingEnabled_Landroid_content_Context_Handler")]
            public virtual unsafe bool IsReverseDecodingEnabled (global::Android.Content.Context? p0)
            {
                // This calls a Java method that takes a Context, a separate path from the
                // ReverseDecodingEnabled property, which reads the field directly.
                if (id_isReverseDecodingEnabled_Landroid_content_Context_ == IntPtr.Zero)
                    id_isReverseDecodingEnabled_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isReverseDecodingEnabled", "(Landroid/content/Context;)Z");
                try {
                    JValue* __args = stackalloc JValue [1];
                    __args [0] = new JValue (p0);
                    bool __ret;
                    // The same threshold check as the other wrappers decides virtual versus
                    // non-virtual dispatch.
                    if (GetType () == ThresholdType)
                        __ret = JNIEnv.CallBooleanMethod (Handle, id_isReverseDecodingEnabled_Landroid_content_Context_, __args);
                    else
                        __ret = JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isReverseDecodingEnabled", "(Landroid/content/Context;)Z"), __args);
                    return __ret;
                } finally {
                    // Keeps the Context argument alive through the call.
                    GC.KeepAlive (p0);
                }
            }

#pragma warning disable 0169
            /// <summary>
            /// Handler getter for restoreSavedSettings. It uses a void-returning delegate type
            /// because the Java method returns nothing.
            /// </summary>
            static Delegate GetRestoreSavedSettings_Landroid_content_Context_Handler ()
            {
                if (cb_restoreSavedSettings_Landroid_content_Context_ == null)
                    cb_restoreSavedSettings_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_RestoreSavedSettings_Landroid_content_Context_);
                return cb_restoreSavedSettings_Landroid_content_Context_;
            }

            /// <summary>
            /// Void callback: it converts the handles and calls RestoreSavedSettings with no value
            /// to pass back to Java.
            /// </summary>
            static void n_RestoreSavedSettings_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
            {
                var __this = global::Java.Lang.Object.GetObject<Com.Rensanor.Symbology.Symbologies.PharmacodeProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
                var p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer)!;
                // An override in a managed subclass runs here when Java calls restoreSavedSettings
                // on its peer.
                __this.RestoreSavedSettings (p0);
            }
#pragma warning restore 0169

            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies']/class[@name='PharmacodeProperties']/method[@name='restoreSavedSettings' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
            [Register ("restoreSavedSettings", "(Landroid/content/Context;)V", "GetRestoreSavedSettings_Landroid_content_Context_Handler")]
            public virtual unsafe void RestoreSavedSettings (global::Android.Content.Context? p0)
            {
                // The descriptor ends in V, so the void JNI call functions are used and no result
                // is read.
                if (id_restoreSavedSettings_Landroid_content_Context_ == IntPtr.Zero)
                    id_restoreSavedSettings_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "restoreSavedSettings", "(Landroid/content/Context;)V");
                try {
                    JValue* __args = stackalloc JValue [1];
                    __args [0] = new JValue (p0);
                    // The non-virtual path runs the Java implementation of this class when a
                    // subclass calls base.RestoreSavedSettings.
                    if (GetType () == ThresholdType)
                        JNIEnv.CallVoidMethod  (Handle, id_restoreSavedSettings_Landroid_content_Context_, __args);
                    else
                        JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "restoreSavedSettings", "(Landroid/content/Context;)V"), __args);
                } finally {
                    // Keeps the Context wrapper alive until the void call completes.
                    GC.KeepAlive (p0);
                }
            }

#pragma warning disable 0169
            /// <summary>
            /// Handler getter for saveProperties. It is the only one here whose delegate takes no
            /// argument beyond the JNI environment and the object.
            /// </summary>
            static Delegate GetSavePropertiesHandler ()
            {
                if (cb_saveProperties == null)
                    cb_saveProperties = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_SaveProperties);
                return cb_saveProperties;
            }

            /// <summary>
            /// Only the object reference needs wrapping, because saveProperties takes no arguments.
            /// </summary>
            static void n_SaveProperties (IntPtr jnienv, IntPtr native__this)
            {
                var __this = global::Java.Lang.Object.GetObject<Com.Rensanor.Symbology.Symbologies.PharmacodeProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
                // Dispatches to SaveProperties or to an override of it.
                __this.SaveProperties ();
            }
#pragma warning restore 0169

            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies']/class[@name='PharmacodeProperties']/method[@name='saveProperties' and count(parameter)=0]"
            [Register ("saveProperties", "()V", "GetSavePropertiesHandler")]
            public virtual unsafe void SaveProperties ()
            {
                // The method ID is looked up with descriptor "()V": no parameters and no result.
                if (id_saveProperties == IntPtr.Zero)
                    id_saveProperties = JNIEnv.GetMethodID (class_ref, "saveProperties", "()V");
                try {
                    // There are no arguments, so no JValue array is allocated and no KeepAlive is
                    // needed; the call passes only the handle and the method ID.
                    if (GetType () == ThresholdType)
                        JNIEnv.CallVoidMethod  (Handle, id_saveProperties);
                    else
                        JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "saveProperties", "()V"));
                } finally {
                }
            }

#pragma warning disable 0169
            /// <summary>
            /// Handler getter for setDefaults, built lazily and cached.
            /// </summary>
            static Delegate GetSetDefaults_Landroid_content_Context_Handler ()
            {
                if (cb_setDefaults_Landroid_content_Context_ == null)
                    cb_setDefaults_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetDefaults_Landroid_content_Context_);
                return cb_setDefaults_Landroid_content_Context_;
            }

            /// <summary>
            /// Java-to-managed entry for setDefaults, with the same reference handling as the other
            /// Context callbacks.
            /// </summary>
            static void n_SetDefaults_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
            {
                var __this = global::Java.Lang.Object.GetObject<Com.Rensanor.Symbology.Symbologies.PharmacodeProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
                var p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer)!;
                // Runs SetDefaults, or a subclass override of it.
                __this.SetDefaults (p0);
            }
#pragma warning restore 0169

            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies']/class[@name='PharmacodeProperties']/method[@name='setDefaults' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
            [Register ("setDefaults", "(Landroid/content/Context;)V", "GetSetDefaults_Landroid_content_Context_Handler")]
            public virtual unsafe void SetDefaults (global::Android.Content.Context? p0)
            {
                // The method ID for setDefaults is cached on first use.
                if (id_setDefaults_Landroid_content_Context_ == IntPtr.Zero)
                    id_setDefaults_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "setDefaults", "(Landroid/content/Context;)V");
                try {
                    JValue* __args = stackalloc JValue [1];
                    __args [0] = new JValue (p0);
                    // The threshold check again chooses the dispatch mode, so base calls from a
                    // subclass do not recurse.
                    if (GetType () == ThresholdType)
                        JNIEnv.CallVoidMethod  (Handle, id_setDefaults_Landroid_content_Context_, __args);
                    else
                        JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setDefaults", "(Landroid/content/Context;)V"), __args);
                } finally {
                    // Keeps the Context wrapper alive until the call returns.
                    GC.KeepAlive (p0);
                }
            }

#pragma warning disable 0169
            /// <summary>
            /// Handler getter for setEnabled, whose delegate carries a Context reference and a
            /// boolean.
            /// </summary>
            static Delegate GetSetEnabled_Landroid_content_Context_ZHandler ()
            {
                if (cb_setEnabled_Landroid_content_Context_Z == null)
                    cb_setEnabled_Landroid_content_Context_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLZ_V) n_SetEnabled_Landroid_content_Context_Z);
                return cb_setEnabled_Landroid_content_Context_Z;
            }

            /// <summary>
            /// The boolean p1 arrives already as a managed bool; only the Context reference needs
            /// wrapping.
            /// </summary>
            static void n_SetEnabled_Landroid_content_Context_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, bool p1)
            {
                var __this = global::Java.Lang.Object.GetObject<Com.Rensanor.Symbology.Symbologies.PharmacodeProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
                var p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer)!;
                // Passes both arguments to SetEnabled so an override sees the same values Java
                // sent.
                __this.SetEnabled (p0, p1);
            }
#pragma warning restore 0169

            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies']/class[@name='PharmacodeProperties']/method[@name='setEnabled' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
            [Register ("setEnabled", "(Landroid/content/Context;Z)V", "GetSetEnabled_Landroid_content_Context_ZHandler")]
            public virtual unsafe void SetEnabled (global::Android.Content.Context? p0, bool p1)
            {
                // Descriptor "(Landroid/content/Context;Z)V": a Context and a boolean in, nothing
                // out.
                if (id_setEnabled_Landroid_content_Context_Z == IntPtr.Zero)
                    id_setEnabled_Landroid_content_Context_Z = JNIEnv.GetMethodID (class_ref, "setEnabled", "(Landroid/content/Context;Z)V");
                try {
                    // Two stack slots, one for each Java parameter, in declaration order.
                    JValue* __args = stackalloc JValue [2];
                    __args [0] = new JValue (p0);
                    // The bool goes into its own JValue. Slot order must match the descriptor, or
                    // Java would read the wrong types.
                    __args [1] = new JValue (p1);
                    // The subclass case takes the non-virtual path, as in every wrapper here.
                    if (GetType () == ThresholdType)
                        JNIEnv.CallVoidMethod  (Handle, id_setEnabled_Landroid_content_Context_Z, __args);
                    else
                        JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setEnabled", "(Landroid/content/Context;Z)V"), __args);
                } finally {
                    // Only p0 needs KeepAlive, because p1 is a value copied into the JValue.
                    GC.KeepAlive (p0);
                }
            }

#pragma warning disable 0169
            /// <summary>
            /// Handler getter for setMaximumBars, whose delegate carries a Context reference and an
            /// int.
            /// </summary>
            static Delegate GetSetMaximumBars_Landroid_content_Context_IHandler ()
            {
                if (cb_setMaximumBars_Landroid_content_Context_I == null)
                    cb_setMaximumBars_Landroid_content_Context_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLI_V) n_SetMaximumBars_Landroid_content_Context_I);
                return cb_setMaximumBars_Landroid_content_Context_I;
            }

            /// <summary>
            /// The int p1 is passed through unchanged. For example, a Java call setMaximumBars(ctx,
            /// 5) arrives with p1 = 5.
            /// </summary>
            static void n_SetMaximumBars_Landroid_content_Context_I (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1)
            {
                var __this = global::Java.Lang.Object.GetObject<Com.Rensanor.Symbology.Symbologies.PharmacodeProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
                var p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer)!;
                // Calls SetMaximumBars, or its override, with the wrapped Context and the int.
                __this.SetMaximumBars (p0, p1);
            }
#pragma warning restore 0169

            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies']/class[@name='PharmacodeProperties']/method[@name='setMaximumBars' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='int']]"
            [Register ("setMaximumBars", "(Landroid/content/Context;I)V", "GetSetMaximumBars_Landroid_content_Context_IHandler")]
            public virtual unsafe void SetMaximumBars (global::Android.Content.Context? p0, int p1)
            {
                // Descriptor "(Landroid/content/Context;I)V": Context and int parameters, void
                // result.
                if (id_setMaximumBars_Landroid_content_Context_I == IntPtr.Zero)
                    id_setMaximumBars_Landroid_content_Context_I = JNIEnv.GetMethodID (class_ref, "setMaximumBars", "(Landroid/content/Context;I)V");
                try {
                    // For SetMaximumBars(ctx, 5), slot 0 receives ctx's JNI handle and slot 1
                    // receives the int 5.
                    JValue* __args = stackalloc JValue [2];
                    __args [0] = new JValue (p0);
                    __args [1] = new JValue (p1);
                    // The call runs virtual or non-virtual according to whether GetType() matches
                    // ThresholdType.
                    if (GetType () == ThresholdType)
                        JNIEnv.CallVoidMethod  (Handle, id_setMaximumBars_Landroid_content_Context_I, __args);
                    else
                        JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setMaximumBars", "(Landroid/content/Context;I)V"), __args);
                } finally {
                    // The int needs no protection, but the Context wrapper is held until Java
                    // returns.
                    GC.KeepAlive (p0);
                }
            }

#pragma warning disable 0169
            /// <summary>
            /// Handler getter for setMaximumValue, with the same delegate shape as setMaximumBars.
            /// </summary>
            static Delegate GetSetMaximumValue_Landroid_content_Context_IHandler ()
            {
                if (cb_setMaximumValue_Landroid_content_Context_I == null)
                    cb_setMaximumValue_Landroid_content_Context_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLI_V) n_SetMaximumValue_Landroid_content_Context_I);
                return cb_setMaximumValue_Landroid_content_Context_I;
            }

            /// <summary>
            /// Java-side setMaximumValue calls on a subclass peer come here with the Context
            /// reference and the int.
            /// </summary>
            static void n_SetMaximumValue_Landroid_content_Context_I (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1)
            {
                var __this = global::Java.Lang.Object.GetObject<Com.Rensanor.Symbology.Symbologies.PharmacodeProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
                var p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer)!;
                // An override of SetMaximumValue, if present, receives the values.
                __this.SetMaximumValue (p0, p1);
            }
#pragma warning restore 0169

            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies']/class[@name='PharmacodeProperties']/method[@name='setMaximumValue' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='int']]"
            [Register ("setMaximumValue", "(Landroid/content/Context;I)V", "GetSetMaximumValue_Landroid_content_Context_IHandler")]
            public virtual unsafe void SetMaximumValue (global::Android.Content.Context? p0, int p1)
            {
                // The method ID is cached; the descriptor matches the other Context-and-int
                // setters.
                if (id_setMaximumValue_Landroid_content_Context_I == IntPtr.Zero)
                    id_setMaximumValue_Landroid_content_Context_I = JNIEnv.GetMethodID (class_ref, "setMaximumValue", "(Landroid/content/Context;I)V");
                try {
                    // Two JValues hold the Context and the int, in the order of the Java
                    // signature.
                    JValue* __args = stackalloc JValue [2];
                    __args [0] = new JValue (p0);
                    __args [1] = new JValue (p1);
                    // The non-virtual call keeps a subclass's base call from re-entering its
                    // override.
                    if (GetType () == ThresholdType)
                        JNIEnv.CallVoidMethod  (Handle, id_setMaximumValue_Landroid_content_Context_I, __args);
                    else
                        JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setMaximumValue", "(Landroid/content/Context;I)V"), __args);
                } finally {
                    // Keeps the Context reachable for the whole call.
                    GC.KeepAlive (p0);
                }
            }

#pragma warning disable 0169
            /// <summary>
            /// Handler getter for setMinimumBars, cached in its own static field.
            /// </summary>
            static Delegate GetSetMinimumBars_Landroid_content_Context_IHandler ()
            {
                if (cb_setMinimumBars_Landroid_content_Context_I == null)
                    cb_setMinimumBars_Landroid_content_Context_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLI_V) n_SetMinimumBars_Landroid_content_Context_I);
                return cb_setMinimumBars_Landroid_content_Context_I;
            }

            /// <summary>
            /// Routes Java's setMinimumBars on a subclass peer to the managed method.
            /// </summary>
            static void n_SetMinimumBars_Landroid_content_Context_I (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1)
            {
                var __this = global::Java.Lang.Object.GetObject<Com.Rensanor.Symbology.Symbologies.PharmacodeProperties> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
                var p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer)!;
                // Dispatches through the virtual method, so a managed override runs.
                __this.SetMinimumBars (p0, p1);
            }
#pragma warning restore 0169

            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies']/class[@name='PharmacodeProperties']/method[@name='setMinimumBars' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='int']]"
            [Register ("setMinimumBars", "(Landroid/content/Context;I)V", "GetSetMinimumBars_Landroid_content_Context_IHandler")]
            public virtual unsafe void SetMinimumBars (global::Android.Content.Context? p0, int p1)
            {
                // Looks up setMinimumBars once per process and reuses the ID afterwards.
                if (id_setMinimumBars_Landroid_content_Context_I == IntPtr.Zero)
                    id_setMinimumBars_Landroid_content_Context_I = JNIEnv.GetMethodID (class_ref, "setMinimumBars", "(Landroid/content/Context;I)V");
                try {
                    // The argument block is sized for the Context and the int.
                    JValue* __args = stackalloc JValue [2];
                    __args [0] = new JValue (p0);
                    __args [1] = new JValue (p1);
                    // Same dispatch rule as the other wrappers: virtual for an exact type,
                    // non-virtual on ThresholdClass for a subclass.
                    if (GetType () == ThresholdType)
                        JNIEnv.CallVoidMethod  (Handle, id_setMinimumBars_Landroid_content_Context_I, __args);
                    else
                        JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setMinimumBars", "(Landroid/content/Context;I)V"), __args);
                } finally {
                    // Keeps the Context wrapper alive until the Java call returns.
                    GC.KeepAlive (p0);
                }
            }
        }
    }
}
