/*
 * Declares a way to show a short toast message.
 */
namespace PriraLix.MobileErp
{
    public interface IToastManager
    {
        void ShowToast(string text);
    }
}
