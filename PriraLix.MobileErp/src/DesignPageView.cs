/*
 * Subclasses PageView; the LayoutChildren override hands the same bounds straight to the base, so
 * children are laid out exactly as PageView lays them out.
 */
using Xamarin.Forms;
using System.Collections.Concurrent;
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;

namespace PriraLix.MobileErp
{
    public class DesignPageView : PageView
    {

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);
        }

        private void updateCellCommands()
        {
        }
    }
}
