/*
 * Android row layout that passes row-height change requests up to its owning MenuCell.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class MenuCellLayout: CustomLayout, IExpandableList
    {
        public void ChangeListRowHeight(double height)
        {
            if (Parent is MenuCell cell)
            {
                cell.ExpandRowHeight(height);
            }
        }
    }
}
