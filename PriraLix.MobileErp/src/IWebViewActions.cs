/*
 * Declares back navigation for a web view.
 */
namespace PriraLix.MobileErp
{
    public interface IWebViewActions
    {
        bool CanGoBack();
        void GoBack();
    }
}
