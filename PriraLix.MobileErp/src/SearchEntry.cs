/*
 * A parentless PageEntry used for searching: undo is off, the border size is 2, and it is always
 * editable.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class SearchEntry : PageEntry
    {
        public SearchEntry() : base(null)
        {
            HasUndo = false;
            BorderSize = 2;
        }

        public override bool IsEditable {
            get {
                return true;
            }
        }
    }
}
