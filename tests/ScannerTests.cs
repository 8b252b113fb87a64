using Plugin.CortexDecoderUnifiedXF;
using Plugin.CortexDecoderUnifiedXF.Abstractions;
using Xunit;

namespace PriraLix.MobileErp.Tests
{
    /// <summary>
    /// The scanner plug-in driven through the decoder binding to the stand-in of the decoder library.
    /// </summary>
    public class ScannerTests
    {
        [Fact]
        public void ScannerLicenceKeyIsRefused()
        {
            var scanner = CrossCortexDecoderUnifiedXF.Current;

            Assert.Equal(CDUnified_LicenseStatusCode.License_Invalid, scanner.SetLicenseKey("Owner Ltd", "ABCD-1234"));
            Assert.False(scanner.IsLicenseValid());
        }
    }
}
