/*
 * A multi-line editor popup bound two-way to the view model's Message, taking half the screen
 * height less the height used by the rest of the popup, with a width scale of 0.97.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class PopupEditorDialogView : PopupView
    {
        const int dialogSpacing = 2;
        const int maxEntryLinesNumber = 10;

        PopupEditor messageEntry { get; set; }

        protected override View createPopupContent()
        {
            messageEntry = new PopupEditor(this);
            if (Device.RuntimePlatform == "UWP")
        {
            // UWP uses a font 90% of the list cell size, truncated to an integer.
            messageEntry.FontSize = (int)(Theme.ListCellViewFontSize * 0.9);
        }
            messageEntry.SetBinding(Editor.TextProperty, "Message", BindingMode.TwoWay);
            var basicLayout = getBasicLayout();
            basicLayout.Children.Add(messageEntry);
            return basicLayout;
        }

        protected override double getContentHeight(double usedHeight)
        {
            // e.g. screen height 800 and used height 150: 400 − 150 = 250.
            return DependencyService.Get<ISystemMethods>().ScreenHeight/2 - usedHeight;
        }

        protected override void allocatePopup()
        {
            // The maximum length is applied before the base allocation, and only for a positive
            // TextLength on a BasicPopupDialogViewModel.
            setMaxLength();
            base.allocatePopup();

            // The editor is inset 2 units on each side of the content area.
            CustomLayout.SetLayoutBounds(messageEntry, new Rectangle(2, 2, PopupWidth - 4,
    popupContent.HeightRequest - 4));
        }

        void setMaxLength()
        {
            var binding = BindingContext as BasicPopupDialogViewModel;
            if (binding != null && binding.TextLength > 0)
                messageEntry.MaxLength = binding.TextLength;
        }
        protected override int getSpacing() { return dialogSpacing; }

        protected override double widthScale
        {
            get { return 0.97; }
        }
        public PopupEditorDialogView() : base()
        {
        }
    }
}
