/*
 * Lists which button sets a dialog shows, including dismiss handling and a custom mode.
 */
using Xamarin.Forms;
namespace PriraLix.MobileErp
{
    public enum OkCancelMode
    {
        None,
        Ok,
        Cancel,
        OkCancel,
        OkCancelNewNext,
        OkCancelNext,
        Calendar,
        OkCancelSave, 
        OkCancelYesNo,
        HandleDismiss,
        CustomMode
    }
}
