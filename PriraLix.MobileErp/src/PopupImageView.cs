/*
 * Popup that shows one image in a square area sized from the screen. createPopupContent picks the
 * image control for the platform and binds it to ImageSource. allocatePopup clears the cached size
 * so that imageSize recomputes it, then lays the image at the top. The popup's width equals the
 * image size, and its height adds the buttons and title bar.
 */
using System.Windows.Input;
using XamSvg;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PriraLix.MobileErp
{
    public class PopupImageView : PopupView
    {
        protected View contentImage { get; set; }
        protected const int imageSpacing = 0;
        private const double heightMultiplier = 0.9;


        private IconButton shareIcon { get; set; }

        protected override View createPopupContent()
        {
            // UWP shows the image in an image control. Other platforms load it in a web view:
            // Android through ManualSource, the rest through Source.
            if (Device.RuntimePlatform == "UWP")
            {
                contentImage = new ListCellImage();
                contentImage.SetBinding(Image.SourceProperty, "ImageSource");
            }
            else
            {
                contentImage = new ImageWebView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                if (Device.RuntimePlatform == Device.Android)

                {
                    contentImage.SetBinding(ImageWebView.ManualSourceProperty, "ImageSource");
                }
                else
                {
                    contentImage.SetBinding(WebView.SourceProperty, "ImageSource");
                }
            }

            var res = getBasicLayout();
            res.Children.Add(contentImage);

            return res;
        }

        protected override void allocatePopup()
        {
            // Clearing the cache makes imageSize recompute from the current screen dimensions on
            // every allocation.
            resetImageSize();

            base.allocatePopup();
            CustomLayout.SetLayoutBounds(contentImage, new Rectangle(0, 0, contentImage.WidthRequest, contentImage.HeightRequest));
            (popupContent as CustomLayout).ForceLayout();
        }

        private void resetImageSize()
        {
            _imageSize = 0;
        }

        protected override double getContentHeight(double usedHeight)
        {
            return getAndSetImageSize(popupHeight - usedHeight);
        }

        private double getAndSetImageSize(double h)
        {
            // Keeps the cached size when it fits in h; otherwise it derives a size from h and the
            // button and title bar heights. Width and height are set equal, which keeps the image
            // square.
            double imgSize = imageSize;
            if (h < imageSize)
            {
                imgSize = h - (popupButtons?.HeightRequest ?? 0) + (popupTitleBar?.HeightRequest ?? 0);
            }
            contentImage.WidthRequest = imgSize;
            contentImage.HeightRequest = imgSize;

            return imgSize;
        }

        protected override int getSpacing()

        {
            return imageSpacing;
        }



        /// <summary>
        /// Width equals the image side, so the popup is exactly as wide as the image.
        /// </summary>
        public override double PopupWidth => imageSize;

        protected override int calculateTitleHeight()
        {
            titleLabel.IsSingleLine = true;

            return (int)standardSize;
        }

        protected override double popupHeight
        {
            get
            {
                var plusPopupHeight = ((popupButtons?.HeightRequest ?? 0)) + (popupTitleBar?.HeightRequest ?? 0);
                return imageSize + plusPopupHeight;
            }
        }
        private double _imageSize { get; set; }

        private double imageSize
        {
            get
            {
                // Zero means not computed yet. Portrait uses 90 percent of the screen width;
                // landscape uses 90 percent of the height minus the buttons (or standardSize) plus
                // standardSize. Example: an 800 by 400 landscape screen with 50-unit buttons and
                // standardSize 40 gives 360 - 90 = 270.
                if (_imageSize <= 0)
                {
                    var system = DependencyService.Get<ISystemMethods>();


                    var additional = (popupButtons?.HeightRequest ?? standardSize) + standardSize;
                    _imageSize = system.ScreenHeight > system.ScreenWidth
                        ? (system.ScreenWidth * heightMultiplier)
                        : (system.ScreenHeight * heightMultiplier - additional);

                    // On UWP and tablets the size is further capped against popupHeight minus two
                    // toolbar buttons. The catalog subclass uses its own screen-based popupHeight
                    // for this.
                    if (Device.RuntimePlatform == "UWP" || (Device.Idiom == TargetIdiom.Tablet))
                    {
                            if (this is PopupCatalogImageView)
                            {
                                if (_imageSize > (popupHeight - ToolbarView.ButtonSize*2) * 0.7)
                                {
                                    _imageSize = (popupHeight - ToolbarView.ButtonSize * 2) * 0.7;
                                }
                                }
                            else{
                                if (_imageSize > (popupHeight - ToolbarView.ButtonSize * 2) * heightMultiplier)
                                {
                                    _imageSize = (popupHeight - ToolbarView.ButtonSize * 2) * 0.8;
                                }
                            }
                    }
                }

                return _imageSize;
            }
        }
    }
}
