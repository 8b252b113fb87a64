/*
 * Declares the callbacks the decoder library makes into a Java object, each bound by its Java
 * method name and JNI descriptor. They carry a failure flag, a frame count, barcode corners,
 * codewords, and decoded text with its symbology, singly or as arrays.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Com.Rensanor.Decoder {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.rensanor.decoder']/interface[@name='CortexDecoderLibraryCallback']"
	[Register ("com/rensanor/decoder/CortexDecoderLibraryCallback")]
	public partial interface ICortexDecoderLibraryCallback : IJavaObject {

		[Register ("barcodeDecodeFailed", "(Z)V", "")]
		void BarcodeDecodeFailed (bool p0);

		[Register ("multiFrameDecodeCount", "(I)V", "")]
		void MultiFrameDecodeCount (int p0);

		[Register ("receiveBarcodeCorners", "([I)V", "")]
		void ReceiveBarcodeCorners (int[] p0);

		[Register ("receiveMultipleBarcodeCorners", "(Ljava/util/List;)V", "")]
		void ReceiveMultipleBarcodeCorners (IList<int[]> p0);

		[Register ("receivedDecodedCodewordsData", "(Lcom/rensanor/util/Codewords;)V", "")]
		void ReceivedDecodedCodewordsData (global::Com.Rensanor.Util.Codewords p0);

		[Register ("receivedDecodedData", "(Ljava/lang/String;Lcom/rensanor/symbology/SymbologyType;)V", "")]
		void ReceivedDecodedData (string p0, global::Com.Rensanor.Symbology.SymbologyType p1);

		[Register ("receivedMultipleDecodedData", "([Ljava/lang/String;[Lcom/rensanor/symbology/SymbologyType;)V", "")]
		void ReceivedMultipleDecodedData (string[] p0, global::Com.Rensanor.Symbology.SymbologyType[] p1);
	}
}
