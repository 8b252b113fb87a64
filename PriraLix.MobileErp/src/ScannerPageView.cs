/*
 * Shows a full-page rear-camera preview with a cancel bar and scans one barcode at a time using
 * the Cortex decoder plugin. A decoder instance is shared through a static field. After a decode
 * or disposal it is reset, and the next access fetches the plugin's current instance again.
 * License status is worked out once from two stored values and then cached until ResetLicense, and
 * on iOS it can be primed on a background task. Capture starts when the page appears and stops
 * when it disappears, and the first non-empty decode is passed to the page's view model.
 */
using PriraLix.MobileErp;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;
using Plugin.CortexDecoderUnifiedXF;
using Plugin.CortexDecoderUnifiedXF.Abstractions;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class ScannerPageView : ContentPage
    {
        private static ICortexDecoderUnifiedXF _currentDecoder = null;
        private static ICortexDecoderUnifiedXF currentDecoder
        {
            // Lazily caches the plugin's current decoder. After resetDecoder the next access
            // fetches it again.
            get { return _currentDecoder ?? (_currentDecoder = CrossCortexDecoderUnifiedXF.Current); }
        }
        internal static void resetDecoder()
        {
            _currentDecoder = null;
        }

        OkCancelBar okCancelBar;
        CameraPreview cameraView;

        public ScannerPageView()
        {
            HasToolbar = false;
            ChildView = new CustomLayout();

            // The decode handler is subscribed before the camera view is created. Each new page
            // subscribes to whichever decoder is current at that time.
            initScanner();

            cameraView = new CameraPreview()
            {
                Camera = CameraOptions.Rear,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            CustomLayout layout = ChildView as CustomLayout;

            okCancelBar = new OkCancelBar(false) { Mode = OkCancelMode.Cancel };
            okCancelBar.CancelButton.SetBinding(Button.CommandProperty, "CancelCommand");

            // The bar's position decides the child order: above the camera when the buttons are at
            // the top, otherwise below it.
            var topLocation = OkCancelBar.OkCancelButtonsPosition == ViewPosition.Top;
            if (topLocation)
                layout.Children.Add(okCancelBar);
            layout.Children.Add(cameraView);
            if (!topLocation)
                layout.Children.Add(okCancelBar);
        }

        double prevWidth = -1, prevHeight = -1;
        bool prevHasToolbar = false;
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // Layout is skipped when width, height and toolbar state are unchanged, while the page
            // is rebuilding, or before a binding context is set.
            if ((prevWidth == width && prevHeight == height && prevHasToolbar == HasToolbar) ||
                RebuildingPage || BindingContext == null)
                return;

            prevHeight = height;
            prevWidth = width;
            prevHasToolbar = HasToolbar;

            var childViewHeight = calculateChildViewHeight(height);

            if (okCancelBar.WidthRequest != width)
                okCancelBar.WidthRequest = width;
            if (cameraView.WidthRequest != width)
                cameraView.WidthRequest = width;

            var okCancelHeight = okCancelBar.HeightRequest;
            // The camera takes whatever height the bar leaves. For example, with a child height of
            // 740 and a bar of 60, the camera gets 680. With the bar on top the bar sits at y 0
            // and the camera at y 60; with the bar at the bottom the camera sits at y 0 and the
            // bar at y 680.
            var cameraHeight = childViewHeight - okCancelHeight;

            if (cameraView.HeightRequest != cameraHeight)
                cameraView.HeightRequest = cameraHeight;

            var topLocation = OkCancelBar.OkCancelButtonsPosition == ViewPosition.Top;
            double yOk = topLocation ? 0 : cameraHeight;

            CustomLayout.SetLayoutBounds(okCancelBar, new Rectangle(0, yOk, width, okCancelBar.HeightRequest));

            double yCamera = topLocation ? okCancelBar.HeightRequest : 0;

            CustomLayout.SetLayoutBounds(cameraView, new Rectangle(0, yCamera, width, cameraHeight));

            base.LayoutChildren(x, y, width, childViewHeight);
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.StartVideoCapturing();
        }

        protected override void OnDisappearing()
        {
            // Decoding and capture are stopped before the base handler runs. If a decode already
            // reset the decoder, this access fetches a fresh instance.
            currentDecoder.EnableDecoding(false);
            currentDecoder.EnableVideoCapture(false);
            base.OnDisappearing();
        }

        static CDUnified_LicenseStatusCode lsc;
        public static bool CheckLicense()
        {
            // Fails when the status from SetLicenseKey was invalid or expired, or when the decoder
            // itself reports the license as not valid.
            if (lsc == CDUnified_LicenseStatusCode.License_Invalid ||
                lsc == CDUnified_LicenseStatusCode.License_Expired ||
                !currentDecoder.IsLicenseValid())
                return false;
            return true;
        }

        public void StartVideoCapturing()
        {
            currentDecoder.RemoveBarcodeOverlays();

            //Only decode one barcode at a time
            currentDecoder.SetBarcodeDecodeCnt(1, true);

            //Enable the decoding
            currentDecoder.EnableDecoding(true);

            //Start the video capturing
            currentDecoder.EnableVideoCapture(true);

            cameraView.DisplayCrosshair(true, Color.Red, 25f, 4f);
        }

        /// <summary>
        /// True once a license result is cached, whether that result was true or false.
        /// </summary>
        public static bool Initialized => hasLicenseKey != null;

        public const string PortalData = "PortalData_";
        static bool? hasLicenseKey;

        public static bool IsAvailable()
        {
            // A cached result is returned without touching the decoder again. If either stored
            // value is empty, false is returned without caching, so a later call tries again.
            if (hasLicenseKey != null)
                return (bool)hasLicenseKey;

            string license = DependencyService.Get<ISystemMethods>().GetDBPassword(PortalData + AdditionalDataTypes.IOS.ToString());
            string license_owner = DependencyService.Get<ISystemMethods>().GetDBPassword(PortalData + AdditionalDataTypes.IOS_Company.ToString());
            if (string.IsNullOrEmpty(license) || string.IsNullOrEmpty(license_owner))
                return false;

            currentDecoder.SetDecodeType(CD_DecodingType.ALLBARCODES, "");
            // The decode type is set before the license is applied. The returned status is kept in
            // lsc for CheckLicense.
            lsc = currentDecoder.SetLicenseKey(license_owner, license);
            hasLicenseKey = CheckLicense();
            return (bool)hasLicenseKey;
        }

        void onDecodeEvent(object sender, DecodeEventArgs e)
        {
            // Empty decodes are ignored. On the first real result the handler unsubscribes and the
            // decoder is reset, so one page returns at most one value.
            if (string.IsNullOrEmpty(e?.decodeData))
                return;
            if (currentDecoder != null)
                currentDecoder.decodeEvent -= onDecodeEvent;
            resetDecoder();
            var vm = BindingContext as ScannerPageViewModel;
            vm?.ReturnResult(e?.decodeData);
        }

        public static void ResetLicense()
        {
            hasLicenseKey = null;
        }

        void initScanner()
        {
            currentDecoder.decodeEvent += onDecodeEvent;
            currentDecoder.EnableVibrateOnScan(false);
            currentDecoder.EnablePlayBeepOnScan(false);
            currentDecoder.SetIllumination(CDUnified_Illumination.CDUNIFIED_ILLUMINATION_ON);
        }

        public override void DisposeResources()
        {
            if (_currentDecoder != null)
            {
                _currentDecoder.decodeEvent -= onDecodeEvent;
                _currentDecoder = null;
            }
            base.DisposeResources();
        }

        internal static void InitLicenseForIos()
        {
            // Runs only on iOS and only while nothing is cached. The task is not awaited, so
            // callers continue while the license is checked.
            if (Device.RuntimePlatform == Device.iOS && !Initialized)
            {
                Task.Run(() => IsAvailable());
            }
        }
    }
}
