/*
 * Shows an HTML message in a WebView that is bound to the view model's WebviewSource and placed in
 * the base popup layout. When the binding context changes, custom button info is passed to the
 * popup buttons if the model asks for custom mode. During sizing, getContentHeight picks one of
 * two heights: the rest of the popup for large content, or a small fixed height otherwise.
 * allocatePopup then fits the WebView to the content's requested height.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class PopupWebviewDialogView : PopupView
    {
        protected const int dialogSpacing = 0;
        private const double minHeightMultiply = 1.5;

        internal const int LargeTextSize = 200;
        const string fontSizeHtmlStyle = "font-size:";
        const string fontSizeHtmlStyleUnits = "pt";
        private double _messageMinHeight;
        protected WebView messageView { get; set; }

        protected override double widthScale
        {
            get
            {
                // On UWP screens wider than 600, the popup takes 80% of the width; everywhere else
                // it takes 70%.
                if (Device.RuntimePlatform == "UWP" && DependencyService.Get<ISystemMethods>().ScreenWidth > 600)
                    return 0.8;
                else
                    return 0.7;
            }
        }

        protected override View createPopupContent()
        {
            messageView = new WebView { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill, BackgroundColor = Theme.PopupContentBackgroundColor };
            messageView.SetBinding(WebView.SourceProperty, nameof(PopupWebviewDialogViewModel.WebviewSource));

            var layout = getBasicLayout();
            layout.Children.Add(messageView);

            return layout;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            setCustomButtonsMode();
        }

        void setCustomButtonsMode()
        {
            // Only custom mode touches the buttons; any other mode, or a binding context of
            // another type, leaves them unchanged.
            if ((this.BindingContext as PopupWebviewDialogViewModel)?.ButtonsMode == OkCancelMode.CustomMode)
            {
                popupButtons?.SetCustomInfo((this.BindingContext as PopupWebviewDialogViewModel)?.ButtonsInfo);
            }
        }

        protected override void allocatePopup()
        {
            base.allocatePopup();

            // Message
            double mfh = messageLabelHeight;
            // The width leaves dialogSpacing on both sides; with spacing 0, the WebView spans the
            // full popup width.
            CustomLayout.SetLayoutBounds(messageView, new Rectangle(0, 0, PopupWidth - dialogSpacing * 2, mfh));
        }

        protected virtual double messageLabelHeight
        {
            get
            {
                // The message area gets the whole requested content height, with nothing
                // subtracted.
                return popupContent.HeightRequest - (0 + 0);
            }
        }

        protected override double getContentHeight(double usedHeight)
        {
            var popupWebviewDialogVM = BindingContext as PopupWebviewDialogViewModel;
            if (popupWebviewDialogVM == null)
            {
                // Without a matching view model, the content gets no height.
                return 0;
            }

            var plainText = HtmlToText.ConvertHtml(popupWebviewDialogVM.Message);
            int styleIndex = popupWebviewDialogVM.WebviewSource.Html.IndexOf(fontSizeHtmlStyle);
            bool hasScript = popupWebviewDialogVM.WebviewSource.Html.Contains("<script");
            bool hasBigText = false;
            if (styleIndex > 0)
            {
                int unitsIndex = popupWebviewDialogVM.WebviewSource.Html.IndexOf(fontSizeHtmlStyleUnits, styleIndex);
                double fontSize;
                // The text between "font-size:" and the next "pt" is parsed, so "font-size:20pt"
                // yields 20, which is at least 18 and counts as big text.
                if (unitsIndex > 0 && unitsIndex < popupWebviewDialogVM.WebviewSource.Html.Length && double.TryParse(popupWebviewDialogVM.WebviewSource.Html.Substring(styleIndex + fontSizeHtmlStyle.Length, unitsIndex - (styleIndex + fontSizeHtmlStyle.Length)), out fontSize) && fontSize >= 18)
                {
                    hasBigText = true;
                }
            }
            // A large font, any script tag, or plain text longer than LargeTextSize (200)
            // characters all count as big content.
            hasBigText = hasBigText || hasScript || (plainText != null && plainText.Length > LargeTextSize);
            if (hasBigText)
            {
                // Big content fills whatever height remains in the popup.
                return popupHeight - usedHeight;
            }
            else
            {
                // For example, with usedHeight 100 and a default font size of 16, the result is
                // 100 + 16 × 2.5 = 140.
                return usedHeight + PageView.DefaultPageFontSize * 2.5;
            }
        }

        protected override int getSpacing()
        {
            // UWP always gets zero spacing; other platforms use dialogSpacing, which is also 0
            // here.
            if (Device.RuntimePlatform == Device.UWP)
                return 0;
            else
                return dialogSpacing;
        }

        private double messageMinHeight
        {
            get
            {
                // The value is computed on first read as 1.5 toolbar heights and then cached; a
                // zero result is recomputed on every read.
                if (_messageMinHeight == 0)
                    _messageMinHeight = ToolbarView.BarHeight * minHeightMultiply;
                return _messageMinHeight;
            }
        }
    }
}
