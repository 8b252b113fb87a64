/*
 * A plain BoxView subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class DesignBoxSeparator : BoxView
    {
        public DesignBoxSeparator()
        {
        }
    }
}
