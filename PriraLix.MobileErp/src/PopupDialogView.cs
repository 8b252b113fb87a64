/*
 * A text message popup: a label shows the view model's Message, and an optional hyperlink label
 * below it shows a web address when the view model reports one. Content height is measured from
 * the message text through the platform string-measuring service, with a minimum of one and a half
 * bar heights. The URI label is added to or removed from the layout on each binding context change
 * and each allocation, and custom button info is applied when the view model asks for custom mode.
 */
using System;
using Xamarin.Forms;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    public class PopupDialogView : PopupView
    {
        protected const int dialogSpacing = 2;
        const double minHeightMultiply = 1.5;
        /// <summary>
        /// Bound to the view model's Message in createPopupContent so that text changes reach
        /// MessageChanged.
        /// </summary>
        public static BindableProperty MessageProperty =
BindableProperty.Create("Message",
                        typeof(string),
                        typeof(PopupDialogView), default(string), BindingMode.OneWay, null, MessageChanged);
        protected PopupLabel messageLbl { get; set; }
        protected HyperLinkPopupLabel uriLabel { get; set; }
        /// <summary>
        /// Re-runs allocatePopup only when both the old and new values are non-empty, so the first
        /// assignment and clearing the message do not trigger a relayout.
        /// </summary>
        static void MessageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var popup = (bindable as PopupDialogView);
            if (popup == null || string.IsNullOrEmpty(oldValue as string) || string.IsNullOrEmpty(newValue as string))
                return;
            popup.allocatePopup();
        }
        public string Message
        {
            set
            {
                SetValue(MessageProperty, value);
            }
            get
            {
                return (string)GetValue(MessageProperty);
            }
        }

        /// <summary>
        /// messageLbl takes its text and, through MessageAlignmentConverter, its alignment from
        /// Message. The URI label is created here but only added to the layout later by
        /// addRemoveUriLabel.
        /// </summary>
        protected override View createPopupContent()
        {
            messageLbl = new PopupLabel(Theme.PopupTextColor) { BackgroundColor = Theme.PopupContentBackgroundColor };
            messageLbl.SetBinding(PopupLabel.TextProperty, "Message");
            messageLbl.SetBinding(PopupLabel.HorizontalTextAlignmentProperty, "Message", converter: new MessageAlignmentConverter());
            this.SetBinding(MessageProperty, "Message");
            var basicLayout = getBasicLayout();
            basicLayout.Children.Add(messageLbl);
            uriLabel = createUriLabel(Connection.ActiveConnection?.URL);
            return basicLayout;
        }

        /// <summary>
        /// Requires createPopupContent to have run, since messageLbl is created there.
        /// </summary>
        public void setMessageColor(Color color)
        {
            messageLbl.TextColor = color;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            setCustomButtonsMode();
            addRemoveUriLabel();
        }

        void setCustomButtonsMode()
        {
            // Custom button info is passed on only in CustomMode; popupButtons may be null.
            if ((BindingContext as PopupDialogViewModel)?.ButtonsMode == OkCancelMode.CustomMode)
                popupButtons?.SetCustomInfo((BindingContext as PopupDialogViewModel)?.ButtonsInfo);
        }

        /// <summary>
        /// Checks membership first so the label is never added twice, and removes it once the view
        /// model no longer reports a web address.
        /// </summary>
        void addRemoveUriLabel()
        {
            if (containsWebAddress && !layoutContainsUriLabel)
                (popupContent as CustomLayout)?.Children.Add(uriLabel);
            else if (!containsWebAddress && layoutContainsUriLabel)
                (popupContent as CustomLayout)?.Children?.Remove(uriLabel);
        }

        bool containsWebAddress
        {
            get => (BindingContext as PopupDialogViewModel)?.ContainsWebAddress ?? false;
        }
        bool layoutContainsUriLabel
        {
            get => (popupContent as CustomLayout)?.Children?.Contains(uriLabel)  ?? false;
        }

        HyperLinkPopupLabel createUriLabel(string txt)
        {
            var density = DependencyService.Get<ISystemMethods>().Density;
            var height = ToolbarView.BarHeight / 3;
            // Text and link target come from the view model's WebAddressText and WebAddressURL
            // bindings.
            HyperLinkPopupLabel retval = new HyperLinkPopupLabel
            {
                BackgroundColor = Theme.PopupContentBackgroundColor,
            };
            retval.SetBinding(PopupLabel.TextProperty, "WebAddressText");
            retval.SetBinding(HyperLinkPopupLabel.UriProperty, "WebAddressURL");
            return retval;
        }

        protected override void allocatePopup()
        {
            base.allocatePopup();
            // The label is inset 2 units on the left, top and right.
            double messageHeight = messageLabelHeight;
            CustomLayout.SetLayoutBounds(messageLbl, new Rectangle(2, 2, PopupWidth - 4, messageHeight));
            layoutUriLabel();
        }

        /// <summary>
        /// With a web address the label keeps the height measured in getContentHeight so the URI
        /// label fits below; otherwise it fills the content minus 2 units top and bottom, e.g. 100
        /// − 4 = 96.
        /// </summary>
        protected virtual double messageLabelHeight
        {
            get
            {
                return containsWebAddress ?
                                   (messageLbl.HeightRequest) : (popupContent.HeightRequest - 2*2);
            }
        }

        void layoutUriLabel()
        {
            addRemoveUriLabel();
            // Nothing is placed without a label, the web address flag and a non-empty URL.
            if (uriLabel == null || !containsWebAddress || string.IsNullOrEmpty((BindingContext as PopupDialogViewModel)?.WebAddressURL))
                return;
            // Placed 4 units below the message label: 2 for its top inset and 2 for the gap.
            CustomLayout.SetLayoutBounds(uriLabel, new Rectangle(2, messageLbl.HeightRequest + 2*2, PopupWidth - 4, uriLabel.HeightRequest));
        }

        protected override double getContentHeight(double usedHeight)
        {
            bool uriLabelIsVisible = containsWebAddress;
            // Without a URI label the text width is reduced by one font size and a two-font-size
            // pad is added; e.g. width 300, font 14: measured at 286 wide, 40 + 28 = 68.
            double innerWidth = uriLabelIsVisible ? (PopupWidth - 4) : (PopupWidth - messageLbl.FontSize);
            double retVal = DependencyService.Get<ISystemMethods>().MeasureStringHeight(messageLbl.Text, messageLbl.FontFamily,
                                                messageLbl.FontSize, innerWidth) + (uriLabelIsVisible ? 2 : (messageLbl.FontSize * 2));
            // Both the label's current text and the Message property are measured, and the taller
            // result wins whichever of the two is current.
            double retValFull = DependencyService.Get<ISystemMethods>().MeasureStringHeight(Message, messageLbl.FontFamily,
                                                messageLbl.FontSize, innerWidth) + (uriLabelIsVisible ? 2 : (messageLbl.FontSize * 2));
            retVal = (retValFull > retVal) ? retValFull : retVal;
            // The label gets the measured height before the minimum is applied, so only the
            // returned content height grows; e.g. 68 rises to 72 with a 48-unit bar.
            messageLbl.HeightRequest = retVal;
            if (retVal < messageMinHeight)
                retVal = messageMinHeight;
            if (uriLabelIsVisible)
            {
                addRemoveUriLabel();
                uriLabel.HeightRequest = DependencyService.Get<ISystemMethods>().MeasureStringHeight(uriLabel.Text, uriLabel.FontFamily,
                                                uriLabel.FontSize, PopupWidth - 4) + 2;
                // With a URI the content adds the URI label height plus one font size of gap.
                retVal = retVal + uriLabel.HeightRequest + messageLbl.FontSize; ;
            }
            return retVal;
        }

        protected override int getSpacing() { return dialogSpacing; }
        private double _messageMinHeight { get; set; }
        /// <summary>
        /// Computed from BarHeight on first read and cached; a zero result is recomputed on each
        /// read.
        /// </summary>
        double messageMinHeight
        {
            get
            {
                if (_messageMinHeight == 0)
                {
                        _messageMinHeight = ToolbarView.BarHeight * minHeightMultiply;
                }
                return _messageMinHeight;
            }
        }
        public PopupDialogView() : base()
        {
        }
    }
}
