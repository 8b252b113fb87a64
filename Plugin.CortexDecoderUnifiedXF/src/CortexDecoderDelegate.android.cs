/*
 * Receives decoder callbacks and relays corner coordinates and decoded results to the static
 * CortexDecoderUnifiedXFImplementation.mySelf instance. The constructor registers the delegate
 * with the library, so results reach these methods only after it is created. Each forward is
 * skipped while mySelf is null. Symbology values are turned into both the library's own string
 * name and the unified enum before being passed on.
 */
using Com.Rensanor.Decoder;
using Com.Rensanor.Symbology;
using Com.Rensanor.Util;
using System.Collections.Generic;
using Plugin.CortexDecoderUnifiedXF.Abstractions;

namespace Plugin.CortexDecoderUnifiedXF
{
    public class CortexDecoderDelegate : Java.Lang.Object, ICortexDecoderLibraryCallback
    {
        public CortexDecoderLibrary mCortexDecoderLibrary;
        /// <summary>
        /// Counts every single and multiple decode callback, including those that arrive while
        /// mySelf is null.
        /// </summary>
        int decodeIndex = 0;

        public CortexDecoderDelegate(CortexDecoderLibrary library)
        {
            mCortexDecoderLibrary = library;
            // From here on the library delivers its results to the methods below.
            mCortexDecoderLibrary.SetCallback(this);
        }

        public void ReceiveBarcodeCorners(int[] barcodeCornersArray)
        {
            if (CortexDecoderUnifiedXFImplementation.mySelf != null)
            {
                CortexDecoderUnifiedXFImplementation.mySelf.ReceivedBarcodeCorners(barcodeCornersArray);
            }
        }

        public void ReceiveMultipleBarcodeCorners(IList<int[]> p0)
        {
            if (CortexDecoderUnifiedXFImplementation.mySelf != null)
            {
                CortexDecoderUnifiedXFImplementation.mySelf.ReceivedMultipleBarcodeCorners(p0);
            }
        }

        public void ReceivedDecodedCodewordsData(Codewords p0)
        {
            CortexDecoderUnifiedXFImplementation.mySelf.mCurrentCodewords = p0;
        }

        public void BarcodeDecodeFailed(bool fail)
        {
        }

        public void MultiFrameDecodeCount(int count)
        {
        }

        public void ReceivedDecodedData(string dataStr, SymbologyType type)
        {
            if (CortexDecoderUnifiedXFImplementation.mySelf != null)
            {
                CDUnified_SymbologyType unifiedType = MapSymbologyTypeToUnifiedSymbologyType(type);
                string symbologyTypeString = CortexDecoderLibrary.StringFromSymbologyType(type);
                CortexDecoderUnifiedXFImplementation.mySelf.ReceivedDecodedDataAndType(dataStr, symbologyTypeString, unifiedType);
            }

            decodeIndex++;
        }

        public void ReceivedMultipleDecodedData(string[] data, SymbologyType[] type)
        {
            int dataLength = data.Length;
            int typeLength = type.Length;
            // Results are forwarded only when each decoded string has a matching type and there is
            // at least one; otherwise the whole batch is dropped, though decodeIndex still
            // advances.
            if (CortexDecoderUnifiedXFImplementation.mySelf != null && dataLength == typeLength && dataLength > 0)
            {
                List<string> realData = new List<string>();
                List<string> realType = new List<string>();
                List<CDUnified_SymbologyType> unifiedTypes = new List<CDUnified_SymbologyType>();

                // The three lists stay parallel: entry i of each describes the same barcode, in
                // the order the library reported them.
                for (int i = 0; i < dataLength; i++)
                {
                    CDUnified_SymbologyType unifiedType = MapSymbologyTypeToUnifiedSymbologyType(type[i]);
                    string symbologyTypeString = CortexDecoderLibrary.StringFromSymbologyType(type[i]);

                    realData.Add(data[i]);
                    realType.Add(symbologyTypeString);
                    unifiedTypes.Add(unifiedType);
                }

                CortexDecoderUnifiedXFImplementation.mySelf.ReceivedMultiDecodedDataAndType(realData.ToArray(), realType.ToArray(), unifiedTypes.ToArray());
            }

            decodeIndex++;
        }

        private CDUnified_SymbologyType MapSymbologyTypeToUnifiedSymbologyType(SymbologyType symType)
        {
            return SymbologyConverter.Convert(symType);
        }
    }
}
