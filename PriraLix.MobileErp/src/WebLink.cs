/*
 * A UrlWebViewSource subclass that adds only a parameterless constructor.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class WebLink : UrlWebViewSource
    {
        #region Constructors

        public WebLink() : base()
        {
        }

        #endregion
    }
}
