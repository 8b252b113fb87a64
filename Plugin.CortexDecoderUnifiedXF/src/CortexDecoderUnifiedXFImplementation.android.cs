/*
 * Implements the decoder API on Android by forwarding each call to one CortexDecoderLibrary
 * obtained at construction, converting between the platform-neutral enums and the library's
 * values. The constructor also stores the instance in a static field and creates a
 * CortexDecoderDelegate over the library. Decode results come back through the internal Received
 * methods. Each result becomes a DecodeEventArgs raised as decodeEvent on the main thread, and
 * multiple results are raised as one event per code.
 */
using System;
using System.Collections.Generic;
using Com.Rensanor.Decoder;
using Com.Rensanor.Symbology;
using Com.Rensanor.Util;
using Plugin.CortexDecoderUnifiedXF.Abstractions;
using Xamarin.Forms;

namespace Plugin.CortexDecoderUnifiedXF
{
    /// <summary>
    /// Implementation for CortexDecoderUnifiedXF on Android, over the decoder library's shared object.
    /// </summary>
    public class CortexDecoderUnifiedXFImplementation : ICortexDecoderUnifiedXF
    {
        /// <summary>
        /// The instance that CortexDecoderDelegate hands the decoder's results to.
        /// </summary>
        internal static CortexDecoderUnifiedXFImplementation mySelf;

        internal Codewords mCurrentCodewords;

        readonly CortexDecoderLibrary mCortexDecoderLibrary;
        readonly CortexDecoderDelegate mCortexDecoderDelegate;

        public event EventHandler<DecodeEventArgs> decodeEvent;

        public CortexDecoderUnifiedXFImplementation()
        {
            // Each new instance replaces the static reference, so the static field always points
            // to the last constructed instance.
            mySelf = this;
            mCortexDecoderLibrary = CortexDecoderLibrary.SharedObject(Android.App.Application.Context, "");
            mCortexDecoderDelegate = new CortexDecoderDelegate(mCortexDecoderLibrary);
        }

        public void EnableVibrateOnScan(bool enable)
        {
            mCortexDecoderLibrary.EnableVibrateOnScan(enable);
        }

        public void EnablePlayBeepOnScan(bool enable)
        {
            mCortexDecoderLibrary.EnableBeepPlayer(enable);
        }

        public void SetIllumination(CDUnified_Illumination illumination)
        {
            // Only CDUNIFIED_ILLUMINATION_ON turns the torch on; OFF, or any other value cast to
            // the enum, passes false.
            mCortexDecoderLibrary.SetTorch(illumination == CDUnified_Illumination.CDUNIFIED_ILLUMINATION_ON);
        }

        /// <summary>
        /// ALLBARCODES enables every symbology the decoder has settings for.
        /// </summary>
        public void SetDecodeType(CD_DecodingType type, string param)
        {
            var context = Android.App.Application.Context;
            // Each properties object is created, enabled for the application context and then left
            // for collection. There are ten in all, one per CDUnified_SymbologyType member.
            new Symbologies.NEC2of5Properties().SetEnabled(context, true);
            new Symbologies.PDF417Properties().SetEnabled(context, true);
            new Symbologies.PharmacodeProperties().SetEnabled(context, true);
            new Symbologies.PlesseyProperties().SetEnabled(context, true);
            new Symbologies.QRProperties().SetEnabled(context, true);
            new Symbologies.UPCAProperties().SetEnabled(context, true);
            new Symbologies.UPCEProperties().SetEnabled(context, true);
            new Symbologies.USPSIntelligentMailProperties().SetEnabled(context, true);
            new Symbologies.USPSPlanetProperties().SetEnabled(context, true);
            new Symbologies.USPSPostnetProperties().SetEnabled(context, true);
        }

        public CDUnified_LicenseStatusCode SetLicenseKey(string owner, string key)
        {
            var status = mCortexDecoderLibrary.SetLicenseKeyString(owner, key);
            // Enum.Parse maps the Java constant's name to the member of the same name,
            // case-sensitively. For example, a status named License_Expired yields
            // CDUnified_LicenseStatusCode.License_Expired, and a name with no matching member
            // throws ArgumentException.
            return (CDUnified_LicenseStatusCode)Enum.Parse(typeof(CDUnified_LicenseStatusCode), status.Name());
        }

        public bool IsLicenseValid()
        {
            // Valid only when the licence is both activated and not expired, so an activated but
            // expired licence returns false.
            return mCortexDecoderLibrary.IsLicenseActivated && !mCortexDecoderLibrary.IsLicenseExpired;
        }

        /// <summary>
        /// No view draws the codes' corners, so there are no overlays to remove.
        /// </summary>
        public void RemoveBarcodeOverlays() { }

        public void SetBarcodeDecodeCnt(int count, bool exactly)
        {
            mCortexDecoderLibrary.SetNumberOfBarcodesToDecode(count);
            mCortexDecoderLibrary.SetExactlyNBarcodes(exactly);
        }

        public void EnableDecoding(bool enable)
        {
            if (enable)
                mCortexDecoderLibrary.StartDecoding();
            else
                mCortexDecoderLibrary.StopDecoding();
        }

        public void EnableVideoCapture(bool enable)
        {
            if (enable)
                mCortexDecoderLibrary.StartCameraPreview();
            else
                mCortexDecoderLibrary.StopCameraPreview();
        }

        internal void ReceivedBarcodeCorners(int[] corners) { }

        internal void ReceivedMultipleBarcodeCorners(IList<int[]> corners) { }

        /// <summary>
        /// The decoder calls back on its own thread; the app's handler works on the page, so the event
        /// is raised on the main thread.
        /// </summary>
        internal void ReceivedDecodedDataAndType(string data, string symbologyName, CDUnified_SymbologyType symbologyType)
        {
            var args = new DecodeEventArgs { decodeData = data, symbologyName = symbologyName, symbologyType = symbologyType };
            // args is built on the calling thread and captured. decodeEvent is read when the
            // posted action runs, so if there is no subscriber at that moment nothing is raised.
            Device.BeginInvokeOnMainThread(() => decodeEvent?.Invoke(this, args));
        }

        internal void ReceivedMultiDecodedDataAndType(string[] data, string[] symbologyNames, CDUnified_SymbologyType[] symbologyTypes)
        {
            // symbologyNames and symbologyTypes are indexed by data's positions, so each must be
            // at least as long as data. For three codes, three events are posted in array order.
            for (int i = 0; i < data.Length; i++)
                ReceivedDecodedDataAndType(data[i], symbologyNames[i], symbologyTypes[i]);
        }
    }
}
