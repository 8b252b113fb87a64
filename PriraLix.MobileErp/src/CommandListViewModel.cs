/*
 * Base for an editable, ordered list of CommandLink entries, where each entry's LinkOrder is used
 * as its index in Items. Moving, renaming and deleting adjust LinkOrder values and then call
 * reorderItems. reorderItems replaces the collection with one sorted by LinkOrder and gives only
 * the last entry a separator. Subclasses persist title edits through updateTitle.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    public abstract class CommandListViewModel : BaseViewModel
    {
        public ObservableCollection<CommandLink> Items
        {
            get
            {
                return _myItems;
            }
            set
            {
                SetProperty(ref _myItems, value);
            }
        }
        private ObservableCollection<CommandLink> _myItems;

        public override void Init(object args)
        {
            HasBackButton = true;
            HasFavoriteMenu = false;
        }

        /// <summary>
        /// Swaps LinkOrder with the neighbour. For example, moving the entry at 2 up gives it 1 and
        /// the entry at index 1 gets 2, and the re-sort then puts them in place. Moves past either
        /// end do nothing.
        /// </summary>
        internal void ChangeItemOrder(CommandLink cmd, bool up)
        {
            if (cmd == null || cmd.Name == null) return;
            int startOrder = cmd.LinkOrder;
            int endOrder = startOrder + (up ? -1 : 1);
            if (startOrder > Items.Count - 1 || startOrder < 0 || endOrder > Items.Count - 1 || endOrder < 0)
                return;
            Items.ElementAt(startOrder).LinkOrder = endOrder;
            Items.ElementAt(endOrder).LinkOrder = startOrder;
            reorderItems();
        }

        internal virtual Task TapCommand(CommandLink cmd)
        {
            return new Task(() => { });
        }

        internal async Task ChangeTitle(CommandLink cmd)
        {
            if (cmd == null) return;
            var newTitle = await new PopupEntryDialogModel(Translate.getTranslation("change_name"), cmd.Title, true).Present() as string;
            // A null result means the dialog was cancelled, so nothing changes.
            if (newTitle == null) return;
            updateTitle(cmd, newTitle);
            reorderItems();
        }

        protected abstract void updateTitle(CommandLink cmd, string newTitle);

        internal virtual async Task DeleteCommand(CommandLink cmd)
        {
            if (cmd == null || cmd.Name == null || 
                !await App.INSTANCE.ShowWarningAndWait(string.Format("delete_from_list".translateDictKey(), cmd.Title))) return;
            // LinkOrder is used as the index to remove, then every remaining entry is renumbered 0
            // to Count-1.
            Items.RemoveAt(cmd.LinkOrder);
            for (int i = 0; i < Items.Count; i++)
                Items.ElementAt(i).LinkOrder = i;
            reorderItems();
        }

        protected virtual void reorderItems()
        {
            if (Items != null)
            {
                // Assigning through the setter lets SetProperty announce the new, sorted
                // collection.
                Items = new ObservableCollection<CommandLink>(Items.OrderBy(c => c.LinkOrder));
            }
            else
            {
                Items = new ObservableCollection<CommandLink>();
            }
            setSeparatorInEnd();
        }

        private void setSeparatorInEnd()
        {
            if (Items != null && Items.Count > 0)
            {
                foreach (var i in Items)
                    i.AddSeparatorAfter = false;
                // After all flags are cleared, only the final entry gets a separator.
                Items.LastOrDefault().AddSeparatorAfter = true;
            }
        }
    }
}
