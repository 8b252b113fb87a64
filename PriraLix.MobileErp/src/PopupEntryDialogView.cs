/*
 * A single-line entry popup, optionally for passwords, with an eye button beside the entry that
 * toggles masking. The entry height derives from the toolbar icon size and platform font scaling;
 * its width fills the popup less padding and, for passwords, the button. Each binding context
 * change applies the view model's password flag, keyboard and maximum length, and every allocation
 * recomputes width, alignment and positions before the base allocation.
 */
using PriraLix.MobileErp.Models;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class PopupEntryDialogView : PopupView
    {
        const int dialogSpacing = 2;
		const int viewPadding = 10;
		/// <summary>
		/// Base entry height is 1.8 toolbar icon sizes before font scaling.
		/// </summary>
		double size = ToolbarView.ButtonIconSize;
		      double scale = 1.8;
        IconButton showPasswordIcon { get; set; }
		PopupSingleLineEditor messageEntry { get; set; }

        protected override double widthScale
        {
            get { return 0.85; }
        }
        
        protected override View createPopupContent()
        {
            var sys = DependencyService.Get<ISystemMethods>();
            var basicLayout = getBasicLayout();

            // On Android the expression reduces to 1 / FontRatio, elsewhere it is FontRatio
            // itself; e.g. on Android with icon size 24 and FontRatio 1.25 the entry is 24 × 1.8 ×
            // 0.8 ≈ 34.6 high.
            float decelerator = (Device.RuntimePlatform == Device.Android ? sys.Density / sys.FontRatio / sys.Density : sys.FontRatio);
            
            messageEntry = new PopupSingleLineEditor(this)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = size * scale * decelerator,
            };
			messageEntry.SetBinding(Entry.TextProperty, "Message", BindingMode.TwoWay);
			messageEntry.SetBinding(PopupSingleLineEditor.IsBarcodeInitProperty, "IsBarcodeInit");
            // The button is a square as tall as the entry, with its icon at half that size.
            showPasswordIcon = new IconButton
            {
                WidthRequest = messageEntry.HeightRequest,
                HeightRequest = messageEntry.HeightRequest,
                IconSize = (int)(messageEntry.HeightRequest * 0.5),
                TintColor = Theme.PageIconColorStr,
                Command = new Xamarin.Forms.Command(() => showPasswordCommand())
            };
			// Visibility follows the view model's IsPassword, while the masking state is toggled
			// locally.
			showPasswordIcon.SetBinding(IsVisibleProperty, "IsPassword");

            basicLayout.Children.Add(messageEntry);
            basicLayout.Children.Add(showPasswordIcon);
            return basicLayout;
        }

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			var binding = BindingContext as PopupEntryDialogViewModel;
			if (binding != null)
			{
				messageEntry.IsPassword = binding.IsPassword;
				setPasswordIcon();
				// Masked entries use 80% of the list cell font size; other entries on UWP use 90%.
				if (messageEntry.IsPassword)
				{
					messageEntry.FontSize = (int)(Theme.ListCellViewFontSize * 0.8);
				}
                else if (Device.RuntimePlatform == Device.UWP)
                {
                    messageEntry.FontSize = (int)(Theme.ListCellViewFontSize * 0.9);
                }
				messageEntry.Keyboard = binding.KeyboardType;
				// A non-positive TextLength leaves the maximum length unchanged.
				if (binding.TextLength > 0)
					messageEntry.MaxLength = binding.TextLength;
			}
		}

        void showPasswordCommand()
        {
            // Toggles only the entry's masking; the view model's IsPassword is not changed.
            messageEntry.IsPassword = !messageEntry.IsPassword;
            setPasswordIcon();
            //Workaround - fire unfocus-focus event
            if(Device.RuntimePlatform != Device.iOS)
                messageEntry.Focus();
        }

        void setPasswordIcon()
        {
			// designButtonIconAdd is shown while text is masked and "closedeye" while it is
			// visible.
			showPasswordIcon.IconName = messageEntry.IsPassword ? designButtonIconAdd : "closedeye";
		}

        void updateView()
        {
            updateViewsWidth();
			// Android always aligns to the start; elsewhere text aligns to the end only for RTL
			// languages on non-password entries. The cast requires a PopupEntryDialogViewModel
			// context.
			messageEntry.HorizontalTextAlignment = Device.RuntimePlatform == Device.Android ? TextAlignment.Start : Translate.RTL &&
				!(BindingContext as PopupEntryDialogViewModel).IsPassword ? TextAlignment.End : TextAlignment.Start;
			// The button sits directly right of the entry, both offset by the 10-unit padding.
			CustomLayout.SetLayoutBounds(messageEntry, new Rectangle(viewPadding, viewPadding, messageEntry.WidthRequest, messageEntry.HeightRequest));
            CustomLayout.SetLayoutBounds(showPasswordIcon, new Rectangle(messageEntry.WidthRequest + viewPadding, viewPadding, showPasswordIcon.WidthRequest, showPasswordIcon.HeightRequest));
        }

        void updateViewsWidth()
        {
            var binding = BindingContext as PopupEntryDialogViewModel;
            // e.g. PopupWidth 300 with a 40-unit button: 300 − 40 − 20 = 240 for a password, 280
            // otherwise.
            messageEntry.WidthRequest = PopupWidth - (binding.IsPassword ? showPasswordIcon.WidthRequest : 0) - 2 * viewPadding;
        }

        protected override double getContentHeight(double usedHeight)
        {
            // Entry height plus 10 units of padding above and below.
            return messageEntry.HeightRequest + 2*viewPadding;
        }

        protected override void allocatePopup()
        {
            // Width and positions are set before the base allocation runs.
            updateView();
            base.allocatePopup();
        }

        protected override int getSpacing() { return dialogSpacing; }
        public PopupEntryDialogView() : base()
        {
        }
    }
}
