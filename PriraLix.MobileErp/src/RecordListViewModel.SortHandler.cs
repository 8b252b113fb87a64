/*
 * Handles the sort command of a record list. It finds the current RecordListViewModel through
 * App.INSTANCE and shows the design menu when design mode is on. Otherwise it builds a popup of
 * the visible, non-picture columns, marked with their existing sort order and direction. The popup
 * result either clears the sort or supplies a new list of (column, order, flag) tuples. When
 * DisplaySettings.SaveSortState is set, that state is stored through ListSortItems by connection
 * and table name, otherwise in RecList.currentSortColumns; any non-null result then re-sorts and
 * rebuilds the items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    public partial class RecordListViewModel: BaseViewModel, IScanHandle
    {
        private static async Task SortHandler(Record r)
        {
            var vm = App.INSTANCE.CurrentViewModel as RecordListViewModel;
            // Static handler, so it only acts when the active view model is a record list.
            if (vm == null)
                return;

            if (vm.DesignModeEnabled)
            {
                await vm.DesignShowMenuOfType(CommandLinkType.SORT);
                return;
            }

            string tableName = vm.RecList?.SortTableName;
            string conName = vm.RecList?.SortConnectionName;

            // Each tuple holds the column name (Item1) and its display title (Item2); hidden and
            // picture columns are left out.
            var columns = vm.RecList
                    ?.Columns
                    ?.Where(c => c.ToShow && !c.IsPicture)
                    ?.Select(c => new Tuple<string, string>(c.Name, c.Title))
                    ?.ToList();

            if(columns == null)
            {
                Logger.AddMessageToLog($"Trying to sort table: {tableName}, but columns are empty");
                return;
            }

            var commands = new List<CommandLink>();

            if (vm.RecList.currentSortColumns == null)
                vm.RecList.currentSortColumns = new List<Tuple<string, int, bool>>();

            // Reads the saved sort state for this connection and table when saving is enabled,
            // otherwise the in-memory list.
            var currentSortValues = DisplaySettings.SaveSortState?ListSortItems.GetSortColumns(conName, tableName)
              : vm.RecList.currentSortColumns;

            foreach (var colName in columns)
            {
                var c = new CommandLink()
                {
                    MenuItemTitle = colName.Item2,
                    TargetEntityName = colName.Item1,
                };

                // Markers are shown only when the stored sort entries match the visible columns
                // one for one in count; for example 3 stored entries against 4 visible columns
                // show no markers.
                if (currentSortValues != null 
                && currentSortValues.Count == columns.Count)
                {
                    var t = currentSortValues
                        .FirstOrDefault(s => s?.Item1?.Equals(colName.Item1) == true);
                    // An order of 0 or less means the column takes no part in the sort.
                    if (t != null && t.Item2 > 0)
                    {
                        c.ButtonTextWithIcon = $"{t.Item2}";
                        // Item3 true shows the down arrow, false the up arrow.
                        c.MenuItemIcon = t.Item3 ? "smallArrowDown" : "smallArrowUp";
                    }
                }

                commands.Add(c);
            }

            var result = await new PopupMenuCustomButtonsModel(commands, Translate.getTranslation("sort_label"), r, PopupPosition.Center).Present();

            var toolbarCommand = vm.toolbarSortCommand;

            //clicked on remove
            if (result is string && "removeSort".Equals(result))
            {
                if (DisplaySettings.SaveSortState)
                    ListSortItems.RemoveSort(conName, tableName);
                else
                    vm.RecList.currentSortColumns.Clear();
                vm.RecList.resetSort();

                var newItem = new CommandLink(sortCommandName);
                if (toolbarCommand != null)
                    toolbarCommand.MenuItemIcon = newItem != null ? newItem.MenuItemIcon : "sort";
            }
            else if (result is List<Tuple<string, int, bool>> list)
            {
                // Copies the popup's tuples into a new list before it is stored and assigned.
                var lst = new List<Tuple<string, int, bool>>();

                foreach (var item in list)
                {
                    lst.Add(new Tuple<string, int, bool>(item.Item1, item.Item2, item.Item3));
                }

                if (DisplaySettings.SaveSortState)
                    ListSortItems.SetSort(conName, tableName, lst);

                vm.RecList.currentSortColumns = lst;
                var hasSort = list.Any(t => t.Item2 > 0);
                if (toolbarCommand != null)
                    toolbarCommand.MenuItemIcon = hasSort ? "sortTriangleActive" : "sortTriangleNotActive";
            }

            // A null result means the popup closed without a choice, so nothing is re-sorted.
            if (result != null)
            {
                vm.RecList.UpdateSort();
                //sort cached items (bypassing all)
                if (vm.lastFilteredItems != null)
                {
                    // Re-sorts the cached filtered items before the rebuild.
                    vm.resortExistingItems(vm.lastFilteredItems);
                }
                vm.rebuildItems(false, null, false);
            }
        }
    }
}
