/*
 * Icon button for popups. After normal click handling it closes the current popup unless
 * CloseOnTap is off, and it carries a bindable TextToDraw string.
 */
using Xamarin.Forms;
namespace PriraLix.MobileErp
{
    public class PopupIconButton : IconButton, IIconWithText
    {
        public override void OnClicked()
        {
            base.OnClicked();
            if (CloseOnTap)
            {
                App.INSTANCE.RemovePopup();
            }
        }
        public static BindableProperty TextToDrawProperty
                     = BindableProperty.Create(nameof(TextToDraw), typeof(string), typeof(MenuButton), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);

        public string TextToDraw
        {

            get { return (string)GetValue(TextToDrawProperty); }
            set { SetValue(TextToDrawProperty, value); }
        }

        /// <summary>
        /// Defaults to true; PopupMenuCustomButtonsView clears it.
        /// </summary>
        internal bool CloseOnTap { get; set; } = true;
    }
}
