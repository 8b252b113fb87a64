/*
 * Wraps the symbology package's Java enum of barcode types, its properties interface, and two
 * enums nested in the Java class Symbologies. JNI names a nested Java class with a dollar sign, as
 * in Symbologies$QRPropertiesPolarity, and the managed side mirrors this by nesting the wrappers
 * inside the partial Symbologies class. Each enum wrapper resolves its Java class once through
 * class_ref and reuses the cached handle.
 */
using System;
using Android.Runtime;

namespace Com.Rensanor.Symbology {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='SymbologyType']"
	[Register ("com/rensanor/symbology/SymbologyType", DoNotGenerateAcw=true)]
	public sealed partial class SymbologyType : global::Java.Lang.Enum {
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			// FindClass takes the slash-separated JNI name and fills java_class_handle on the
			// first call; later calls read the cached value.
			get { return JNIEnv.FindClass ("com/rensanor/symbology/SymbologyType", ref java_class_handle); }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			// Paired with ThresholdClass, this tells the runtime which managed type stands for
			// this Java class when it chooses between virtual and nonvirtual calls.
			get { return typeof (SymbologyType); }
		}

		internal SymbologyType (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.rensanor.symbology']/interface[@name='SymbologyProperties']"
	[Register ("com/rensanor/symbology/SymbologyProperties")]
	public partial interface ISymbologyProperties : IJavaObject {
	}

	public sealed partial class Symbologies {

		// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.QRPropertiesPolarity']"
		[Register ("com/rensanor/symbology/Symbologies$QRPropertiesPolarity", DoNotGenerateAcw=true)]
		public sealed partial class QRPropertiesPolarity : global::Java.Lang.Enum {
			internal static IntPtr java_class_handle;
			internal static IntPtr class_ref {
				// JNI names an inner class with a dollar sign after its outer class, so the lookup
				// must use Symbologies$QRPropertiesPolarity rather than a dotted name.
				get { return JNIEnv.FindClass ("com/rensanor/symbology/Symbologies$QRPropertiesPolarity", ref java_class_handle); }
			}

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (QRPropertiesPolarity); }
			}

			internal QRPropertiesPolarity (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.rensanor.symbology']/class[@name='Symbologies.Symbology2of5PropertiesChecksum']"
		[Register ("com/rensanor/symbology/Symbologies$Symbology2of5PropertiesChecksum", DoNotGenerateAcw=true)]
		public sealed partial class Symbology2of5PropertiesChecksum : global::Java.Lang.Enum {
			internal static IntPtr java_class_handle;
			internal static IntPtr class_ref {
				get { return JNIEnv.FindClass ("com/rensanor/symbology/Symbologies$Symbology2of5PropertiesChecksum", ref java_class_handle); }
			}

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (Symbology2of5PropertiesChecksum); }
			}

			internal Symbology2of5PropertiesChecksum (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
		}
	}
}
