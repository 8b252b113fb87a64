// Stands in for the decoder's Java library (com.rensanor.*), the other end of the Com.Rensanor
// binding's JNI calls. Its members carry the Java names the binding calls. There is no camera and
// no licence server: licence activation always refuses, and a code seen by the camera is
// simulated through SimulateScan.
using System;
using System.Collections.Generic;
using Android.Content;
using com.rensanor.licensing;
using com.rensanor.symbology;
using Java.Interop;

namespace com.rensanor.decoder
{
    public class CortexDecoderLibrary
    {
        static CortexDecoderLibrary shared;

        object callback;
        bool decoding, previewing;

        public static CortexDecoderLibrary sharedObject(Context context, string name) => shared ?? (shared = new CortexDecoderLibrary());

        /// <summary>No key is accepted here: there is no licence to be had.</summary>
        public LicenseStatusCode SetLicenseKeyString(string customerId, string key) => LicenseStatusCode.License_Invalid;

        public bool isLicenseActivated() => false;

        /// <summary>A licence that was never activated has not expired.</summary>
        public bool isLicenseExpired() => false;

        public void setCallback(object decoderCallback) => callback = decoderCallback;

        public void startDecoding() => decoding = true;
        public void stopDecoding() => decoding = false;
        public void startCameraPreview() => previewing = true;
        public void stopCameraPreview() => previewing = false;
        public void enableVibrateOnScan(bool enable) { }
        public void enableBeepPlayer(bool enable) { }
        public void setTorch(bool on) { }
        public void setExactlyNBarcodes(bool exactly) { }
        public int setNumberOfBarcodesToDecode(int count) => count;

        public static string stringFromSymbologyType(SymbologyType type) => type.ToString();

        /// <summary>
        /// The camera sees a code (a hook for a test or the platform head). It reaches the callback
        /// only while the preview and decoding run, its symbology is enabled and the decoder is
        /// licensed: an unlicensed decoder decodes nothing. Returns whether the code was delivered.
        /// </summary>
        public static bool SimulateScan(string data, SymbologyType type)
        {
            var decoder = shared;
            if (decoder == null || !decoder.previewing || !decoder.decoding || !Symbologies.IsEnabled(type) || !decoder.isLicenseActivated())
                return false;
            JavaVM.Call(decoder.callback, "receivedDecodedData", "(Ljava/lang/String;Lcom/rensanor/symbology/SymbologyType;)V", data, type);
            return true;
        }
    }
}

namespace com.rensanor.licensing
{
    public enum LicenseStatusCode
    {
        License_Invalid,
        License_Expired,
        License_Valid,
    }
}

namespace com.rensanor.symbology
{
    public enum SymbologyType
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

    public class Symbologies
    {
        static readonly HashSet<SymbologyType> enabled = new HashSet<SymbologyType>();

        internal static bool IsEnabled(SymbologyType type) => enabled.Contains(type);

        /// <summary>The settings of one symbology, named by its class (QRProperties: QR).</summary>
        public abstract class Properties
        {
            public void setEnabled(Context context, bool enable)
            {
                var type = (SymbologyType)Enum.Parse(typeof(SymbologyType), GetType().Name.Replace("Properties", ""));
                if (enable)
                    enabled.Add(type);
                else
                    enabled.Remove(type);
            }
        }

        public class NEC2of5Properties : Properties { }
        public class PDF417Properties : Properties { }
        public class PharmacodeProperties : Properties { }
        public class PlesseyProperties : Properties { }
        public class QRProperties : Properties { }
        public class UPCAProperties : Properties { }
        public class UPCEProperties : Properties { }
        public class USPSIntelligentMailProperties : Properties { }
        public class USPSPlanetProperties : Properties { }
        public class USPSPostnetProperties : Properties { }
    }
}
