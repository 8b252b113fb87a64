/*
 * Exposes four Java enums nested in the Java outer class to C# as sealed Java.Lang.Enum wrappers,
 * with one static property per Java constant and, for three of the types, static ValueOf and
 * Values methods. Every constant getter takes the same path: class_ref resolves and caches the
 * Java class handle, a per-constant static caches the JNI field ID on first use, the static field
 * is read as a local reference, and Java.Lang.Object.GetObject wraps it while taking over that
 * reference. The cached handles and IDs are per-type static state shared by all callers. They are
 * filled lazily without locking, so two concurrent first reads each repeat the lookup and store
 * the same value. No call order is required, because each member resolves what it needs on demand.
 */
using System;
using Android.Runtime;

namespace Com.Rensanor.Decoder
{
    public partial class CortexDecoderLibrary : global::Java.Lang.Object
    {
        public sealed partial class CD_DataParsingType : global::Java.Lang.Enum
        {
            /// <summary>
            /// Register binds this property to the Java static field named here; that name must
            /// match the Java constant exactly, while the C# property name may differ.
            /// </summary>
            [global::Android.Runtime.Register("CD_DataParsing_StrMatchReplace")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType CDDataParsingStrMatchReplace
            {
                get {
                    // The field ID is resolved once and kept in a static; IntPtr.Zero means not
                    // yet resolved, so the first read pays for the JNI lookup and later reads
                    // reuse the ID.
                    if (CD_DataParsing_StrMatchReplace_jfieldId == IntPtr.Zero)
                        CD_DataParsing_StrMatchReplace_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DataParsing_StrMatchReplace", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;");
                    // Reads the Java enum constant; JNI returns a local reference, which has to be
                    // released or handed on, or it stays in the thread's limited local reference
                    // table.
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DataParsing_StrMatchReplace_jfieldId);
                    // TransferLocalRef makes GetObject take ownership of the local reference and
                    // release it once a managed wrapper exists, so no DeleteLocalRef is needed
                    // here; a zero handle yields null.
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Second constant of this type, bound the same way through its Java field name.
            /// </summary>
            [global::Android.Runtime.Register("CD_DataParsing_UDIParsing")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType CDDataParsingUDIParsing
            {
                get {
                    // Uses its own ID slot, so reading one constant never resolves the field ID of
                    // another.
                    if (CD_DataParsing_UDIParsing_jfieldId == IntPtr.Zero)
                        CD_DataParsing_UDIParsing_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DataParsing_UDIParsing", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;");
                    // The descriptor in the lookup above has the form L, slash-separated class
                    // name, semicolon, with $ between outer and nested class, and it must match
                    // the Java field type or the lookup fails.
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DataParsing_UDIParsing_jfieldId);
                    // Same ownership hand-off as the other getter: the wrapper takes the local
                    // reference.
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Resolves the Java class by its JNI binary name; FindClass stores a global reference
            /// in java_class_handle on first use and returns that cached handle afterwards, so
            /// every member of this type shares one class handle.
            /// </summary>
            internal static IntPtr class_ref {
                get {
                    return JNIEnv.FindClass ("com/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType", ref java_class_handle);
                }
            }

            /// <summary>
            /// Tells the Java.Lang.Object base which Java class this wrapper stands for; it is the
            /// same handle class_ref returns.
            /// </summary>
            protected override IntPtr ThresholdClass {
                get { return class_ref; }
            }

            /// <summary>
            /// Names the managed type paired with ThresholdClass; because the class is sealed,
            /// every instance's runtime type equals this type.
            /// </summary>
            protected override global::System.Type ThresholdType {
                get { return typeof (CD_DataParsingType); }
            }

            /// <summary>
            /// Used by the runtime when it wraps an existing Java reference, such as one passed to
            /// GetObject; transfer tells the base constructor whether the wrapper takes over the
            /// handle.
            /// </summary>
            internal CD_DataParsingType (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_DataParsingType']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
            [global::Android.Runtime.Register ("valueOf", "(Ljava/lang/String;)Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;", "")]
            public static unsafe global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType ValueOf (string p0)
            {
                // Method ID for the static valueOf(String), cached lazily with the same
                // IntPtr.Zero check as the field IDs.
                if (id_valueOf_Ljava_lang_String_ == IntPtr.Zero)
                    id_valueOf_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "valueOf", "(Ljava/lang/String;)Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;");

                // Creates a Java string as a new local reference from the managed argument; a null
                // argument gives a zero handle, which Java's Enum.valueOf rejects with a
                // NullPointerException.
                IntPtr native_p0 = JNIEnv.NewString (p0);
                // The try block ensures the string reference is released even when valueOf throws.
                try {
                    // JNI takes call arguments as a JValue array; one stack slot holds the single
                    // string and lives only for this call.
                    JValue* __args = stackalloc JValue [1];
                    __args [0] = new JValue (native_p0);
                    // Matching is exact and case sensitive against Java constant names:
                    // "CD_DataParsing_UDIParsing" returns the UDI constant, but the C# spelling
                    // "CDDataParsingUDIParsing" makes Java throw IllegalArgumentException, which
                    // surfaces as a managed Java exception.
                    var __rm = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType> (JNIEnv.CallStaticObjectMethod  (class_ref, id_valueOf_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
                    return __rm;
                } finally {
                    // Unlike the returned enum, whose reference GetObject takes over, the string
                    // reference belongs to this method and is deleted on both the normal and the
                    // exception path.
                    JNIEnv.DeleteLocalRef (native_p0);
                }
            }

            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_DataParsingType']/method[@name='values' and count(parameter)=0]"
            [global::Android.Runtime.Register ("values", "()[Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;", "")]
            public static unsafe global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType[] Values ()
            {
                // Method ID for values(), resolved on the first call only.
                if (id_values == IntPtr.Zero)
                    id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DataParsingType;");
                // Java's values() returns a new array of every constant in declaration order;
                // GetArray copies it into a managed array of wrappers and releases the Java array
                // reference, so editing the result does not affect later calls.
                return (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DataParsingType));
            }

        }

        // Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_DecoderSecurityLevel']"
        [global::Android.Runtime.RegisterAttribute("com/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel", DoNotGenerateAcw = true)]
        public sealed class CD_DecoderSecurityLevel : global::Java.Lang.Enum
        {
            /// <summary>
            /// One cached field ID per constant below; each starts at IntPtr.Zero and is filled the
            /// first time the matching property is read.
            /// </summary>
            static IntPtr CD_DecoderSecurityLevel0_jfieldId;
            static IntPtr CD_DecoderSecurityLevel1_jfieldId;
            static IntPtr CD_DecoderSecurityLevel11_jfieldId;
            static IntPtr CD_DecoderSecurityLevel12_jfieldId;
            static IntPtr CD_DecoderSecurityLevel2_jfieldId;
            static IntPtr CD_DecoderSecurityLevel21_jfieldId;
            static IntPtr CD_DecoderSecurityLevel3_jfieldId;
            static IntPtr CD_DecoderSecurityLevel61_jfieldId;
            /// <summary>
            /// Global class reference written by JNIEnv.FindClass through class_ref and shared by
            /// every member of this type; it stays zero until a member first needs the class.
            /// </summary>
            internal static IntPtr java_class_handle;

            /// <summary>
            /// The numeric suffix is part of the Java constant name and is used verbatim in both
            /// the Register name and the field lookup.
            /// </summary>
            [global::Android.Runtime.Register("CD_DecoderSecurityLevel0")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel CDDecoderSecurityLevel0
            {
                get {
                    // Lazy field ID lookup: the first read resolves, later reads skip straight to
                    // the field read.
                    if (CD_DecoderSecurityLevel0_jfieldId == IntPtr.Zero)
                        CD_DecoderSecurityLevel0_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DecoderSecurityLevel0", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DecoderSecurityLevel0_jfieldId);
                    // GetObject takes ownership of the field's local reference and returns the
                    // managed wrapper.
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Bound to the Java field with suffix 1; the pattern matches every other constant of
            /// this type.
            /// </summary>
            [global::Android.Runtime.Register("CD_DecoderSecurityLevel1")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel CDDecoderSecurityLevel1
            {
                get {
                    // Uses its own ID slot, independent of the other levels.
                    if (CD_DecoderSecurityLevel1_jfieldId == IntPtr.Zero)
                        CD_DecoderSecurityLevel1_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DecoderSecurityLevel1", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DecoderSecurityLevel1_jfieldId);
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Members are listed in name order, so 11 and 12 sit between 1 and 2; this listing
            /// says nothing about Java ordinals or the order Values() returns.
            /// </summary>
            [global::Android.Runtime.Register("CD_DecoderSecurityLevel11")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel CDDecoderSecurityLevel11
            {
                get {
                    // A misspelled name or descriptor here would make the JNI lookup fail on first
                    // read rather than at load time.
                    if (CD_DecoderSecurityLevel11_jfieldId == IntPtr.Zero)
                        CD_DecoderSecurityLevel11_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DecoderSecurityLevel11", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DecoderSecurityLevel11_jfieldId);
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Bound to the Java field with suffix 12.
            /// </summary>
            [global::Android.Runtime.Register("CD_DecoderSecurityLevel12")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel CDDecoderSecurityLevel12
            {
                get {
                    // Lazily resolved field ID, as for the other constants.
                    if (CD_DecoderSecurityLevel12_jfieldId == IntPtr.Zero)
                        CD_DecoderSecurityLevel12_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DecoderSecurityLevel12", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DecoderSecurityLevel12_jfieldId);
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Bound to the Java field with suffix 2.
            /// </summary>
            [global::Android.Runtime.Register("CD_DecoderSecurityLevel2")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel CDDecoderSecurityLevel2
            {
                get {
                    if (CD_DecoderSecurityLevel2_jfieldId == IntPtr.Zero)
                        CD_DecoderSecurityLevel2_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DecoderSecurityLevel2", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;");
                    // Reads the constant fresh on every call; only the field ID is cached, not the
                    // wrapper.
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DecoderSecurityLevel2_jfieldId);
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Bound to the Java field with suffix 21.
            /// </summary>
            [global::Android.Runtime.Register("CD_DecoderSecurityLevel21")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel CDDecoderSecurityLevel21
            {
                get {
                    // Lazily resolved field ID, as for the other constants.
                    if (CD_DecoderSecurityLevel21_jfieldId == IntPtr.Zero)
                        CD_DecoderSecurityLevel21_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DecoderSecurityLevel21", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DecoderSecurityLevel21_jfieldId);
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Bound to the Java field with suffix 3.
            /// </summary>
            [global::Android.Runtime.Register("CD_DecoderSecurityLevel3")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel CDDecoderSecurityLevel3
            {
                get {
                    // Lazily resolved field ID; the descriptor names this type, so the field must
                    // be declared with it in Java.
                    if (CD_DecoderSecurityLevel3_jfieldId == IntPtr.Zero)
                        CD_DecoderSecurityLevel3_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DecoderSecurityLevel3", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DecoderSecurityLevel3_jfieldId);
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Bound to the Java field with suffix 61, the last member listed here.
            /// </summary>
            [global::Android.Runtime.Register("CD_DecoderSecurityLevel61")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel CDDecoderSecurityLevel61
            {
                get {
                    // Lazily resolved field ID, as for the other constants.
                    if (CD_DecoderSecurityLevel61_jfieldId == IntPtr.Zero)
                        CD_DecoderSecurityLevel61_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DecoderSecurityLevel61", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DecoderSecurityLevel61_jfieldId);
                    // Same hand-off of the local reference to GetObject as every getter in this
                    // type.
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Resolves and caches this type's Java class through java_class_handle; each enum type
            /// keeps its own handle, so lookups here do not touch the other types' caches.
            /// </summary>
            internal static IntPtr class_ref {
                get {
                    return JNIEnv.FindClass ("com/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel", ref java_class_handle);
                }
            }

            /// <summary>
            /// Reports the class handle from class_ref to the Java.Lang.Object base.
            /// </summary>
            protected override IntPtr ThresholdClass {
                get { return class_ref; }
            }

            /// <summary>
            /// The managed type paired with that Java class; sealed, so instances never have a
            /// different runtime type.
            /// </summary>
            protected override global::System.Type ThresholdType {
                get { return typeof (CD_DecoderSecurityLevel); }
            }

            /// <summary>
            /// Wrapping constructor used by the runtime; transfer decides whether the base takes
            /// over the Java handle.
            /// </summary>
            internal CD_DecoderSecurityLevel (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
            /// <summary>
            /// Cached method ID for valueOf, zero until ValueOf first runs.
            /// </summary>
            static IntPtr id_valueOf_Ljava_lang_String_;
            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_DecoderSecurityLevel']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
            [global::Android.Runtime.Register ("valueOf", "(Ljava/lang/String;)Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;", "")]
            public static unsafe global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel ValueOf (string p0)
            {
                // Resolves valueOf(String) once; the return descriptor must name this nested type.
                if (id_valueOf_Ljava_lang_String_ == IntPtr.Zero)
                    id_valueOf_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "valueOf", "(Ljava/lang/String;)Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;");

                // New local reference for the name, owned by this method until the finally block.
                IntPtr native_p0 = JNIEnv.NewString (p0);
                try {
                    JValue* __args = stackalloc JValue [1];
                    __args [0] = new JValue (native_p0);
                    // ValueOf("CD_DecoderSecurityLevel3") refers to the same Java object as the
                    // CDDecoderSecurityLevel3 property; a name without its exact Java spelling
                    // throws.
                    var __rm = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel> (JNIEnv.CallStaticObjectMethod  (class_ref, id_valueOf_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
                    return __rm;
                } finally {
                    // Releases the name's local reference whether valueOf returned or threw.
                    JNIEnv.DeleteLocalRef (native_p0);
                }
            }

            /// <summary>
            /// Cached method ID for values(), zero until Values first runs.
            /// </summary>
            static IntPtr id_values;
            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_DecoderSecurityLevel']/method[@name='values' and count(parameter)=0]"
            [global::Android.Runtime.Register ("values", "()[Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;", "")]
            public static unsafe global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel[] Values ()
            {
                // Resolves values() once; the descriptor's leading [ marks an array return type.
                if (id_values == IntPtr.Zero)
                    id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DecoderSecurityLevel;");
                // Returns a managed array copied from a new Java array, so each call allocates and
                // callers may modify it freely.
                return (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DecoderSecurityLevel));
            }
        }

        // Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_DPMType']"
        [global::Android.Runtime.RegisterAttribute("com/rensanor/decoder/CortexDecoderLibrary$CD_DPMType", DoNotGenerateAcw = true)]
        public sealed class CD_DPMType : global::Java.Lang.Enum
        {
            /// <summary>
            /// One cached field ID per constant of this type, all zero until first use.
            /// </summary>
            static IntPtr CD_DPM_DarkOnLight_jfieldId;
            static IntPtr CD_DPM_Disabled_jfieldId;
            static IntPtr CD_DPM_DotpeenAndEtch_jfieldId;
            static IntPtr CD_DPM_LaserChemEtch_jfieldId;
            static IntPtr CD_DPM_LightOnDark_jfieldId;
            /// <summary>
            /// Global class reference for this type, filled by class_ref on first use and shared by
            /// all its members.
            /// </summary>
            internal static IntPtr java_class_handle;

            /// <summary>
            /// Bound to the Java field CD_DPM_DarkOnLight; the C# name drops the underscores.
            /// </summary>
            [global::Android.Runtime.Register("CD_DPM_DarkOnLight")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType CDDPMDarkOnLight
            {
                get {
                    // Lazy field ID lookup, done once per process for this constant.
                    if (CD_DPM_DarkOnLight_jfieldId == IntPtr.Zero)
                        CD_DPM_DarkOnLight_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DPM_DarkOnLight", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DPMType;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DPM_DarkOnLight_jfieldId);
                    // GetObject wraps the constant and releases the field's local reference.
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Bound to the Java field CD_DPM_Disabled.
            /// </summary>
            [global::Android.Runtime.Register("CD_DPM_Disabled")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType CDDPMDisabled
            {
                get {
                    // Lazily resolved field ID, separate from the other constants.
                    if (CD_DPM_Disabled_jfieldId == IntPtr.Zero)
                        CD_DPM_Disabled_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DPM_Disabled", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DPMType;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DPM_Disabled_jfieldId);
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Bound to the Java field CD_DPM_DotpeenAndEtch.
            /// </summary>
            [global::Android.Runtime.Register("CD_DPM_DotpeenAndEtch")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType CDDPMDotpeenAndEtch
            {
                get {
                    // Lazily resolved field ID, as for the other constants.
                    if (CD_DPM_DotpeenAndEtch_jfieldId == IntPtr.Zero)
                        CD_DPM_DotpeenAndEtch_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DPM_DotpeenAndEtch", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DPMType;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DPM_DotpeenAndEtch_jfieldId);
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Bound to the Java field CD_DPM_LaserChemEtch.
            /// </summary>
            [global::Android.Runtime.Register("CD_DPM_LaserChemEtch")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType CDDPMLaserChemEtch
            {
                get {
                    // Lazily resolved field ID, as for the other constants.
                    if (CD_DPM_LaserChemEtch_jfieldId == IntPtr.Zero)
                        CD_DPM_LaserChemEtch_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DPM_LaserChemEtch", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DPMType;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DPM_LaserChemEtch_jfieldId);
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Bound to the Java field CD_DPM_LightOnDark.
            /// </summary>
            [global::Android.Runtime.Register("CD_DPM_LightOnDark")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType CDDPMLightOnDark
            {
                get {
                    // Lazily resolved field ID, as for the other constants.
                    if (CD_DPM_LightOnDark_jfieldId == IntPtr.Zero)
                        CD_DPM_LightOnDark_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_DPM_LightOnDark", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DPMType;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_DPM_LightOnDark_jfieldId);
                    // Same ownership hand-off as the other getters.
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Resolves this type's Java class by binary name and caches it in java_class_handle.
            /// </summary>
            internal static IntPtr class_ref {
                get {
                    return JNIEnv.FindClass ("com/rensanor/decoder/CortexDecoderLibrary$CD_DPMType", ref java_class_handle);
                }
            }

            /// <summary>
            /// Class handle reported to the Java.Lang.Object base, taken from class_ref.
            /// </summary>
            protected override IntPtr ThresholdClass {
                get { return class_ref; }
            }

            /// <summary>
            /// Managed type paired with that Java class.
            /// </summary>
            protected override global::System.Type ThresholdType {
                get { return typeof (CD_DPMType); }
            }

            /// <summary>
            /// Wrapping constructor used by the runtime, with transfer passed through to the base.
            /// </summary>
            internal CD_DPMType (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
            /// <summary>
            /// Cached method ID for valueOf, zero until first use.
            /// </summary>
            static IntPtr id_valueOf_Ljava_lang_String_;
            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_DPMType']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
            [global::Android.Runtime.Register ("valueOf", "(Ljava/lang/String;)Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DPMType;", "")]
            public static unsafe global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType ValueOf (string p0)
            {
                // Resolves valueOf(String) once per process.
                if (id_valueOf_Ljava_lang_String_ == IntPtr.Zero)
                    id_valueOf_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "valueOf", "(Ljava/lang/String;)Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DPMType;");

                // New local reference for the name; a null name gives a zero handle, which Java
                // rejects.
                IntPtr native_p0 = JNIEnv.NewString (p0);
                try {
                    JValue* __args = stackalloc JValue [1];
                    __args [0] = new JValue (native_p0);
                    // For example ValueOf("CD_DPM_Disabled") returns the disabled constant, while
                    // "Disabled" alone throws because Java matches the full constant name.
                    var __rm = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType> (JNIEnv.CallStaticObjectMethod  (class_ref, id_valueOf_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
                    return __rm;
                } finally {
                    // Frees the name's reference on every path out of the call.
                    JNIEnv.DeleteLocalRef (native_p0);
                }
            }

            /// <summary>
            /// Cached method ID for values(), zero until first use.
            /// </summary>
            static IntPtr id_values;
            // Metadata.xml XPath method reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_DPMType']/method[@name='values' and count(parameter)=0]"
            [global::Android.Runtime.Register ("values", "()[Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DPMType;", "")]
            public static unsafe global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType[] Values ()
            {
                // Resolves values() once per process.
                if (id_values == IntPtr.Zero)
                    id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/rensanor/decoder/CortexDecoderLibrary$CD_DPMType;");
                // Copies every constant into a fresh managed array and releases the Java array
                // reference.
                return (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_DPMType));
            }
        }

        // Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.decoder']/class[@name='CortexDecoderLibrary.CD_PerformanceType']"
        [global::Android.Runtime.RegisterAttribute("com/rensanor/decoder/CortexDecoderLibrary$CD_PerformanceType", DoNotGenerateAcw = true)]
        public sealed partial class CD_PerformanceType : global::Java.Lang.Enum
        {
            /// <summary>
            /// One cached field ID per constant of this type, all zero until first use.
            /// </summary>
            static IntPtr CD_PerformanceType_DPM_jfieldId;
            static IntPtr CD_PerformanceType_LOW_CONTRAST_jfieldId;
            static IntPtr CD_PerformanceType_MULTICODE_jfieldId;
            static IntPtr CD_PerformanceType_PARSE_DL_jfieldId;
            static IntPtr CD_PerformanceType_PARSE_GS1_jfieldId;
            static IntPtr CD_PerformanceType_PARSE_UDI_jfieldId;
            static IntPtr CD_PerformanceType_Undefined_jfieldId;
            static IntPtr CD_PerformanceType_VERIFIER_jfieldId;
            /// <summary>
            /// Global class reference for this type, filled through class_ref and shared by its
            /// members.
            /// </summary>
            internal static IntPtr java_class_handle;
            static IntPtr id_valueOf_Ljava_lang_String_;
            static IntPtr id_values;

            /// <summary>
            /// Bound to the Java field CD_PerformanceType_DPM; the C# name drops the underscores.
            /// </summary>
            [global::Android.Runtime.Register("CD_PerformanceType_DPM")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType CDPerformanceTypeDPM
            {
                get {
                    // Lazily resolved field ID, as for the other enum types.
                    if (CD_PerformanceType_DPM_jfieldId == IntPtr.Zero)
                        CD_PerformanceType_DPM_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_PerformanceType_DPM", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PerformanceType;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_PerformanceType_DPM_jfieldId);
                    // GetObject wraps the constant and takes over the field's local reference.
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Bound to the Java field CD_PerformanceType_LOW_CONTRAST.
            /// </summary>
            [global::Android.Runtime.Register("CD_PerformanceType_LOW_CONTRAST")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType CDPerformanceTypeLOWCONTRAST
            {
                get {
                    // Lazily resolved field ID for this constant.
                    if (CD_PerformanceType_LOW_CONTRAST_jfieldId == IntPtr.Zero)
                        CD_PerformanceType_LOW_CONTRAST_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_PerformanceType_LOW_CONTRAST", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PerformanceType;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_PerformanceType_LOW_CONTRAST_jfieldId);
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Bound to the Java field CD_PerformanceType_MULTICODE.
            /// </summary>
            [global::Android.Runtime.Register("CD_PerformanceType_MULTICODE")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType CDPerformanceTypeMULTICODE
            {
                get {
                    // Lazily resolved field ID for this constant.
                    if (CD_PerformanceType_MULTICODE_jfieldId == IntPtr.Zero)
                        CD_PerformanceType_MULTICODE_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_PerformanceType_MULTICODE", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PerformanceType;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_PerformanceType_MULTICODE_jfieldId);
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Bound to the Java field CD_PerformanceType_PARSE_DL.
            /// </summary>
            [global::Android.Runtime.Register("CD_PerformanceType_PARSE_DL")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType CDPerformanceTypePARSEDL
            {
                get {
                    // Lazily resolved field ID for this constant.
                    if (CD_PerformanceType_PARSE_DL_jfieldId == IntPtr.Zero)
                        CD_PerformanceType_PARSE_DL_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_PerformanceType_PARSE_DL", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PerformanceType;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_PerformanceType_PARSE_DL_jfieldId);
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Bound to the Java field CD_PerformanceType_PARSE_GS1.
            /// </summary>
            [global::Android.Runtime.Register("CD_PerformanceType_PARSE_GS1")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType CDPerformanceTypePARSEGS1
            {
                get {
                    // Lazily resolved field ID for this constant.
                    if (CD_PerformanceType_PARSE_GS1_jfieldId == IntPtr.Zero)
                        CD_PerformanceType_PARSE_GS1_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_PerformanceType_PARSE_GS1", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PerformanceType;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_PerformanceType_PARSE_GS1_jfieldId);
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Bound to the Java field CD_PerformanceType_PARSE_UDI.
            /// </summary>
            [global::Android.Runtime.Register("CD_PerformanceType_PARSE_UDI")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType CDPerformanceTypePARSEUDI
            {
                get {
                    // Lazily resolved field ID for this constant.
                    if (CD_PerformanceType_PARSE_UDI_jfieldId == IntPtr.Zero)
                        CD_PerformanceType_PARSE_UDI_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_PerformanceType_PARSE_UDI", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PerformanceType;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_PerformanceType_PARSE_UDI_jfieldId);
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Bound to the Java field CD_PerformanceType_Undefined, which keeps its mixed-case
            /// Java spelling.
            /// </summary>
            [global::Android.Runtime.Register("CD_PerformanceType_Undefined")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType CDPerformanceTypeUndefined
            {
                get {
                    // Lazily resolved field ID for this constant.
                    if (CD_PerformanceType_Undefined_jfieldId == IntPtr.Zero)
                        CD_PerformanceType_Undefined_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_PerformanceType_Undefined", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PerformanceType;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_PerformanceType_Undefined_jfieldId);
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Bound to the Java field CD_PerformanceType_VERIFIER.
            /// </summary>
            [global::Android.Runtime.Register("CD_PerformanceType_VERIFIER")]
            public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType CDPerformanceTypeVERIFIER
            {
                get {
                    // Lazily resolved field ID for this constant.
                    if (CD_PerformanceType_VERIFIER_jfieldId == IntPtr.Zero)
                        CD_PerformanceType_VERIFIER_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_PerformanceType_VERIFIER", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PerformanceType;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_PerformanceType_VERIFIER_jfieldId);
                    // Same ownership hand-off as every other getter in this type.
                    return global::Java.Lang.Object.GetObject<Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            /// <summary>
            /// Resolves this type's Java class by binary name and caches it in java_class_handle
            /// for all its members.
            /// </summary>
            internal static IntPtr class_ref {
                get {
                    return JNIEnv.FindClass ("com/rensanor/decoder/CortexDecoderLibrary$CD_PerformanceType", ref java_class_handle);
                }
            }

            /// <summary>
            /// Reports the class handle from class_ref to the Java.Lang.Object base.
            /// </summary>
            protected override IntPtr ThresholdClass {
                get { return class_ref; }
            }

        }

    }
}
