/*
 * Exposes three Java enums nested in com.rensanor.decoder.CortexDecoderLibrary to C#: performance
 * metrics, preprocessing modes and verification modes. Each is a Java.Lang.Enum wrapper that calls
 * across JNI. Each wrapper looks up its Java class, field IDs and method IDs on first use and
 * caches them in static IntPtr fields, where IntPtr.Zero means not yet looked up. Constants are
 * read from static Java fields on every access, while ValueOf and Values call the Java enum's own
 * static valueOf and values methods. Returned references are passed to managed wrappers with
 * TransferLocalRef, and temporary string references are deleted in finally blocks.
 */
using System;
using Android.Runtime;

namespace Com.Rensanor.Decoder {

	/// <summary>
	/// <para>CortexDecoderLibrary is the interface to Cortex algorithms. This interface handles the 1D and 2D barcode decoding.</para>
	/// </summary>
	/// <remarks>
	/// <para>
	/// Version Control
	/// ==============================================================================
	///  Publish Date        : 2017-March-6
	///  Revision Date       : 2017-Aug-23
	///  Document Format     : Asciidoc
	/// \addtogroup JavaAPI
	/// </para>
	/// </remarks>
	public partial class CortexDecoderLibrary : global::Java.Lang.Object {

		// The following are fields from: com.rensanor.decoder.CortexDecoderLibrary.CD_PerformanceType
		/// <summary>
		/// <para>Decoding Performance Metrics as enumerated. Per symbology at time of decoding.</para>
		/// </summary>
		/// <remarks>
		/// <para>
		/// struct cd_performance_type_t {
		///	unsigned int defect_mark;
		///	unsigned int defect_background;
		///	unsigned int defect_limits;
		///	unsigned int pixel_aspect_ratio;
		///	unsigned int print_growth;
		///	unsigned int zero_positions;
		///	unsigned int inter_character_gap;
		///	unsigned int print_axial_non_uniformity;
		///	unsigned int absolute_module_deviation;
		///	unsigned int print_contrast_signal;
		///	unsigned int relative_minimum_reflectance;
		///	unsigned int unused_error_correction;
		///	unsigned int reed_solomon_error_correction;
		///	unsigned int minimum_edge_contrast;
		///	unsigned int extreme_bar_width_dev;
		///	unsigned int aperture_deviation;
		///	unsigned int gridding_non_uniformity;
		/// }typedef;
		/// \addtogroup JavaAPI
		/// </para>
		/// </remarks>
		public sealed partial class CD_PerformanceType : global::Java.Lang.Enum {

			/// <summary>
			/// Tells the Java.Lang.Object base which managed type this wrapper stands for, so the
			/// runtime can match a Java reference to this class.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return typeof (CD_PerformanceType); }
			}

			/// <summary>
			/// Wraps an existing Java enum instance rather than creating one; transfer says whether
			/// the wrapper takes over, copies or leaves alone the given JNI reference.
			/// </summary>
			internal CD_PerformanceType (IntPtr javaReference, JniHandleOwnership transfer) : 
					base (javaReference, transfer)
			{
			}

			/// <summary>
			/// Converts a constant name such as "CD_PreProcNone"-style names of this enum into its
			/// instance by calling Java's valueOf. An unknown name makes the Java side throw, and
			/// that surfaces as an exception from the JNI call.
			/// </summary>
			[global::Android.Runtime.Register ("valueOf", "(Ljava/lang/String;)Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PerformanceType;", "")]
			public static unsafe global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType ValueOf (string p0)
			{
				// The method ID is looked up once and reused; it stays valid for as long as the
				// class is loaded.
				if (id_valueOf_Ljava_lang_String_ == IntPtr.Zero)
					id_valueOf_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "valueOf", "(Ljava/lang/String;)Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PerformanceType;");
				// The managed string is copied into a new Java string held as a local reference,
				// which must be released by hand.
				IntPtr native_p0 = JNIEnv.NewString (p0);
				try {
					// A single JNI argument slot on the stack is enough because valueOf takes one
					// parameter; no heap allocation is needed per call.
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (native_p0);
					// TransferLocalRef hands the returned local reference to the wrapper, so it is
					// not deleted here.
					global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType __ret = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType> (JNIEnv.CallStaticObjectMethod  (class_ref, id_valueOf_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
					return __ret;
				} finally {
					// Runs even if valueOf throws, so the temporary Java string never outlives the
					// call.
					JNIEnv.DeleteLocalRef (native_p0);
				}
			}

			/// <summary>
			/// Returns every constant in declaration order as the Java values method does, with a
			/// fresh managed array on each call.
			/// </summary>
			[global::Android.Runtime.Register ("values", "()[Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PerformanceType;", "")]
			public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType[] Values ()
			{
				if (id_values == IntPtr.Zero)
					id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PerformanceType;");
				// The returned Java array's local reference is given to JNIEnv.GetArray, which
				// builds the managed array of wrappers from its elements and takes ownership of
				// that reference.
				return (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PerformanceType));
			}
		}
		// The following are fields from: com.rensanor.decoder.CortexDecoderLibrary.CD_PreprocessType

		/// <summary>
		/// <para>PreProcess Deblurring metrics.</para>
		/// </summary>
		/// <remarks>
		/// <para>
		/// enum cd_preproc_t {
		///	CD_PreProcNone = 0,
		///	CD_PreProcLowPass2,
		///	CD_PreProcDeblur1dMethod1,
		/// };
		/// \addtogroup JavaAPI
		/// </para>
		/// </remarks>
		[global::Android.Runtime.Register ("com/rensanor/decoder/CortexDecoderLibrary$CD_PreprocessType", DoNotGenerateAcw=true)]
		public sealed class CD_PreprocessType : global::Java.Lang.Enum {

			/// <summary>
			/// Cached JNI field ID for the deblurring constant; IntPtr.Zero until the getter first
			/// runs.
			/// </summary>
			static IntPtr CD_PreProcDeblur1dMethod1_jfieldId;

			/// <summary>
			/// Fetches the constant from the Java static field on each access instead of keeping a
			/// managed copy, so the value always comes from the Java enum.
			/// </summary>
			[global::Android.Runtime.Register ("CD_PreProcDeblur1dMethod1")]
			public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PreprocessType CDPreProcDeblur1dMethod1 {
				get {
					// The field ID is resolved by name and type signature; a mismatch with the
					// Java class makes the lookup fail on first access.
					if (CD_PreProcDeblur1dMethod1_jfieldId == IntPtr.Zero)
						CD_PreProcDeblur1dMethod1_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_PreProcDeblur1dMethod1", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PreprocessType;");
					// Yields a new local reference to the enum instance, which the next line hands
					// to the wrapper.
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_PreProcDeblur1dMethod1_jfieldId);
					// The wrapper takes ownership of the local reference from
					// GetStaticObjectField, so no separate delete is needed.
					return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PreprocessType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Cached field ID for the low-pass constant, filled lazily like the others.
			/// </summary>
			static IntPtr CD_PreProcLowPass2_jfieldId;

			[global::Android.Runtime.Register ("CD_PreProcLowPass2")]
			public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PreprocessType CDPreProcLowPass2 {
				get {
					if (CD_PreProcLowPass2_jfieldId == IntPtr.Zero)
						CD_PreProcLowPass2_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_PreProcLowPass2", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PreprocessType;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_PreProcLowPass2_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PreprocessType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Cached field ID for the no-preprocessing constant, filled lazily like the others.
			/// </summary>
			static IntPtr CD_PreProcNone_jfieldId;

			[global::Android.Runtime.Register ("CD_PreProcNone")]
			public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PreprocessType CDPreProcNone {
				get {
					if (CD_PreProcNone_jfieldId == IntPtr.Zero)
						CD_PreProcNone_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_PreProcNone", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PreprocessType;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_PreProcNone_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PreprocessType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Holds the Java class reference once FindClass has resolved it, so later class_ref
			/// reads skip the lookup.
			/// </summary>
			internal static IntPtr java_class_handle;

			internal static new IntPtr class_ref {
				get {
					// FindClass uses the nested-class form with a dollar sign, and the ref
					// parameter lets it fill java_class_handle on first use and return the cached
					// handle afterwards.
					return JNIEnv.FindClass ("com/rensanor/decoder/CortexDecoderLibrary$CD_PreprocessType", ref java_class_handle);
				}
			}

			/// <summary>
			/// Gives the base class the Java class this wrapper binds, which it uses when resolving
			/// members of the wrapped object.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			/// <summary>
			/// Reports this wrapper's managed type to the base class, matching ThresholdClass
			/// above.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return typeof (CD_PreprocessType); }
			}

			/// <summary>
			/// Used when a Java CD_PreprocessType reference has to be wrapped, for example by
			/// GetObject in the getters and ValueOf.
			/// </summary>
			internal CD_PreprocessType (IntPtr javaReference, JniHandleOwnership transfer) : 
					base (javaReference, transfer)
			{
			}

			/// <summary>
			/// Cached valueOf method ID for this enum. It is separate from the same-named field in
			/// the other enums because each belongs to its own nested class.
			/// </summary>
			static IntPtr id_valueOf_Ljava_lang_String_;
			[global::Android.Runtime.Register ("valueOf", "(Ljava/lang/String;)Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PreprocessType;", "")]
			public static unsafe global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PreprocessType ValueOf (string p0)
			{
				// Looked up against this enum's class_ref, so the signature must name
				// CD_PreprocessType as the return type.
				if (id_valueOf_Ljava_lang_String_ == IntPtr.Zero)
					id_valueOf_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "valueOf", "(Ljava/lang/String;)Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PreprocessType;");
				// Local reference to the name argument, released in the finally below.
				IntPtr native_p0 = JNIEnv.NewString (p0);
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (native_p0);
					// The Java result's local reference moves into the returned wrapper.
					global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PreprocessType __ret = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PreprocessType> (JNIEnv.CallStaticObjectMethod  (class_ref, id_valueOf_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
					return __ret;
				} finally {
					// Deletes only the argument string; the result reference now belongs to the
					// wrapper.
					JNIEnv.DeleteLocalRef (native_p0);
				}
			}

			/// <summary>
			/// Cached values method ID, resolved on the first call to Values.
			/// </summary>
			static IntPtr id_values;
			[global::Android.Runtime.Register ("values", "()[Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PreprocessType;", "")]
			public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PreprocessType[] Values ()
			{
				if (id_values == IntPtr.Zero)
					id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/rensanor/decoder/CortexDecoderLibrary$CD_PreprocessType;");
				// Each call crosses JNI and builds a new array. Callers that loop over the
				// constants often may keep the result.
				return (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PreprocessType[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_PreprocessType));
			}
		}
		// The following are fields from: com.rensanor.decoder.CortexDecoderLibrary.CD_VerificationType

		[global::Android.Runtime.Register ("com/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType", DoNotGenerateAcw=true)]
		public sealed class CD_VerificationType : global::Java.Lang.Enum {

			/// <summary>
			/// Cached field ID for the AIMDPM verification constant, resolved on first access.
			/// </summary>
			static IntPtr CD_Verification_AIMDPM_jfieldId;

			[global::Android.Runtime.Register ("CD_Verification_AIMDPM")]
			public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType CDVerificationAIMDPM {
				get {
					if (CD_Verification_AIMDPM_jfieldId == IntPtr.Zero)
						CD_Verification_AIMDPM_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_Verification_AIMDPM", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_Verification_AIMDPM_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Cached field ID for the ISO15415 verification constant, resolved on first access.
			/// </summary>
			static IntPtr CD_Verification_ISO15415_jfieldId;

			[global::Android.Runtime.Register ("CD_Verification_ISO15415")]
			public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType CDVerificationISO15415 {
				get {
					if (CD_Verification_ISO15415_jfieldId == IntPtr.Zero)
						CD_Verification_ISO15415_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_Verification_ISO15415", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_Verification_ISO15415_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Cached field ID for the constant that turns verification off, resolved on first
			/// access.
			/// </summary>
			static IntPtr CD_Verification_None_jfieldId;

			[global::Android.Runtime.Register ("CD_Verification_None")]
			public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType CDVerificationNone {
				get {
					if (CD_Verification_None_jfieldId == IntPtr.Zero)
						CD_Verification_None_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CD_Verification_None", "Lcom/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CD_Verification_None_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Class handle for CD_VerificationType, filled by FindClass on the first class_ref
			/// read.
			/// </summary>
			internal static IntPtr java_class_handle;

			/// <summary>
			/// Hides the base class_ref with `new` so static lookups in this class resolve against
			/// the verification enum's Java class.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return JNIEnv.FindClass ("com/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType", ref java_class_handle);
				}
			}

			/// <summary>
			/// Ties the base class to the verification enum's Java class, as in the preprocessing
			/// enum.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (CD_VerificationType); }
			}

			/// <summary>
			/// Wraps an existing Java CD_VerificationType reference. Managed code reaches instances
			/// through the static getters, ValueOf or Values rather than this internal constructor.
			/// </summary>
			internal CD_VerificationType (IntPtr javaReference, JniHandleOwnership transfer) : 
					base (javaReference, transfer)
			{
			}

			/// <summary>
			/// Cached valueOf method ID scoped to the verification enum.
			/// </summary>
			static IntPtr id_valueOf_Ljava_lang_String_;
			[global::Android.Runtime.Register ("valueOf", "(Ljava/lang/String;)Lcom/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType;", "")]
			public static unsafe global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType ValueOf (string p0)
			{
				// Resolved on first use and reused by every later ValueOf call.
				if (id_valueOf_Ljava_lang_String_ == IntPtr.Zero)
					id_valueOf_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "valueOf", "(Ljava/lang/String;)Lcom/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType;");
				IntPtr native_p0 = JNIEnv.NewString (p0);
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (native_p0);
					// The static call uses the one argument prepared above, and the returned
					// reference passes to the wrapper with TransferLocalRef.
					global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType __ret = global::Java.Lang.Object.GetObject<global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType> (JNIEnv.CallStaticObjectMethod  (class_ref, id_valueOf_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
					return __ret;
				} finally {
					// Releases the temporary Java string whether the call returned or threw.
					JNIEnv.DeleteLocalRef (native_p0);
				}
			}

			/// <summary>
			/// Cached values method ID for the verification enum.
			/// </summary>
			static IntPtr id_values;
			[global::Android.Runtime.Register ("values", "()[Lcom/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType;", "")]
			public static global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType[] Values ()
			{
				if (id_values == IntPtr.Zero)
					id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/rensanor/decoder/CortexDecoderLibrary$CD_VerificationType;");
				// The result holds one wrapper per Java constant, in the order the Java enum
				// declares them.
				return (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Rensanor.Decoder.CortexDecoderLibrary.CD_VerificationType));
			}
		}
	}
}
