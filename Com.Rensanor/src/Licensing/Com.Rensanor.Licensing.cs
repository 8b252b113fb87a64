/*
 * Wraps the licensing package's Java status enum and its callback interface. The enum looks up its
 * Java class once, caches the handle, and can only be obtained by wrapping an existing Java
 * constant.
 */
using System;
using Android.Runtime;

namespace Com.Rensanor.Licensing {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.licensing']/class[@name='LicenseStatusCode']"
	[Register ("com/rensanor/licensing/LicenseStatusCode", DoNotGenerateAcw=true)]
	public sealed partial class LicenseStatusCode : global::Java.Lang.Enum {
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get { return JNIEnv.FindClass ("com/rensanor/licensing/LicenseStatusCode", ref java_class_handle); }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (LicenseStatusCode); }
		}

		/// <summary>
		/// The runtime calls this when a Java status constant reaches managed code.
		/// </summary>
		internal LicenseStatusCode (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.rensanor.licensing']/interface[@name='LicenseCallback']"
	[Register ("com/rensanor/licensing/LicenseCallback")]
	public partial interface ILicenseCallback : IJavaObject {
	}
}
