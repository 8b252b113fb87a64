/*
 * Adds nothing to RecordListView; all its behaviour is inherited.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class ChangeListView : RecordListView
    {
    }
}
