/*
 * Single-line entry for popup dialogs, with the default keyboard and its placeholder bound to
 * Hint. It adds a two-way bindable IsBarcodeInit flag that defaults to false.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
   public class PopupSingleLineEditor: Entry
    {
        public PopupSingleLineEditor(PopupEntryDialogView popup)
        {
            Keyboard = Keyboard.Default;
            this.SetBinding(PlaceholderProperty, "Hint");
        }
        public  static BindableProperty IsBarcodeInitProperty
                      = BindableProperty.Create(nameof(IsBarcodeInit), typeof(bool), typeof(PopupSingleLineEditor), defaultValue: false,defaultBindingMode:BindingMode.TwoWay);

        public bool IsBarcodeInit
        {

            get { return (bool)GetValue(IsBarcodeInitProperty); }
            set { SetValue(IsBarcodeInitProperty, value); }
        }
    }
}
