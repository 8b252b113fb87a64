/*
 * Wraps three Java enum classes and one Java interface from the camera package, so managed code
 * can hold their constants as Java.Lang.Enum objects. On first use, each enum class looks up its
 * Java class by JNI name and caches the handle. Each also reports that class and its own managed
 * type as the threshold pair that decides how calls are dispatched. The wrappers are sealed and
 * have only an internal handle constructor, so instances come from the runtime wrapping existing
 * Java constants, never from managed construction.
 */
using System;
using Android.Runtime;

namespace Com.Rensanor.Camera {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.camera']/class[@name='CameraType']"
	[Register ("com/rensanor/camera/CameraType", DoNotGenerateAcw=true)]
	public sealed partial class CameraType : global::Java.Lang.Enum {
		/// <summary>
		/// Cached JNI class reference. It stays zero until class_ref first runs; after that,
		/// FindClass returns the stored handle instead of looking the class up again.
		/// </summary>
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get { return JNIEnv.FindClass ("com/rensanor/camera/CameraType", ref java_class_handle); }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (CameraType); }
		}

		/// <summary>
		/// Wraps an existing Java constant; transfer says whether this wrapper takes over the given
		/// JNI reference or leaves it with the caller.
		/// </summary>
		internal CameraType (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}

	// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.camera']/class[@name='Focus']"
	[Register ("com/rensanor/camera/Focus", DoNotGenerateAcw=true)]
	public sealed partial class Focus : global::Java.Lang.Enum {
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get { return JNIEnv.FindClass ("com/rensanor/camera/Focus", ref java_class_handle); }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (Focus); }
		}

		internal Focus (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}

	// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.camera']/class[@name='Resolution']"
	[Register ("com/rensanor/camera/Resolution", DoNotGenerateAcw=true)]
	public sealed partial class Resolution : global::Java.Lang.Enum {
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get { return JNIEnv.FindClass ("com/rensanor/camera/Resolution", ref java_class_handle); }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (Resolution); }
		}

		internal Resolution (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.rensanor.camera']/interface[@name='CameraWrapper']"
	[Register ("com/rensanor/camera/CameraWrapper")]
	public partial interface ICameraWrapper : IJavaObject {
	}
}
