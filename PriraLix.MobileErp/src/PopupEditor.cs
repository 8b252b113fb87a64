/*
 * Multi-line editor for popup dialogs, as wide as the given popup or left unsized without one,
 * with its placeholder bound to Hint.
 */
using Xamarin.Forms;
namespace PriraLix.MobileErp
{
    public class PopupEditor : Editor
    {
        public PopupEditor(PopupEditorDialogView popup=null)
        {
            this.WidthRequest = popup!=null?popup.PopupWidth:-1;
            Keyboard = Keyboard.Default;
            this.SetBinding(PlaceholderProperty, "Hint");
        }
    }
}
