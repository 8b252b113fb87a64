/*
 * A PopupDialogView subclass that adds nothing beyond calling the base constructor.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class ManualButtonsPopupDialogView : PopupDialogView
    {
        public ManualButtonsPopupDialogView() : base()
        {
        }
    }
}
