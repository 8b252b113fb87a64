/*
 * Subclasses NavigationPage and passes the given root page straight to the base constructor,
 * adding no behaviour.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class AnimationNavigationPage : NavigationPage
    {
        public AnimationNavigationPage(Xamarin.Forms.Page p) : base(p)
        {

        }
    }
}
