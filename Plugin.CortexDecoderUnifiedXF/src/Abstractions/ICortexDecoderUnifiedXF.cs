/*
 * Declares the platform-neutral decoder API and the types it exchanges. It has an event carrying
 * each decoded result, setters for feedback, torch, symbologies, licence and barcode count, and
 * switches for decoding and the camera preview. Its enums mirror the decoder's Java constants by
 * name, so a Java constant's name can be parsed into the matching member.
 */
using System;

namespace Plugin.CortexDecoderUnifiedXF.Abstractions
{
    /// <summary>
    /// Interface for CortexDecoderUnifiedXF
    /// </summary>
    public interface ICortexDecoderUnifiedXF
    {
        event EventHandler<DecodeEventArgs> decodeEvent;

        void EnableVibrateOnScan(bool enable);

        void EnablePlayBeepOnScan(bool enable);

        void SetIllumination(CDUnified_Illumination illumination);

        void SetDecodeType(CD_DecodingType type, string param);

        CDUnified_LicenseStatusCode SetLicenseKey(string owner, string key);

        bool IsLicenseValid();

        void RemoveBarcodeOverlays();

        /// <summary>
        /// count is passed on as the number of barcodes to decode, and exactly as whether exactly
        /// that many are required.
        /// </summary>
        void SetBarcodeDecodeCnt(int count, bool exactly);

        void EnableDecoding(bool enable);

        void EnableVideoCapture(bool enable);
    }

    public class DecodeEventArgs : EventArgs
    {
        public string decodeData { get; set; }
        public string symbologyName { get; set; }
        public CDUnified_SymbologyType symbologyType { get; set; }
    }

    /// <summary>
    /// The decoder's licence status codes, by the decoder's own names.
    /// </summary>
    public enum CDUnified_LicenseStatusCode
    {
        /// <summary>
        /// These names must equal the Java status names, because SetLicenseKey parses the Java name
        /// into this enum; renaming a member breaks that parse for it.
        /// </summary>
        License_Invalid,
        License_Expired,
        License_Valid,
    }

    /// <summary>
    /// The decoder's symbologies, by the decoder's own names.
    /// </summary>
    public enum CDUnified_SymbologyType
    {
        NEC2of5,
        PDF417,
        Pharmacode,
        Plessey,
        QR,
        UPCA,
        UPCE,
        USPSIntelligentMail,
        USPSPlanet,
        USPSPostnet,
    }

    public enum CDUnified_Illumination
    {
        CDUNIFIED_ILLUMINATION_OFF,
        CDUNIFIED_ILLUMINATION_ON,
    }

    public enum CD_DecodingType
    {
        ALLBARCODES,
    }

    public enum CameraOptions
    {
        Rear,
    }
}
