/*
 * Declares a layout with panes that move by a given delta, optionally for a specific element.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public interface ISplittable
    {
        void UpdatePanesPosition(double delta, object element = null);
    }
}
