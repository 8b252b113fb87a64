/*
 * Dialog whose popup-removal command answers null instead of the false that the inherited Cancel
 * command returns.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    class ManualButtonsPopupDialogViewModel : PopupDialogViewModel
    {
        public override ICommand RemovePopupCommand => new Xamarin.Forms.Command(async () => {
            await MyModel.ReturnResult(null); });
    }
}
