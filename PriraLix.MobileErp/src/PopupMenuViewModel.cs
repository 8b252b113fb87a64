/*
 * Menu popup that lists the model's items. Cancel answers null and appears as a button only on
 * iOS; other platforms show no OK/Cancel bar. Position and ExecuteAfterClose come from a
 * PopupMenuModel, falling back to the base position and false for other models.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class PopupMenuViewModel : PopupBaseViewModel
    {
        public PopupMenuViewModel()
        {
        }

        public override void Init(object args = null)
        {
            base.Init(args);
            IsModal = true;
            HasBackButton = false;
            HasFavoriteMenu = false;
        }
        public override PopupPosition Position => MyModel is PopupMenuModel ? (MyModel as PopupMenuModel).Position : base.Position;

        public override IEnumerable<ICommandMenuItem> ItemsMenuItemCommand => MyModel.Items;

        public override List<object> MenuItems
        {
            get
            {
                // No items gives null rather than an empty list.
                return ItemsMenuItemCommand == null || ItemsMenuItemCommand.Count() <= 0 ? null : 
                    ItemsMenuItemCommand.Cast<object>().ToList();
            }
        }

        public override ICommand CancelButtonCommand => new Xamarin.Forms.Command(async () => { await MyModel.ReturnResult(null); });

        public override OkCancelMode ButtonsMode => Device.RuntimePlatform == Device.iOS ? OkCancelMode.Cancel : OkCancelMode.None;

        public bool ExecuteAfterClose => MyModel is PopupMenuModel model && model.ExecuteAfterClose;
    }
}
