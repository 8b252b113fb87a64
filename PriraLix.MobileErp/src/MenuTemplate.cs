/*
 * Item template for popup menus. Each instance builds one PopupIconButton as wide as the popup,
 * styled from Theme, with the icon after the text and bold text bound to the item's IsBold. The
 * two internal methods let the owning popup adjust that button after it is created.
 */
using Xamarin.Forms;
namespace PriraLix.MobileErp
{
    public class MenuTemplate : PopupTemplate
    {
        public static double ButtonHeight = ToolbarView.ButtonSize;
        /// <summary>
        /// Font size is ButtonHeight times 0.44, and icon size is the toolbar BarHeight times 0.64;
        /// for example, a 50-unit button gives a 22-point font.
        /// </summary>
        const double fontMult = 0.44;
        const double iconSizeMult = 0.64;

        public MenuTemplate(PopupView pop) : base(pop) { }

        protected override View createMainView()
        {
            var menuBtn = new PopupIconButton
            {
                WidthRequest = popupView.PopupWidth,
                IconSize = (int)(ToolbarView.BarHeight * iconSizeMult),
                BackgroundColor = Theme.PopupContentBackgroundColor,
                TextColor = Theme.PopupTextColor,
                FontSize = ButtonHeight * fontMult,
                IconPosition = IconPosition.End,
                TintColor = Theme.PopupIconColorStr,
                HorizontalOptions = LayoutOptions.Fill,
                PressedBackgroundColor = Theme.IconButtonDefaultPressedBackgroundColor
            };
            menuBtn.SetDefaultBindings(false);
            menuBtn.SetBinding(Button.FontAttributesProperty, "IsBold", BindingMode.Default, ChooseListTemplate.fontAttributeConverter);
            return menuBtn;
        }

        internal void SetButtonCloseOnTap(bool close)
        {
            // Both setters do nothing unless createMainView has already produced the button as
            // mainView.
            if (mainView is PopupIconButton btn)
            {
                btn.CloseOnTap = close;
            }
        }

        internal void SetButtonAdditionalBinding(BindableProperty ButtonPropertyName, string BindingContextPropertyName)
        {
            if (mainView is PopupIconButton btn)
            {
                btn.SetBinding(ButtonPropertyName, BindingContextPropertyName);
            }
        }

    }
}
