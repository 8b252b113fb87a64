/*
 * Wraps three Java classes of the util package, Size, Result and Codewords, as plain
 * Java.Lang.Object subclasses. Unlike the enum wrappers, they are not sealed and their handle
 * constructors are protected, so managed subclasses can derive from them. None has a public
 * constructor here. Managed code therefore gets instances only when the runtime wraps Java
 * objects, such as the Codewords passed to the decoder callback.
 */
using System;
using Android.Runtime;

namespace Com.Rensanor.Util {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.util']/class[@name='Size']"
	[Register ("com/rensanor/util/Size", DoNotGenerateAcw=true)]
	public partial class Size : global::Java.Lang.Object {
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			// Each class_ref resolves its own Java name and caches the result in its own
			// java_class_handle, so the three classes never share a lookup.
			get { return JNIEnv.FindClass ("com/rensanor/util/Size", ref java_class_handle); }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (Size); }
		}

		protected Size (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}

	// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.util']/class[@name='Result']"
	[Register ("com/rensanor/util/Result", DoNotGenerateAcw=true)]
	public partial class Result : global::Java.Lang.Object {
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get { return JNIEnv.FindClass ("com/rensanor/util/Result", ref java_class_handle); }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (Result); }
		}

		protected Result (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}

	// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.util']/class[@name='Codewords']"
	[Register ("com/rensanor/util/Codewords", DoNotGenerateAcw=true)]
	public partial class Codewords : global::Java.Lang.Object {
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get { return JNIEnv.FindClass ("com/rensanor/util/Codewords", ref java_class_handle); }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (Codewords); }
		}

		/// <summary>
		/// Called by the runtime with a reference from Java; transfer decides whether this wrapper
		/// takes over that reference.
		/// </summary>
		protected Codewords (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}
}
