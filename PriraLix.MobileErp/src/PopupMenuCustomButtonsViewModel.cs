/*
 * Sort-order menu. Tapping an item cycles it through ascending, descending and unsorted, and each
 * item's ButtonTextWithIcon holds its 1-based sort position as text. A custom button bar offers
 * Cancel, Default and OK, and each closes the popup after answering. Cancel answers null and
 * Default answers the removeSort marker. OK answers one tuple of entity name, position and
 * descending flag per item. sortOrder counts the positions in use; Init seeds it from the highest
 * existing position so new selections follow existing ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class PopupMenuCustomButtonsViewModel : PopupMenuViewModel
    {
        internal const string upIcon = "smallArrowUp";
        internal const string downIcon = "smallArrowDown";

        private int sortOrder;
        internal const string RemoveSortName = "removeSort";

        public PopupMenuCustomButtonsViewModel()
        {
        }

        public override void Init(object args = null)
        {
            base.Init(args);
            CustomButtonsInfo = initCustomButtons();
            initCommands();
            sortOrder = getMaxSortOrder();
        }

        private int getMaxSortOrder()
        {
            var max = 0;
            // Empty or non-numeric texts are skipped, so with no sorted items the result is 0;
            // items "1" and "3" give 3.
            foreach (CommandLink cl in ItemsMenuItemCommand.Where(c => c is CommandLink))
            {
                if (!string.IsNullOrEmpty(cl.ButtonTextWithIcon) && int.TryParse(cl.ButtonTextWithIcon, out int converted) &&
                        converted > max)
                {
                    max = converted;
                }
            }
            return max;
        }

        private void initCommands()
        {
            foreach (var item in ItemsMenuItemCommand)
            {
                // Replaces any command the items already had; each closure captures its own item.
                item.MenuItemCommand = new Xamarin.Forms.Command(() => { iconPressed(item); });
            }
        }

        /// <summary>
        /// Cycles empty to up, where the item takes a new position; up to down, where it keeps its
        /// position; and down to empty, where the position is cleared and later positions shift
        /// down. Example: A=1 up, B=2 up, sortOrder 2. Tapping A makes it down and still 1. Tapping
        /// A again clears it, sortOrder becomes 1 and B becomes 1.
        /// </summary>
        private void iconPressed(ICommandMenuItem item)
        {
            if (item == null) return;
            var removed = string.IsNullOrEmpty(item.MenuItemIcon);
            if (removed) sortOrder++;
            item.MenuItemIcon = removed ? upIcon : (upIcon.Equals(item.MenuItemIcon) ? downIcon : string.Empty);
            if (string.IsNullOrEmpty(item.MenuItemIcon))
            {
                sortOrder--;
                reduceAllThatBigger((item as CommandLink)?.ButtonTextWithIcon);
            }
            // A newly sorted item takes the current sortOrder; an item that was already sorted
            // keeps its number.
            if (item is CommandLink cl) cl.ButtonTextWithIcon = string.IsNullOrEmpty(item.MenuItemIcon) ? string.Empty :
                    (string.IsNullOrEmpty(cl.ButtonTextWithIcon) ? sortOrder.ToString() : cl.ButtonTextWithIcon);
        }

        /// <summary>
        /// Closes the gap a removed position leaves. Removing "2" from positions 1, 2 and 3 turns 3
        /// into 2, while 1 is untouched.
        /// </summary>
        private void reduceAllThatBigger(string str)
        {
            if (string.IsNullOrEmpty(str)) return;
            if (!int.TryParse(str, out int converted)) return;
            foreach (CommandLink cl in ItemsMenuItemCommand.Where(c => c is CommandLink))
            {
                if (!string.IsNullOrEmpty(cl.ButtonTextWithIcon) && int.TryParse(cl.ButtonTextWithIcon, out int compare) &&
                        compare > converted && compare > 1)
                {
                    cl.ButtonTextWithIcon = (compare - 1).ToString();
                }
            }
        }

        /// <summary>
        /// Slots are, in order, cancel, up arrow, default, down arrow and OK. Only cancel, default
        /// and OK are visible; the arrow slots get no colour or command.
        /// </summary>
        private OkCancelBarCustomInfo initCustomButtons()
        {
            OkCancelBarCustomInfo info = new OkCancelBarCustomInfo();
            var okText = Translate.getTranslation("ok_btn");
            var defaultStr = Translate.getTranslation("default_label");
            info.SetButtonsNames(Translate.getTranslation("cancel_btn"), "up_arrow", defaultStr, 
                                    "down_arrow", okText);
            info.SetButtonsIcons("cancel_mark", "up_arrow", null,
                                "down_arrow", "ok_mark");

            var okColor = Theme.OkButtonColor;
            var defaultClmnColor = Theme.NewLineButtonColor;

            info.SetButtonsColors(Theme.CancelButtonColor, null, defaultClmnColor, null, okColor);

            info.SetVisibleButtons(true, false, true, false, true);

            // OkButtonCommand builds a new command on every read, so one instance is taken here
            // for the bar.
            var okCmd = OkButtonCommand;

            var defCmd = new Xamarin.Forms.Command(async () => { await defaultCommand(); });

            info.SetButtonsCommands(CancelButtonCommand, null, defCmd, null, okCmd);

            return info;
        }

        private async System.Threading.Tasks.Task defaultCommand()
        {
            // The result is handed back before the popup is removed explicitly; Cancel and OK
            // follow the same order.
            await MyModel.ReturnResult(RemoveSortName);
            App.INSTANCE.RemovePopup();
        }

        public override ICommand CancelButtonCommand => new Xamarin.Forms.Command(async () => {
            await MyModel.ReturnResult(null);
            App.INSTANCE.RemovePopup();
        });

        public override ICommand OkButtonCommand => new Xamarin.Forms.Command(async () => {
            await okCmd();
        });

        private async System.Threading.Tasks.Task okCmd()
        {
            List<Tuple<string, int, bool>> result = new List<Tuple<string, int, bool>>();
            foreach (CommandLink cl in MyModel.Items.Where(c => c is CommandLink))
            {
                // Empty or unparsable text leaves the position at 0. Unsorted items therefore
                // still appear in the result, and descending is true only for the down icon.
                int.TryParse(cl?.ButtonTextWithIcon, out int sortorder);
                Tuple<string, int, bool> row = new Tuple<string, int, bool>(cl.TargetEntityName,
                                                                            sortorder, downIcon.Equals(cl.MenuItemIcon)
                                                                            );
                result.Add(row);
            }
            await MyModel.ReturnResult(result);
            App.INSTANCE.RemovePopup();
        }

        public OkCancelBarCustomInfo CustomButtonsInfo { get; private set; }

        public override OkCancelMode ButtonsMode => OkCancelMode.CustomMode;
    }
}
