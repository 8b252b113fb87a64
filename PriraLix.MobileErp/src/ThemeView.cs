using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// Page for giving the user a theme customization.
    /// </summary>
    public class ThemeView : MenuView
    {
        /// <summary>
        /// All behavior comes from MenuView.
        /// </summary>
        public ThemeView()
        {
        }
    }
}
