/*
 * Exposes the static methods and the static int field nonce of the Java class
 * com/rensanor/util/Utilities to C#, with each member forwarding a single call over JNI. Every
 * wrapper follows the same order. It fetches and caches the JNI method ID on first use, turns
 * managed arguments into JNI values (copying arrays and strings into new Java local references)
 * and makes the static call. It then converts the result to a managed value or wrapper, and in a
 * finally block copies arrays back, deletes temporary references and keeps argument wrappers
 * alive. All members go through class_ref, which resolves the Java class once and reuses that
 * handle afterwards. Array arguments are copied in both directions on every call, so writes the
 * Java side makes appear in the caller's array, at the cost of two full copies.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Java.Interop;
using Java.Nio;

namespace Com.Rensanor.Util {
	/// <summary>
	/// Binds the existing Java class com/rensanor/util/Utilities. DoNotGenerateAcw stops the build
	/// from generating a Java wrapper for this type, so the Java class must already exist in the
	/// bound library. Every member is a static thin call through JNI. Method IDs are looked up once
	/// on first use and then reused.
	/// </summary>
	[Register ("com/rensanor/util/Utilities", DoNotGenerateAcw = true)]
	public class Utilities : Java.Lang.Object {

		/// <summary>
		/// JNI field ID for the Java static field nonce. Zero means it has not been looked up yet,
		/// and the getter and setter of Nonce share this one cache.
		/// </summary>
		static IntPtr nonce_jfieldId;
		/// <summary>
		/// Filled through the ref parameter of FindClass in class_ref on first use and returned
		/// from it on later calls, so the class is looked up by name only once.
		/// </summary>
		internal static IntPtr java_class_handle;

		/// <summary>
		/// Constructor ID used only when the object being built is exactly Utilities. The subclass
		/// path in the public constructor creates its instance by signature and never reads this
		/// field.
		/// </summary>
		static IntPtr id_ctor;
		/// <summary>
		/// One cached method ID per Java method, named after the method and its JNI signature. Each
		/// field stays zero until its wrapper first runs, and is then reused. The overloads of
		/// fixRect and fixSize get separate fields because GetStaticMethodID resolves a method by
		/// name plus signature, and the IDs are not interchangeable.
		/// </summary>
		static IntPtr id_NV21ToRGB32_arrayBarrayIII;
		static IntPtr id_RGB32From8bitGrayscale_arrayIarrayB;
		static IntPtr id_RGB32To8bitGrayscale_arrayIarrayB;
		static IntPtr id_RGB32ToGrayscale_arrayI;
		static IntPtr id_byteToInt_B;
		static IntPtr id_bytesToInt_BBBB;
		static IntPtr id_checkAndRenameLicenseFileOnDevice_Landroid_content_Context_;
		static IntPtr id_checkIfLicenseFileExistsInExtStrgDirectory_Landroid_content_Context_;
		static IntPtr id_configurationCodeParser_Landroid_content_Context_Ljava_lang_String_;
		static IntPtr id_configurationLicParser_Landroid_content_Context_Ljava_lang_String_;
		static IntPtr id_convertArrayToByteBuffer_arrayC;
		static IntPtr id_convertImageToGrayScale_Landroid_graphics_Bitmap_;
		static IntPtr id_convertLicenseResponseCodeToLicenseStatusCode_I;
		static IntPtr id_convertStringToByteBuffer_Ljava_lang_String_;
		static IntPtr id_fastGetBitmap_arrayBII;
		static IntPtr id_fixRect_Landroid_graphics_Rect_Lcom_rensanor_camera_CameraWrapper_;
		static IntPtr id_fixRect_Landroid_graphics_RectF_Lcom_rensanor_camera_CameraWrapper_;
		static IntPtr id_fixSize_Lcom_rensanor_util_Size_Lcom_rensanor_camera_CameraWrapper_;
		static IntPtr id_fixSize_IILcom_rensanor_camera_CameraWrapper_;
		static IntPtr id_getClosestPreviewSize_Landroid_hardware_Camera_II;
		static IntPtr id_getClosestPreviewSizeROICamera1_Ljava_util_List_IID;
		static IntPtr id_getClosestPreviewSizeROICamera2_arrayLandroid_util_Size_IID;
		static IntPtr id_getDisplayRotation_Landroid_content_Context_;
		static IntPtr id_getLicenseContentString_Landroid_content_Context_;
		static IntPtr id_getLicensedExtendedSym_Landroid_content_Context_IZ;
		static IntPtr id_getLicensedPerformanceSet_I;
		static IntPtr id_getLicensedSym_Landroid_content_Context_IZ;
		static IntPtr id_makeAsciiString_arrayB;
		static IntPtr id_makeStringUsingCharset_arrayBLjava_lang_String_;
		static IntPtr id_readRawByteBufferFile_Ljava_lang_String_Ljava_nio_ByteBuffer_;
		static IntPtr id_reallyFastGetBitmap_arrayBII;
		static IntPtr id_resolutionToSize_Lcom_rensanor_camera_Resolution_;
		static IntPtr id_rotateBitmapToMatchCamera_Landroid_graphics_Bitmap_Landroid_content_Context_;
		static IntPtr id_rotateBytesToMatchCamera_arrayBIILandroid_content_Context_;
		static IntPtr id_rotateRgbToMatchCamera_arrayIIILandroid_content_Context_;
		static IntPtr id_saveJpeg_Landroid_content_Context_Ljava_lang_String_Landroid_graphics_Bitmap_;
		static IntPtr id_savePng_Landroid_content_Context_Ljava_lang_String_Landroid_graphics_Bitmap_;
		static IntPtr id_saveRawByteBuffer_Landroid_content_Context_Ljava_lang_String_Ljava_nio_ByteBuffer_;
		static IntPtr id_stringFromSymbologyType_Lcom_rensanor_symbology_SymbologyType_;
		static IntPtr id_symbologyHandle_Lcom_rensanor_symbology_SymbologyType_;

		[Register ("nonce")]
		public static int Nonce {
			// No value is cached on the managed side, so a read always sees the current Java
			// value, including changes made by Java code.
			get {
				// Whichever accessor runs first performs the lookup. The "I" descriptor means the
				// Java field must be an int, or the lookup fails.
				if (nonce_jfieldId == IntPtr.Zero)
					nonce_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "nonce", "I");
				return JNIEnv.GetStaticIntField (class_ref, nonce_jfieldId);
			}
			set {
				if (nonce_jfieldId == IntPtr.Zero)
					nonce_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "nonce", "I");
				// Writes straight into the Java static field, so Java code reading nonce sees the
				// new value at once.
				JNIEnv.SetStaticField (class_ref, nonce_jfieldId, value);
			}
		}

		/// <summary>
		/// Every member passes this to its JNI calls. FindClass with a ref to java_class_handle
		/// returns the stored handle once it is set, so only the first access searches by class
		/// name.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/rensanor/util/Utilities", ref java_class_handle);
			}
		}

		/// <summary>
		/// Reports the Java class of this binding to the Java.Lang.Object base, paired with
		/// ThresholdType below.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override Type ThresholdType {
			get { return typeof (Utilities); }
		}

		/// <summary>
		/// Used when an existing Java reference is wrapped. transfer tells the base whether the
		/// wrapper takes over the reference passed in javaReference or leaves it to the caller.
		/// </summary>
		protected Utilities (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Base receives IntPtr.Zero so no handle exists yet. One of the two creation paths below
		/// then attaches a Java object.
		/// </summary>
		[Register (".ctor", "()V", "")]
		public Utilities () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle is already present when the wrapper was attached to an existing Java object
			// before this body ran. Creating a second Java object here would orphan that one.
			if (Handle != IntPtr.Zero)
				return;

			// For a managed subclass, the instance is created from the Java type registered for
			// GetType(), using the "()V" signature, instead of the cached id_ctor of this exact
			// class.
			if (GetType () != typeof (Utilities)) {
				// TransferLocalRef hands the new local reference to this wrapper, so it is not
				// deleted separately.
				SetHandle (
					JNIEnv.StartCreateInstance (GetType (), "()V", Array.Empty<JValue> ()),
					JniHandleOwnership.TransferLocalRef);
				// Creation is split in two steps. The object is allocated and attached via
				// SetHandle first, and only then does FinishCreateInstance run the Java
				// constructor, so the managed peer is registered before constructor code executes.
				JNIEnv.FinishCreateInstance (Handle, "()V", Array.Empty<JValue> ());
				return;
			}

			// The exact-type path looks up <init> once and reuses the ID for every later new
			// Utilities().
			if (id_ctor == IntPtr.Zero)
				id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
			SetHandle (
				JNIEnv.StartCreateInstance (class_ref, id_ctor, Array.Empty<JValue> ()),
				JniHandleOwnership.TransferLocalRef);
			// Runs the Java constructor on the already attached handle, in the same two-step order
			// as the subclass path.
			JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor, Array.Empty<JValue> ());
		}

		[Register ("NV21ToRGB32", "([B[III)V", "")]
		public static unsafe void NV21ToRGB32 (byte[] nv21, int[] rgb, int width, int height)
		{
			// The lookup happens on the first call only. If the Java class lacks this name and
			// signature, the failure surfaces here on that first call.
			if (id_NV21ToRGB32_arrayBarrayIII == IntPtr.Zero)
				id_NV21ToRGB32_arrayBarrayIII = JNIEnv.GetStaticMethodID (class_ref, "NV21ToRGB32", "([B[III)V");
			// Each managed array is copied into a fresh Java array, so the Java method works on
			// copies and not on the caller's memory. In the NV21 layout a 640x480 frame is
			// 640*480*3/2 = 460800 bytes, and that whole block is copied in here and copied back
			// again in finally.
			IntPtr native_nv21 = JNIEnv.NewArray (nv21);
			IntPtr native_rgb = JNIEnv.NewArray (rgb);
			try {
				// Arguments live on the stack for the duration of the call only, which needs the
				// unsafe context and avoids a heap allocation per call.
				JValue* args = stackalloc JValue [4];
				args [0] = new JValue (native_nv21);
				args [1] = new JValue (native_rgb);
				args [2] = new JValue (width);
				args [3] = new JValue (height);
				// If the Java method throws, the finally block still copies the arrays back and
				// releases the local references.
				JNIEnv.CallStaticVoidMethod (class_ref, id_NV21ToRGB32_arrayBarrayIII, args);
			} finally {
				// The copy-back is how rgb receives its output, because the Java method returns
				// void. The null checks skip copy-back and deletion for an argument that was null.
				if (nv21 != null) {
					JNIEnv.CopyArray (native_nv21, nv21);
					JNIEnv.DeleteLocalRef (native_nv21);
				}
				if (rgb != null) {
					JNIEnv.CopyArray (native_rgb, rgb);
					JNIEnv.DeleteLocalRef (native_rgb);
				}
				// Holds the managed arrays until the copy-back has finished.
				GC.KeepAlive (nv21);
				GC.KeepAlive (rgb);
			}
		}

		[Register ("RGB32From8bitGrayscale", "([I[B)V", "")]
		public static unsafe void RGB32From8bitGrayscale (int[] rgb, byte[] grayscale)
		{
			// Has the same JNI signature as RGB32To8bitGrayscale below but a different Java name,
			// so the two cannot share a cached ID.
			if (id_RGB32From8bitGrayscale_arrayIarrayB == IntPtr.Zero)
				id_RGB32From8bitGrayscale_arrayIarrayB = JNIEnv.GetStaticMethodID (class_ref, "RGB32From8bitGrayscale", "([I[B)V");
			IntPtr native_rgb = JNIEnv.NewArray (rgb);
			IntPtr native_grayscale = JNIEnv.NewArray (grayscale);
			try {
				JValue* args = stackalloc JValue [2];
				args [0] = new JValue (native_rgb);
				args [1] = new JValue (native_grayscale);
				// Both arrays are copied back afterwards, whichever one the Java method writes, so
				// both pay for a full round trip.
				JNIEnv.CallStaticVoidMethod (class_ref, id_RGB32From8bitGrayscale_arrayIarrayB, args);
			} finally {
				if (rgb != null) {
					JNIEnv.CopyArray (native_rgb, rgb);
					JNIEnv.DeleteLocalRef (native_rgb);
				}
				if (grayscale != null) {
					JNIEnv.CopyArray (native_grayscale, grayscale);
					JNIEnv.DeleteLocalRef (native_grayscale);
				}
				GC.KeepAlive (rgb);
				GC.KeepAlive (grayscale);
			}
		}

		[Register ("RGB32To8bitGrayscale", "([I[B)V", "")]
		public static unsafe void RGB32To8bitGrayscale (int[] rgb, byte[] grayscale)
		{
			// Arguments go in the same order as in RGB32From8bitGrayscale: rgb first, grayscale
			// second. The differing element types stop the two from being swapped at compile time.
			if (id_RGB32To8bitGrayscale_arrayIarrayB == IntPtr.Zero)
				id_RGB32To8bitGrayscale_arrayIarrayB = JNIEnv.GetStaticMethodID (class_ref, "RGB32To8bitGrayscale", "([I[B)V");
			IntPtr native_rgb = JNIEnv.NewArray (rgb);
			IntPtr native_grayscale = JNIEnv.NewArray (grayscale);
			try {
				JValue* args = stackalloc JValue [2];
				args [0] = new JValue (native_rgb);
				args [1] = new JValue (native_grayscale);
				// Output, if any, reaches the caller only through the copy-back in finally.
				JNIEnv.CallStaticVoidMethod (class_ref, id_RGB32To8bitGrayscale_arrayIarrayB, args);
			} finally {
				if (rgb != null) {
					JNIEnv.CopyArray (native_rgb, rgb);
					JNIEnv.DeleteLocalRef (native_rgb);
				}
				if (grayscale != null) {
					JNIEnv.CopyArray (native_grayscale, grayscale);
					JNIEnv.DeleteLocalRef (native_grayscale);
				}
				GC.KeepAlive (rgb);
				GC.KeepAlive (grayscale);
			}
		}

		[Register ("RGB32ToGrayscale", "([I)V", "")]
		public static unsafe void RGB32ToGrayscale (int[] rgb)
		{
			// With a single array and a void result, the converted pixels exist only in the copy
			// of rgb that finally writes back over the caller's array.
			if (id_RGB32ToGrayscale_arrayI == IntPtr.Zero)
				id_RGB32ToGrayscale_arrayI = JNIEnv.GetStaticMethodID (class_ref, "RGB32ToGrayscale", "([I)V");
			IntPtr native_rgb = JNIEnv.NewArray (rgb);
			try {
				JValue* args = stackalloc JValue [1];
				args [0] = new JValue (native_rgb);
				JNIEnv.CallStaticVoidMethod (class_ref, id_RGB32ToGrayscale_arrayI, args);
			} finally {
				// When rgb is null there is no copy-back, so the call cannot produce output for
				// the caller.
				if (rgb != null) {
					JNIEnv.CopyArray (native_rgb, rgb);
					JNIEnv.DeleteLocalRef (native_rgb);
				}
				GC.KeepAlive (rgb);
			}
		}

		[Register ("byteToInt", "(B)I", "")]
		public static unsafe int ByteToInt (sbyte value)
		{
			// Java's byte is signed, which is why the parameter is sbyte. A managed byte 255 has
			// to be passed as unchecked((sbyte)255), which is -1.
			if (id_byteToInt_B == IntPtr.Zero)
				id_byteToInt_B = JNIEnv.GetStaticMethodID (class_ref, "byteToInt", "(B)I");
			JValue* args = stackalloc JValue [1];
			args [0] = new JValue (value);
			// No try/finally is needed, because a primitive argument leaves no local reference to
			// delete and no wrapper to keep alive.
			return JNIEnv.CallStaticIntMethod (class_ref, id_byteToInt_B, args);
		}

		[Register ("bytesToInt", "(BBBB)I", "")]
		public static unsafe int BytesToInt (sbyte byte0, sbyte byte1, sbyte byte2, sbyte byte3)
		{
			// The four values are passed to Java in the order byte0 to byte3, and how they combine
			// into the int is decided there. Each sbyte is limited to -128..127, just as in
			// ByteToInt.
			if (id_bytesToInt_BBBB == IntPtr.Zero)
				id_bytesToInt_BBBB = JNIEnv.GetStaticMethodID (class_ref, "bytesToInt", "(BBBB)I");
			JValue* args = stackalloc JValue [4];
			args [0] = new JValue (byte0);
			args [1] = new JValue (byte1);
			args [2] = new JValue (byte2);
			args [3] = new JValue (byte3);
			return JNIEnv.CallStaticIntMethod (class_ref, id_bytesToInt_BBBB, args);
		}

		[Register ("checkAndRenameLicenseFileOnDevice", "(Landroid/content/Context;)Z", "")]
		public static unsafe bool CheckAndRenameLicenseFileOnDevice (Context context)
		{
			if (id_checkAndRenameLicenseFileOnDevice_Landroid_content_Context_ == IntPtr.Zero)
				id_checkAndRenameLicenseFileOnDevice_Landroid_content_Context_ = JNIEnv.GetStaticMethodID (class_ref, "checkAndRenameLicenseFileOnDevice", "(Landroid/content/Context;)Z");
			// The Context is passed as a reference to its Java object, not copied. The try/finally
			// exists only for the KeepAlive.
			try {
				JValue* args = stackalloc JValue [1];
				args [0] = new JValue (context);
				// The jboolean result is returned as a managed bool.
				return JNIEnv.CallStaticBooleanMethod (class_ref, id_checkAndRenameLicenseFileOnDevice_Landroid_content_Context_, args);
			} finally {
				// Keeps the Context wrapper from being finalized, which would release its Java
				// handle while the call is still using it.
				GC.KeepAlive (context);
			}
		}

		[Register ("checkIfLicenseFileExistsInExtStrgDirectory", "(Landroid/content/Context;)Z", "")]
		public static unsafe bool CheckIfLicenseFileExistsInExtStrgDirectory (Context context)
		{
			if (id_checkIfLicenseFileExistsInExtStrgDirectory_Landroid_content_Context_ == IntPtr.Zero)
				id_checkIfLicenseFileExistsInExtStrgDirectory_Landroid_content_Context_ = JNIEnv.GetStaticMethodID (class_ref, "checkIfLicenseFileExistsInExtStrgDirectory", "(Landroid/content/Context;)Z");
			try {
				JValue* args = stackalloc JValue [1];
				args [0] = new JValue (context);
				return JNIEnv.CallStaticBooleanMethod (class_ref, id_checkIfLicenseFileExistsInExtStrgDirectory_Landroid_content_Context_, args);
			} finally {
				GC.KeepAlive (context);
			}
		}

		[Register ("configurationCodeParser", "(Landroid/content/Context;Ljava/lang/String;)V", "")]
		public static unsafe void ConfigurationCodeParser (Context context, string code)
		{
			if (id_configurationCodeParser_Landroid_content_Context_Ljava_lang_String_ == IntPtr.Zero)
				id_configurationCodeParser_Landroid_content_Context_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "configurationCodeParser", "(Landroid/content/Context;Ljava/lang/String;)V");
			// Creates a Java string local reference before the try, so finally can always delete
			// it.
			IntPtr native_code = JNIEnv.NewString (code);
			try {
				JValue* args = stackalloc JValue [2];
				args [0] = new JValue (context);
				args [1] = new JValue (native_code);
				// The method returns void, so its effects stay on the Java side.
				JNIEnv.CallStaticVoidMethod (class_ref, id_configurationCodeParser_Landroid_content_Context_Ljava_lang_String_, args);
			} finally {
				// Frees the temporary string even when the call throws. Leaked local references
				// would otherwise pile up until the native frame returns.
				JNIEnv.DeleteLocalRef (native_code);
				GC.KeepAlive (context);
			}
		}

		[Register ("configurationLicParser", "(Landroid/content/Context;Ljava/lang/String;)Ljava/lang/String;", "")]
		public static unsafe string ConfigurationLicParser (Context context, string license)
		{
			if (id_configurationLicParser_Landroid_content_Context_Ljava_lang_String_ == IntPtr.Zero)
				id_configurationLicParser_Landroid_content_Context_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "configurationLicParser", "(Landroid/content/Context;Ljava/lang/String;)Ljava/lang/String;");
			// Like ConfigurationCodeParser, the managed string becomes a temporary Java string
			// that finally deletes.
			IntPtr native_license = JNIEnv.NewString (license);
			try {
				JValue* args = stackalloc JValue [2];
				args [0] = new JValue (context);
				args [1] = new JValue (native_license);
				// GetString with TransferLocalRef turns the returned Java string into a managed
				// string and releases the returned reference as well.
				return JNIEnv.GetString (JNIEnv.CallStaticObjectMethod (class_ref, id_configurationLicParser_Landroid_content_Context_Ljava_lang_String_, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_license);
				GC.KeepAlive (context);
			}
		}

		[Register ("convertArrayToByteBuffer", "([C)Ljava/nio/ByteBuffer;", "")]
		public static unsafe ByteBuffer ConvertArrayToByteBuffer (char[] chars)
		{
			if (id_convertArrayToByteBuffer_arrayC == IntPtr.Zero)
				id_convertArrayToByteBuffer_arrayC = JNIEnv.GetStaticMethodID (class_ref, "convertArrayToByteBuffer", "([C)Ljava/nio/ByteBuffer;");
			// The char array is copied into a Java char[] and copied back after the call, even
			// though the result comes back as a separate ByteBuffer.
			IntPtr native_chars = JNIEnv.NewArray (chars);
			try {
				JValue* args = stackalloc JValue [1];
				args [0] = new JValue (native_chars);
				// The returned ByteBuffer wrapper takes ownership of the returned local reference
				// through TransferLocalRef, so there is nothing extra to delete.
				return GetObject<ByteBuffer> (JNIEnv.CallStaticObjectMethod (class_ref, id_convertArrayToByteBuffer_arrayC, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				if (chars != null) {
					JNIEnv.CopyArray (native_chars, chars);
					JNIEnv.DeleteLocalRef (native_chars);
				}
				GC.KeepAlive (chars);
			}
		}

		[Register ("convertImageToGrayScale", "(Landroid/graphics/Bitmap;)Landroid/graphics/Bitmap;", "")]
		public static unsafe Bitmap ConvertImageToGrayScale (Bitmap image)
		{
			if (id_convertImageToGrayScale_Landroid_graphics_Bitmap_ == IntPtr.Zero)
				id_convertImageToGrayScale_Landroid_graphics_Bitmap_ = JNIEnv.GetStaticMethodID (class_ref, "convertImageToGrayScale", "(Landroid/graphics/Bitmap;)Landroid/graphics/Bitmap;");
			// The Bitmap is passed by reference, so no pixel data crosses the boundary in either
			// direction.
			try {
				JValue* args = stackalloc JValue [1];
				args [0] = new JValue (image);
				// Returns a wrapper for whatever Bitmap reference Java hands back, owned through
				// TransferLocalRef.
				return GetObject<Bitmap> (JNIEnv.CallStaticObjectMethod (class_ref, id_convertImageToGrayScale_Landroid_graphics_Bitmap_, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (image);
			}
		}

		[Register ("convertLicenseResponseCodeToLicenseStatusCode", "(I)Lcom/rensanor/licensing/LicenseStatusCode;", "")]
		public static unsafe Com.Rensanor.Licensing.LicenseStatusCode ConvertLicenseResponseCodeToLicenseStatusCode (int responseCode)
		{
			if (id_convertLicenseResponseCodeToLicenseStatusCode_I == IntPtr.Zero)
				id_convertLicenseResponseCodeToLicenseStatusCode_I = JNIEnv.GetStaticMethodID (class_ref, "convertLicenseResponseCodeToLicenseStatusCode", "(I)Lcom/rensanor/licensing/LicenseStatusCode;");
			// An int is the only argument and the result is wrapped with TransferLocalRef, so no
			// try/finally is needed.
			JValue* args = stackalloc JValue [1];
			args [0] = new JValue (responseCode);
			// The result is the Java object returned for responseCode, wrapped as
			// Com.Rensanor.Licensing.LicenseStatusCode.
			return GetObject<Com.Rensanor.Licensing.LicenseStatusCode> (JNIEnv.CallStaticObjectMethod (class_ref, id_convertLicenseResponseCodeToLicenseStatusCode_I, args), JniHandleOwnership.TransferLocalRef);
		}

		[Register ("convertStringToByteBuffer", "(Ljava/lang/String;)Ljava/nio/ByteBuffer;", "")]
		public static unsafe ByteBuffer ConvertStringToByteBuffer (string text)
		{
			if (id_convertStringToByteBuffer_Ljava_lang_String_ == IntPtr.Zero)
				id_convertStringToByteBuffer_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "convertStringToByteBuffer", "(Ljava/lang/String;)Ljava/nio/ByteBuffer;");
			// The temporary Java string is the only resource here. Since the argument is a plain
			// managed string with no Java wrapper, there is no KeepAlive.
			IntPtr native_text = JNIEnv.NewString (text);
			try {
				JValue* args = stackalloc JValue [1];
				args [0] = new JValue (native_text);
				return GetObject<ByteBuffer> (JNIEnv.CallStaticObjectMethod (class_ref, id_convertStringToByteBuffer_Ljava_lang_String_, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_text);
			}
		}

		[Register ("fastGetBitmap", "([BII)Landroid/graphics/Bitmap;", "")]
		public static unsafe Bitmap FastGetBitmap (byte[] data, int width, int height)
		{
			if (id_fastGetBitmap_arrayBII == IntPtr.Zero)
				id_fastGetBitmap_arrayBII = JNIEnv.GetStaticMethodID (class_ref, "fastGetBitmap", "([BII)Landroid/graphics/Bitmap;");
			// Same signature as ReallyFastGetBitmap further down, but a separate Java method. data
			// is copied in before the call and copied back after it.
			IntPtr native_data = JNIEnv.NewArray (data);
			try {
				JValue* args = stackalloc JValue [3];
				args [0] = new JValue (native_data);
				args [1] = new JValue (width);
				args [2] = new JValue (height);
				// The Bitmap is built on the Java side from the copied bytes and wrapped here,
				// taking ownership of its reference.
				return GetObject<Bitmap> (JNIEnv.CallStaticObjectMethod (class_ref, id_fastGetBitmap_arrayBII, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				if (data != null) {
					JNIEnv.CopyArray (native_data, data);
					JNIEnv.DeleteLocalRef (native_data);
				}
				GC.KeepAlive (data);
			}
		}

		[Register ("fixRect", "(Landroid/graphics/Rect;Lcom/rensanor/camera/CameraWrapper;)Landroid/graphics/Rect;", "")]
		public static unsafe Rect FixRect (Rect rect, Com.Rensanor.Camera.ICameraWrapper camera)
		{
			// Rect and RectF map to different JNI signatures, so each FixRect overload resolves
			// and caches its own method ID.
			if (id_fixRect_Landroid_graphics_Rect_Lcom_rensanor_camera_CameraWrapper_ == IntPtr.Zero)
				id_fixRect_Landroid_graphics_Rect_Lcom_rensanor_camera_CameraWrapper_ = JNIEnv.GetStaticMethodID (class_ref, "fixRect", "(Landroid/graphics/Rect;Lcom/rensanor/camera/CameraWrapper;)Landroid/graphics/Rect;");
			try {
				JValue* args = stackalloc JValue [2];
				args [0] = new JValue (rect);
				// The camera parameter is the managed interface type, but the JNI signature
				// requires the Java object behind it to be a com/rensanor/camera/CameraWrapper.
				args [1] = new JValue (camera);
				return GetObject<Rect> (JNIEnv.CallStaticObjectMethod (class_ref, id_fixRect_Landroid_graphics_Rect_Lcom_rensanor_camera_CameraWrapper_, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (rect);
				GC.KeepAlive (camera);
			}
		}

		[Register ("fixRect", "(Landroid/graphics/RectF;Lcom/rensanor/camera/CameraWrapper;)Landroid/graphics/RectF;", "")]
		public static unsafe RectF FixRect (RectF rect, Com.Rensanor.Camera.ICameraWrapper camera)
		{
			// RectF overload, handled exactly like the Rect overload above but with its own cached
			// ID and result type.
			if (id_fixRect_Landroid_graphics_RectF_Lcom_rensanor_camera_CameraWrapper_ == IntPtr.Zero)
				id_fixRect_Landroid_graphics_RectF_Lcom_rensanor_camera_CameraWrapper_ = JNIEnv.GetStaticMethodID (class_ref, "fixRect", "(Landroid/graphics/RectF;Lcom/rensanor/camera/CameraWrapper;)Landroid/graphics/RectF;");
			try {
				JValue* args = stackalloc JValue [2];
				args [0] = new JValue (rect);
				args [1] = new JValue (camera);
				return GetObject<RectF> (JNIEnv.CallStaticObjectMethod (class_ref, id_fixRect_Landroid_graphics_RectF_Lcom_rensanor_camera_CameraWrapper_, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (rect);
				GC.KeepAlive (camera);
			}
		}

		[Register ("fixSize", "(Lcom/rensanor/util/Size;Lcom/rensanor/camera/CameraWrapper;)Lcom/rensanor/util/Size;", "")]
		public static unsafe Size FixSize (Size size, Com.Rensanor.Camera.ICameraWrapper camera)
		{
			// Size here resolves to Com.Rensanor.Util.Size, matching com/rensanor/util/Size in the
			// signature, and not Android.Util.Size.
			if (id_fixSize_Lcom_rensanor_util_Size_Lcom_rensanor_camera_CameraWrapper_ == IntPtr.Zero)
				id_fixSize_Lcom_rensanor_util_Size_Lcom_rensanor_camera_CameraWrapper_ = JNIEnv.GetStaticMethodID (class_ref, "fixSize", "(Lcom/rensanor/util/Size;Lcom/rensanor/camera/CameraWrapper;)Lcom/rensanor/util/Size;");
			try {
				JValue* args = stackalloc JValue [2];
				args [0] = new JValue (size);
				args [1] = new JValue (camera);
				return GetObject<Size> (JNIEnv.CallStaticObjectMethod (class_ref, id_fixSize_Lcom_rensanor_util_Size_Lcom_rensanor_camera_CameraWrapper_, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (size);
				GC.KeepAlive (camera);
			}
		}

		[Register ("fixSize", "(IILcom/rensanor/camera/CameraWrapper;)Lcom/rensanor/util/Size;", "")]
		public static unsafe Size FixSize (int width, int height, Com.Rensanor.Camera.ICameraWrapper camera)
		{
			// The overload that takes separate width and height returns the same Size type. Only
			// camera needs a KeepAlive, because ints hold no reference.
			if (id_fixSize_IILcom_rensanor_camera_CameraWrapper_ == IntPtr.Zero)
				id_fixSize_IILcom_rensanor_camera_CameraWrapper_ = JNIEnv.GetStaticMethodID (class_ref, "fixSize", "(IILcom/rensanor/camera/CameraWrapper;)Lcom/rensanor/util/Size;");
			try {
				JValue* args = stackalloc JValue [3];
				args [0] = new JValue (width);
				args [1] = new JValue (height);
				args [2] = new JValue (camera);
				return GetObject<Size> (JNIEnv.CallStaticObjectMethod (class_ref, id_fixSize_IILcom_rensanor_camera_CameraWrapper_, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (camera);
			}
		}

		[Register ("getClosestPreviewSize", "(Landroid/hardware/Camera;II)Lcom/rensanor/util/Size;", "")]
		public static unsafe Size GetClosestPreviewSize (Android.Hardware.Camera camera, int width, int height)
		{
			// Takes the Android.Hardware.Camera object itself, passed by reference.
			if (id_getClosestPreviewSize_Landroid_hardware_Camera_II == IntPtr.Zero)
				id_getClosestPreviewSize_Landroid_hardware_Camera_II = JNIEnv.GetStaticMethodID (class_ref, "getClosestPreviewSize", "(Landroid/hardware/Camera;II)Lcom/rensanor/util/Size;");
			try {
				JValue* args = stackalloc JValue [3];
				args [0] = new JValue (camera);
				args [1] = new JValue (width);
				args [2] = new JValue (height);
				return GetObject<Size> (JNIEnv.CallStaticObjectMethod (class_ref, id_getClosestPreviewSize_Landroid_hardware_Camera_II, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (camera);
			}
		}

		[Register ("getClosestPreviewSizeROICamera1", "(Ljava/util/List;IID)Lcom/rensanor/util/Size;", "")]
		public static unsafe Size GetClosestPreviewSizeROICamera1 (IList<Android.Hardware.Camera.Size> sizes, int width, int height, double ratio)
		{
			if (id_getClosestPreviewSizeROICamera1_Ljava_util_List_IID == IntPtr.Zero)
				id_getClosestPreviewSizeROICamera1_Ljava_util_List_IID = JNIEnv.GetStaticMethodID (class_ref, "getClosestPreviewSizeROICamera1", "(Ljava/util/List;IID)Lcom/rensanor/util/Size;");
			// Builds a Java list local reference from sizes. finally deletes it, and nothing is
			// copied back, so any change Java makes to that list does not show up in sizes.
			IntPtr native_sizes = JavaList<Android.Hardware.Camera.Size>.ToLocalJniHandle (sizes);
			try {
				JValue* args = stackalloc JValue [4];
				args [0] = new JValue (native_sizes);
				args [1] = new JValue (width);
				args [2] = new JValue (height);
				// ratio travels as a Java double, matching the D at the end of the signature.
				args [3] = new JValue (ratio);
				return GetObject<Size> (JNIEnv.CallStaticObjectMethod (class_ref, id_getClosestPreviewSizeROICamera1_Ljava_util_List_IID, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_sizes);
				GC.KeepAlive (sizes);
			}
		}

		[Register ("getClosestPreviewSizeROICamera2", "([Landroid/util/Size;IID)Lcom/rensanor/util/Size;", "")]
		public static unsafe Size GetClosestPreviewSizeROICamera2 (Android.Util.Size[] sizes, int width, int height, double ratio)
		{
			if (id_getClosestPreviewSizeROICamera2_arrayLandroid_util_Size_IID == IntPtr.Zero)
				id_getClosestPreviewSizeROICamera2_arrayLandroid_util_Size_IID = JNIEnv.GetStaticMethodID (class_ref, "getClosestPreviewSizeROICamera2", "([Landroid/util/Size;IID)Lcom/rensanor/util/Size;");
			// sizes becomes a Java array of android/util/Size references. Unlike the Camera1
			// variant, the array is copied back after the call.
			IntPtr native_sizes = JNIEnv.NewArray<Android.Util.Size> (sizes);
			try {
				JValue* args = stackalloc JValue [4];
				args [0] = new JValue (native_sizes);
				args [1] = new JValue (width);
				args [2] = new JValue (height);
				args [3] = new JValue (ratio);
				return GetObject<Size> (JNIEnv.CallStaticObjectMethod (class_ref, id_getClosestPreviewSizeROICamera2_arrayLandroid_util_Size_IID, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				// Copy-back and deletion are skipped when sizes is null.
				if (sizes != null) {
					JNIEnv.CopyArray<Android.Util.Size> (native_sizes, sizes);
					JNIEnv.DeleteLocalRef (native_sizes);
				}
				GC.KeepAlive (sizes);
			}
		}

		[Register ("getDisplayRotation", "(Landroid/content/Context;)I", "")]
		public static unsafe int GetDisplayRotation (Context context)
		{
			if (id_getDisplayRotation_Landroid_content_Context_ == IntPtr.Zero)
				id_getDisplayRotation_Landroid_content_Context_ = JNIEnv.GetStaticMethodID (class_ref, "getDisplayRotation", "(Landroid/content/Context;)I");
			try {
				JValue* args = stackalloc JValue [1];
				args [0] = new JValue (context);
				return JNIEnv.CallStaticIntMethod (class_ref, id_getDisplayRotation_Landroid_content_Context_, args);
			} finally {
				GC.KeepAlive (context);
			}
		}

		[Register ("getLicenseContentString", "(Landroid/content/Context;)Ljava/lang/String;", "")]
		public static unsafe string GetLicenseContentString (Context context)
		{
			if (id_getLicenseContentString_Landroid_content_Context_ == IntPtr.Zero)
				id_getLicenseContentString_Landroid_content_Context_ = JNIEnv.GetStaticMethodID (class_ref, "getLicenseContentString", "(Landroid/content/Context;)Ljava/lang/String;");
			try {
				JValue* args = stackalloc JValue [1];
				args [0] = new JValue (context);
				// The string result is converted and its reference released in one step by
				// GetString with TransferLocalRef.
				return JNIEnv.GetString (JNIEnv.CallStaticObjectMethod (class_ref, id_getLicenseContentString_Landroid_content_Context_, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (context);
			}
		}

		[Register ("getLicensedExtendedSym", "(Landroid/content/Context;IZ)Ljava/util/HashSet;", "")]
		public static unsafe Java.Util.HashSet GetLicensedExtendedSym (Context context, int code, bool flag)
		{
			if (id_getLicensedExtendedSym_Landroid_content_Context_IZ == IntPtr.Zero)
				id_getLicensedExtendedSym_Landroid_content_Context_IZ = JNIEnv.GetStaticMethodID (class_ref, "getLicensedExtendedSym", "(Landroid/content/Context;IZ)Ljava/util/HashSet;");
			try {
				JValue* args = stackalloc JValue [3];
				args [0] = new JValue (context);
				args [1] = new JValue (code);
				args [2] = new JValue (flag);
				// code and flag are primitives and need no cleanup, so finally only keeps context
				// alive.
				return GetObject<Java.Util.HashSet> (JNIEnv.CallStaticObjectMethod (class_ref, id_getLicensedExtendedSym_Landroid_content_Context_IZ, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (context);
			}
		}

		[Register ("getLicensedPerformanceSet", "(I)Ljava/util/HashSet;", "")]
		public static unsafe Java.Util.HashSet GetLicensedPerformanceSet (int code)
		{
			// Only primitives go in, so there is no try/finally. The returned set is wrapped with
			// TransferLocalRef.
			if (id_getLicensedPerformanceSet_I == IntPtr.Zero)
				id_getLicensedPerformanceSet_I = JNIEnv.GetStaticMethodID (class_ref, "getLicensedPerformanceSet", "(I)Ljava/util/HashSet;");
			JValue* args = stackalloc JValue [1];
			args [0] = new JValue (code);
			return GetObject<Java.Util.HashSet> (JNIEnv.CallStaticObjectMethod (class_ref, id_getLicensedPerformanceSet_I, args), JniHandleOwnership.TransferLocalRef);
		}

		[Register ("getLicensedSym", "(Landroid/content/Context;IZ)Ljava/util/HashSet;", "")]
		public static unsafe Java.Util.HashSet GetLicensedSym (Context context, int code, bool flag)
		{
			// Same signature and argument handling as GetLicensedExtendedSym, but with its own
			// method ID.
			if (id_getLicensedSym_Landroid_content_Context_IZ == IntPtr.Zero)
				id_getLicensedSym_Landroid_content_Context_IZ = JNIEnv.GetStaticMethodID (class_ref, "getLicensedSym", "(Landroid/content/Context;IZ)Ljava/util/HashSet;");
			try {
				JValue* args = stackalloc JValue [3];
				args [0] = new JValue (context);
				args [1] = new JValue (code);
				args [2] = new JValue (flag);
				return GetObject<Java.Util.HashSet> (JNIEnv.CallStaticObjectMethod (class_ref, id_getLicensedSym_Landroid_content_Context_IZ, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (context);
			}
		}

		[Register ("makeAsciiString", "([B)Ljava/lang/String;", "")]
		public static unsafe string MakeAsciiString (byte[] bytes)
		{
			if (id_makeAsciiString_arrayB == IntPtr.Zero)
				id_makeAsciiString_arrayB = JNIEnv.GetStaticMethodID (class_ref, "makeAsciiString", "([B)Ljava/lang/String;");
			// The byte array is copied in and back even though the method only returns a string.
			IntPtr native_bytes = JNIEnv.NewArray (bytes);
			try {
				JValue* args = stackalloc JValue [1];
				args [0] = new JValue (native_bytes);
				// The returned Java string is converted to a managed string and its local
				// reference released.
				return JNIEnv.GetString (JNIEnv.CallStaticObjectMethod (class_ref, id_makeAsciiString_arrayB, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				if (bytes != null) {
					JNIEnv.CopyArray (native_bytes, bytes);
					JNIEnv.DeleteLocalRef (native_bytes);
				}
				GC.KeepAlive (bytes);
			}
		}

		[Register ("makeStringUsingCharset", "([BLjava/lang/String;)Ljava/lang/String;", "")]
		public static unsafe string MakeStringUsingCharset (byte[] bytes, string charsetName)
		{
			if (id_makeStringUsingCharset_arrayBLjava_lang_String_ == IntPtr.Zero)
				id_makeStringUsingCharset_arrayBLjava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "makeStringUsingCharset", "([BLjava/lang/String;)Ljava/lang/String;");
			// Two temporaries are created: a Java array for bytes and a Java string for
			// charsetName.
			IntPtr native_bytes = JNIEnv.NewArray (bytes);
			IntPtr native_charsetName = JNIEnv.NewString (charsetName);
			try {
				JValue* args = stackalloc JValue [2];
				args [0] = new JValue (native_bytes);
				args [1] = new JValue (native_charsetName);
				return JNIEnv.GetString (JNIEnv.CallStaticObjectMethod (class_ref, id_makeStringUsingCharset_arrayBLjava_lang_String_, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				if (bytes != null) {
					JNIEnv.CopyArray (native_bytes, bytes);
					JNIEnv.DeleteLocalRef (native_bytes);
				}
				// The charset string is deleted without a null check, while the byte array is
				// released only when bytes is non-null.
				JNIEnv.DeleteLocalRef (native_charsetName);
				GC.KeepAlive (bytes);
			}
		}

		[Register ("readRawByteBufferFile", "(Ljava/lang/String;Ljava/nio/ByteBuffer;)Ljava/nio/ByteBuffer;", "")]
		public static unsafe ByteBuffer ReadRawByteBufferFile (string fileName, ByteBuffer buffer)
		{
			if (id_readRawByteBufferFile_Ljava_lang_String_Ljava_nio_ByteBuffer_ == IntPtr.Zero)
				id_readRawByteBufferFile_Ljava_lang_String_Ljava_nio_ByteBuffer_ = JNIEnv.GetStaticMethodID (class_ref, "readRawByteBufferFile", "(Ljava/lang/String;Ljava/nio/ByteBuffer;)Ljava/nio/ByteBuffer;");
			// Only fileName becomes a temporary. buffer is passed as a reference to its existing
			// Java object, so it is not copied.
			IntPtr native_fileName = JNIEnv.NewString (fileName);
			try {
				JValue* args = stackalloc JValue [2];
				args [0] = new JValue (native_fileName);
				args [1] = new JValue (buffer);
				// The ByteBuffer that Java returns gets its own wrapper, owned through
				// TransferLocalRef.
				return GetObject<ByteBuffer> (JNIEnv.CallStaticObjectMethod (class_ref, id_readRawByteBufferFile_Ljava_lang_String_Ljava_nio_ByteBuffer_, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_fileName);
				GC.KeepAlive (buffer);
			}
		}

		[Register ("reallyFastGetBitmap", "([BII)Landroid/graphics/Bitmap;", "")]
		public static unsafe Bitmap ReallyFastGetBitmap (byte[] data, int width, int height)
		{
			// Argument marshaling and copy-back match FastGetBitmap exactly. Only the Java method
			// differs.
			if (id_reallyFastGetBitmap_arrayBII == IntPtr.Zero)
				id_reallyFastGetBitmap_arrayBII = JNIEnv.GetStaticMethodID (class_ref, "reallyFastGetBitmap", "([BII)Landroid/graphics/Bitmap;");
			IntPtr native_data = JNIEnv.NewArray (data);
			try {
				JValue* args = stackalloc JValue [3];
				args [0] = new JValue (native_data);
				args [1] = new JValue (width);
				args [2] = new JValue (height);
				return GetObject<Bitmap> (JNIEnv.CallStaticObjectMethod (class_ref, id_reallyFastGetBitmap_arrayBII, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				if (data != null) {
					JNIEnv.CopyArray (native_data, data);
					JNIEnv.DeleteLocalRef (native_data);
				}
				GC.KeepAlive (data);
			}
		}

		[Register ("resolutionToSize", "(Lcom/rensanor/camera/Resolution;)Lcom/rensanor/util/Size;", "")]
		public static unsafe Size ResolutionToSize (Com.Rensanor.Camera.Resolution resolution)
		{
			// The Resolution wrapper is passed by reference, and the returned
			// com/rensanor/util/Size is wrapped with TransferLocalRef.
			if (id_resolutionToSize_Lcom_rensanor_camera_Resolution_ == IntPtr.Zero)
				id_resolutionToSize_Lcom_rensanor_camera_Resolution_ = JNIEnv.GetStaticMethodID (class_ref, "resolutionToSize", "(Lcom/rensanor/camera/Resolution;)Lcom/rensanor/util/Size;");
			try {
				JValue* args = stackalloc JValue [1];
				args [0] = new JValue (resolution);
				return GetObject<Size> (JNIEnv.CallStaticObjectMethod (class_ref, id_resolutionToSize_Lcom_rensanor_camera_Resolution_, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (resolution);
			}
		}

		[Register ("rotateBitmapToMatchCamera", "(Landroid/graphics/Bitmap;Landroid/content/Context;)Landroid/graphics/Bitmap;", "")]
		public static unsafe Bitmap RotateBitmapToMatchCamera (Bitmap image, Context context)
		{
			if (id_rotateBitmapToMatchCamera_Landroid_graphics_Bitmap_Landroid_content_Context_ == IntPtr.Zero)
				id_rotateBitmapToMatchCamera_Landroid_graphics_Bitmap_Landroid_content_Context_ = JNIEnv.GetStaticMethodID (class_ref, "rotateBitmapToMatchCamera", "(Landroid/graphics/Bitmap;Landroid/content/Context;)Landroid/graphics/Bitmap;");
			try {
				JValue* args = stackalloc JValue [2];
				args [0] = new JValue (image);
				args [1] = new JValue (context);
				return GetObject<Bitmap> (JNIEnv.CallStaticObjectMethod (class_ref, id_rotateBitmapToMatchCamera_Landroid_graphics_Bitmap_Landroid_content_Context_, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (image);
				GC.KeepAlive (context);
			}
		}

		[Register ("rotateBytesToMatchCamera", "([BIILandroid/content/Context;)[B", "")]
		public static unsafe byte[] RotateBytesToMatchCamera (byte[] data, int width, int height, Context context)
		{
			if (id_rotateBytesToMatchCamera_arrayBIILandroid_content_Context_ == IntPtr.Zero)
				id_rotateBytesToMatchCamera_arrayBIILandroid_content_Context_ = JNIEnv.GetStaticMethodID (class_ref, "rotateBytesToMatchCamera", "([BIILandroid/content/Context;)[B");
			// data is copied in and copied back, and the rotated bytes come back separately as the
			// return value.
			IntPtr native_data = JNIEnv.NewArray (data);
			try {
				JValue* args = stackalloc JValue [4];
				args [0] = new JValue (native_data);
				args [1] = new JValue (width);
				args [2] = new JValue (height);
				args [3] = new JValue (context);
				// GetArray copies the returned Java byte[] into a new managed array and releases
				// the reference, so the result is never the same array object as data.
				return (byte[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod (class_ref, id_rotateBytesToMatchCamera_arrayBIILandroid_content_Context_, args), JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				if (data != null) {
					JNIEnv.CopyArray (native_data, data);
					JNIEnv.DeleteLocalRef (native_data);
				}
				GC.KeepAlive (data);
				GC.KeepAlive (context);
			}
		}

		[Register ("rotateRgbToMatchCamera", "([IIILandroid/content/Context;)[I", "")]
		public static unsafe int[] RotateRgbToMatchCamera (int[] rgb, int width, int height, Context context)
		{
			if (id_rotateRgbToMatchCamera_arrayIIILandroid_content_Context_ == IntPtr.Zero)
				id_rotateRgbToMatchCamera_arrayIIILandroid_content_Context_ = JNIEnv.GetStaticMethodID (class_ref, "rotateRgbToMatchCamera", "([IIILandroid/content/Context;)[I");
			// Same flow as RotateBytesToMatchCamera, but for int[] pixels.
			IntPtr native_rgb = JNIEnv.NewArray (rgb);
			try {
				JValue* args = stackalloc JValue [4];
				args [0] = new JValue (native_rgb);
				args [1] = new JValue (width);
				args [2] = new JValue (height);
				args [3] = new JValue (context);
				// The returned Java int[] is copied into a new managed int[], separate from rgb.
				return (int[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod (class_ref, id_rotateRgbToMatchCamera_arrayIIILandroid_content_Context_, args), JniHandleOwnership.TransferLocalRef, typeof (int));
			} finally {
				if (rgb != null) {
					JNIEnv.CopyArray (native_rgb, rgb);
					JNIEnv.DeleteLocalRef (native_rgb);
				}
				GC.KeepAlive (rgb);
				GC.KeepAlive (context);
			}
		}

		[Register ("saveJpeg", "(Landroid/content/Context;Ljava/lang/String;Landroid/graphics/Bitmap;)V", "")]
		public static unsafe void SaveJpeg (Context context, string fileName, Bitmap image)
		{
			if (id_saveJpeg_Landroid_content_Context_Ljava_lang_String_Landroid_graphics_Bitmap_ == IntPtr.Zero)
				id_saveJpeg_Landroid_content_Context_Ljava_lang_String_Landroid_graphics_Bitmap_ = JNIEnv.GetStaticMethodID (class_ref, "saveJpeg", "(Landroid/content/Context;Ljava/lang/String;Landroid/graphics/Bitmap;)V");
			// fileName becomes a temporary Java string that finally deletes. context and image are
			// only kept alive.
			IntPtr native_fileName = JNIEnv.NewString (fileName);
			try {
				JValue* args = stackalloc JValue [3];
				args [0] = new JValue (context);
				args [1] = new JValue (native_fileName);
				args [2] = new JValue (image);
				// The method returns void, so whatever Java does with the file stays on the Java
				// side.
				JNIEnv.CallStaticVoidMethod (class_ref, id_saveJpeg_Landroid_content_Context_Ljava_lang_String_Landroid_graphics_Bitmap_, args);
			} finally {
				JNIEnv.DeleteLocalRef (native_fileName);
				GC.KeepAlive (context);
				GC.KeepAlive (image);
			}
		}

		[Register ("savePng", "(Landroid/content/Context;Ljava/lang/String;Landroid/graphics/Bitmap;)V", "")]
		public static unsafe void SavePng (Context context, string fileName, Bitmap image)
		{
			if (id_savePng_Landroid_content_Context_Ljava_lang_String_Landroid_graphics_Bitmap_ == IntPtr.Zero)
				id_savePng_Landroid_content_Context_Ljava_lang_String_Landroid_graphics_Bitmap_ = JNIEnv.GetStaticMethodID (class_ref, "savePng", "(Landroid/content/Context;Ljava/lang/String;Landroid/graphics/Bitmap;)V");
			// Same argument handling as SaveJpeg, but calling the Java method savePng.
			IntPtr native_fileName = JNIEnv.NewString (fileName);
			try {
				JValue* args = stackalloc JValue [3];
				args [0] = new JValue (context);
				args [1] = new JValue (native_fileName);
				args [2] = new JValue (image);
				JNIEnv.CallStaticVoidMethod (class_ref, id_savePng_Landroid_content_Context_Ljava_lang_String_Landroid_graphics_Bitmap_, args);
			} finally {
				JNIEnv.DeleteLocalRef (native_fileName);
				GC.KeepAlive (context);
				GC.KeepAlive (image);
			}
		}

		[Register ("saveRawByteBuffer", "(Landroid/content/Context;Ljava/lang/String;Ljava/nio/ByteBuffer;)V", "")]
		public static unsafe void SaveRawByteBuffer (Context context, string fileName, ByteBuffer buffer)
		{
			if (id_saveRawByteBuffer_Landroid_content_Context_Ljava_lang_String_Ljava_nio_ByteBuffer_ == IntPtr.Zero)
				id_saveRawByteBuffer_Landroid_content_Context_Ljava_lang_String_Ljava_nio_ByteBuffer_ = JNIEnv.GetStaticMethodID (class_ref, "saveRawByteBuffer", "(Landroid/content/Context;Ljava/lang/String;Ljava/nio/ByteBuffer;)V");
			// buffer is passed by reference, so Java reads the caller's ByteBuffer object directly
			// and not a copy.
			IntPtr native_fileName = JNIEnv.NewString (fileName);
			try {
				JValue* args = stackalloc JValue [3];
				args [0] = new JValue (context);
				args [1] = new JValue (native_fileName);
				args [2] = new JValue (buffer);
				// Same void call pattern as SaveJpeg and SavePng. Only the third argument's type
				// differs.
				JNIEnv.CallStaticVoidMethod (class_ref, id_saveRawByteBuffer_Landroid_content_Context_Ljava_lang_String_Ljava_nio_ByteBuffer_, args);
			} finally {
				JNIEnv.DeleteLocalRef (native_fileName);
				GC.KeepAlive (context);
				GC.KeepAlive (buffer);
			}
		}

		[Register ("stringFromSymbologyType", "(Lcom/rensanor/symbology/SymbologyType;)Ljava/lang/String;", "")]
		public static unsafe string StringFromSymbologyType (Com.Rensanor.Symbology.SymbologyType symbologyType)
		{
			// The SymbologyType wrapper is passed by reference, and the returned Java string is
			// converted to a managed string.
			if (id_stringFromSymbologyType_Lcom_rensanor_symbology_SymbologyType_ == IntPtr.Zero)
				id_stringFromSymbologyType_Lcom_rensanor_symbology_SymbologyType_ = JNIEnv.GetStaticMethodID (class_ref, "stringFromSymbologyType", "(Lcom/rensanor/symbology/SymbologyType;)Ljava/lang/String;");
			try {
				JValue* args = stackalloc JValue [1];
				args [0] = new JValue (symbologyType);
				// GetString with TransferLocalRef releases the returned string reference after
				// converting it.
				return JNIEnv.GetString (JNIEnv.CallStaticObjectMethod (class_ref, id_stringFromSymbologyType_Lcom_rensanor_symbology_SymbologyType_, args), JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (symbologyType);
			}
		}

		[Register ("symbologyHandle", "(Lcom/rensanor/symbology/SymbologyType;)I", "")]
		public static unsafe int SymbologyHandle (Com.Rensanor.Symbology.SymbologyType symbologyType)
		{
			// Takes the same argument as StringFromSymbologyType but gets an int back through
			// CallStaticIntMethod, so there is no object result to wrap.
			if (id_symbologyHandle_Lcom_rensanor_symbology_SymbologyType_ == IntPtr.Zero)
				id_symbologyHandle_Lcom_rensanor_symbology_SymbologyType_ = JNIEnv.GetStaticMethodID (class_ref, "symbologyHandle", "(Lcom/rensanor/symbology/SymbologyType;)I");
			try {
				JValue* args = stackalloc JValue [1];
				args [0] = new JValue (symbologyType);
				return JNIEnv.CallStaticIntMethod (class_ref, id_symbologyHandle_Lcom_rensanor_symbology_SymbologyType_, args);
			} finally {
				GC.KeepAlive (symbologyType);
			}
		}
	}
}
