/*
 * Filters the record list's items in three ways: menu filters that narrow items by one column's
 * display text and fill the second and third toolbar rows; a filter popup whose per-column value
 * selections are kept in selectedAttributes; and, for parts-category lists, a SQL query over an
 * Attributes table. getFilteredItems is the entry point that combines them. The popup selections
 * are cached in lastFilteredItems, so any change to the selections or items must call
 * ResetLastFilteredItems before rebuilding. When the connection is valid and
 * DisplaySettings.SaveFilterState is on, selections are saved as (column title, value) pairs by
 * saveFilters and restored by initSelectedFilter.
 */
using CarouselView.FormsPlugin.Abstractions;
using HtmlAgilityPack;
using PriraLix.MobileErp;
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamSvg;
using Color = Xamarin.Forms.Color;
using Timer = System.Timers.Timer;

namespace PriraLix.MobileErp
{
    public partial class RecordListViewModel : BaseViewModel, IScanHandle
    {
        /// <summary>
        /// Keeps the items whose field in the column with this Name shows exactly value, starting
        /// from itemsToFilter or, when that is null, from RecList.OriginalItems. It also updates
        /// the toolbar rows: at level 1, a match that yields further menu filters fills the second
        /// row, bolds value in the first row and clears the third; at level 2 it bolds the second
        /// row and fills the third. Returns null on empty arguments or an unknown column.
        /// </summary>
        private List<ListRecord> getMenuFilterItems(string columnName, string value, int level, List<ListRecord> itemsToFilter = null)
        {
            if (string.IsNullOrEmpty(columnName) || string.IsNullOrEmpty(value) || RecList?.Columns is null || Items is null)
                return null;
            // IndexOf(null) gives -1 when no column has this Name, and the range check below turns
            // that into a null result.
            int colIndex = RecList.Columns.IndexOf(RecList.Columns.FirstOrDefault(c => columnName.Equals(c.Name)));
            if (colIndex >= 0 && colIndex < RecList.Columns.Count)
            {
                var items = ((itemsToFilter is null) ? RecList?.OriginalItems : itemsToFilter)?.Where(lr => lr.ListFields[colIndex]?.DisplayText.Equals(value) ?? false).ToList();
                var otherMenuFilters = getMenuFilters(level + 1, items);
                if (otherMenuFilters != null && otherMenuFilters.Count > 0)
                {
                    if (level == 1)
                    {
                        SecondaryPageToolbarCommands = otherMenuFilters;
                        addEmptyCommands(SecondaryPageToolbarCommands);
                        resetBoldMark(PageToolbarCommands, value);
                        ThirdPageToolbarCommands = null;
                    }
                    else if (level == 2)
                    {
                        resetBoldMark(SecondaryPageToolbarCommands, value);
                        ThirdPageToolbarCommands = otherMenuFilters;
                        addEmptyCommands(ThirdPageToolbarCommands);
                    }
                }
                else if (ThirdPageToolbarCommands != null)
                {
                    resetBoldMark(ThirdPageToolbarCommands, value);
                }
                else if (SecondaryPageToolbarCommands != null)
                {
                    resetBoldMark(SecondaryPageToolbarCommands, value);
                }
                return items;
            }
            return null;
        }

        /// <summary>
        /// Clears IsBold on every non-null command, then bolds the first command whose
        /// MenuItemTitle equals value. If no title matches, nothing stays bold.
        /// </summary>
        private void resetBoldMark(List<CommandLink> items, string value)
        {
            if (items is null || string.IsNullOrEmpty(value))
                return;
            (from c in items where c != null select c).ToList().ForEach(c => c.IsBold = false);
            var boldCommand = items?.FirstOrDefault(c => c is null ? false : value.Equals(c.MenuItemTitle));
            if (boldCommand != null)
                boldCommand.IsBold = true;
        }

        private void sendMenuFilterRefreshCommand() => MessagingCenter.Send(this, MenuFilterRefreshCommandMessage);

        private void sendMenuFilterReduceCommand() => MessagingCenter.Send(this, MenuFilterReduceFilterMessage);

        /// <summary>
        /// Counts records whose field in the column matched by Title or Name equals value. It
        /// counts over the menu-filtered items when there are any, otherwise over RecList.Items,
        /// and returns 0 for an unknown column.
        /// </summary>
        internal int CountAppearances(string column, string value)
        {
            var referencedColumn = RecList.Columns.FirstOrDefault(c => (c.Title != null ? c.Title.Equals(column) : false) || column.Equals(c.Name));
            if (referencedColumn is null)
                return 0;
            // Strips the Unicode right-to-left (U+200F) and left-to-right (U+200E) marks. Both
            // sides of the comparison below are stripped the same way, so marks added for display
            // do not cause a mismatch.
            value = value.Replace("\u200F", string.Empty).Replace("\u200E", string.Empty);
            // A numeric column whose value does not end in a digit is passed back through
            // Field.ReverseConvertHebewText before comparing.
            if (referencedColumn.Type.IsNumeric() && !string.IsNullOrEmpty(value) && !Char.IsDigit(value.LastOrDefault()))
                value = Field.ReverseConvertHebewText(value, true, true, false);

            int indexOf = RecList.Columns.IndexOf(referencedColumn);
            return (menuFilterItems ?? RecList.Items).Count(lr => value.Equals(lr.ListFields[indexOf].DisplayText.Replace("\u200F", string.Empty).Replace("\u200E", string.Empty)));
        }

        /// <summary>
        /// Gives every command named dynamicFilterCommand the current FilterIconName, so those
        /// commands show the active or inactive filter icon.
        /// </summary>
        private void initDynamicFilterIcon()
        {
            var commands = RecList?.Commands?.Where(cmd => dynamicFilterCommand.Equals(cmd.Name));
            if (commands != null)
                foreach (var command in commands)
                {
                    command.MenuItemIcon = FilterIconName;
                }
        }

        internal bool dynamicFilterExist() => RecList?.Commands?.Any(cmd => dynamicFilterCommand.Equals(cmd.Name)) ?? false;

        /// <summary>
        /// Restores saved selections at list start-up. Saved pairs are grouped by column title, and
        /// titles that no longer match a column are dropped. If any group survives, the icon turns
        /// active and the items are rebuilt from the cleared cache.
        /// </summary>
        private void initSelectedFilter()
        {
            if (!Connection.IsActiveAndValid || string.IsNullOrEmpty(RecList?.Name) || !DisplaySettings.SaveFilterState)
                return;
            var filter = ListFilterItems.GetFilterColumns(RecList?.SortConnectionName, RecList?.SortTableName);
            if (filter != null)
                foreach (var name in filter.Select(t => t.Item1).Distinct())
                {
                    if (RecList.Columns.Any(c => name.Equals(c.Title)))
                    {
                        selectedAttributes[name] = filter.Where(t => name.Equals(t.Item1)).Select(t => t.Item2).ToList();
                    }
                }
            if (filter != null && filter.Count > 0 && selectedAttributes.Count > 0)
            {
                FilterIconName = "activeFilter";
                ResetLastFilteredItems();
                rebuildItems(false);
                RecalculateLineBreak();
            }
        }

        private bool oldFilterEnabled => RecList.FilterCommand.MenuItemIcon.Equals("list_filter_active");

        private bool shouldRebuildWithFilters => IsFilterVisible || dynamicFilterExist();

        public bool IsFilterVisible
        {
            get => _isFilterVisible;
            set => SetProperty(ref _isFilterVisible, value);
        }

        public ICommand FilterCommand { get => _filterCommand; set => SetProperty(ref _filterCommand, value); }

        public string FilterIconName { get => _filterIconName; set => SetProperty(ref _filterIconName, value); }

        /// <summary>
        /// Opens the filter popup with one expandable section for each column that is both listed
        /// in UserFilterNames (matched by Title) and accepted by RecordList.FilterColumn. Columns
        /// with no values get no section. When menu filters are active, the offered values come
        /// only from the menu-filtered items.
        /// </summary>
        private async Task runListFilters()
        {
            if (RecList is null)
                return;
            if (RecList.Columns is null || RecList.Columns.Count == 0 || RecList.Items is null || RecList.Items.Count == 0)
            {
                await App.INSTANCE.ShowErrorAndWait(string.Format(Translate.getTranslation("no_visible_items_in_list"), Title));
                return;
            }
            initSearchTextOnFilterFirstTime();
            List<FilterExpandableValues> values = new List<FilterExpandableValues>();
            FilterPopupModel setFilter = new FilterPopupModel(this, Translate.getTranslation("filter_by"), isAttributes: false, isListFilter: true);
            var names = RecList.UserFilterNames;
            var columns = RecList.Columns.Where(c => names.Contains(c.Title) && RecordList.FilterColumn(c)).ToList();
            int controlIndex = 0;
            foreach (var col in columns)
            {
                var items = (activeMenuFilters != null && activeMenuFilters.Count > 0) ? menuFilterItems : null;
                var textValues = filterValuesForColumn(col, items);
                if (textValues == null || textValues.Count == 0)
                    continue;
                // controlIndex counts only the sections that were added, so ListsAreExpanded is
                // indexed by section position, not by column position. Any index past the end of
                // that array defaults to collapsed.
                bool isExpanded = ListsAreExpanded != null && ListsAreExpanded.Length > controlIndex ? ListsAreExpanded[controlIndex] : false;
                FilterExpandableValues filter = new FilterExpandableValues(setFilter, col.Title, textValues, isExpanded);
                values.Add(filter);
                controlIndex++;
            }
            setFilter.SetItems(values);
            setFilter.UpdateExpandedList(true);
            await setFilter.Present();
        }

        /// <summary>
        /// Reads the raw Fields entry at the column's index from each record (items, or
        /// RecList.Items when items is null) and returns the values as sorted, distinct display
        /// strings.
        /// </summary>
        private List<string> filterValuesForColumn(ListColumn col, List<ListRecord> items = null)
        {
            if (RecList is null || RecList.Columns is null || col is null)
                return null;
            int indx = RecList.Columns.IndexOf(col);
            return sortFilterTextValues((items ?? RecList.Items?.ToList())?.Select(lr => lr.Fields[indx])?.ToList());
        }

        /// <summary>
        /// Same as the ListColumn overload, but the column is looked up by Name. A name that is not
        /// found passes null, which returns null.
        /// </summary>
        private List<string> filterValuesForColumn(string col, List<ListRecord> items = null)
        {
            if (string.IsNullOrEmpty(col))
                return null;
            var col2 = RecList?.Columns?.FirstOrDefault(c => col.Equals(c.Name));
            return filterValuesForColumn(col2, items);
        }

        /// <summary>
        /// Ignores the record argument and runs the popup on the current view model, but only when
        /// that view model is a RecordListViewModel.
        /// </summary>
        private static async Task runListFilters(Record r)
        {
            RecordListViewModel vm = App.INSTANCE.CurrentViewModel as RecordListViewModel;
            if (vm != null)
                await vm.runListFilters();
        }

        /// <summary>
        /// Sorts the fields in place by their typed values, so numbers or dates are ordered by
        /// value rather than as text, and only then converts them to display text and removes
        /// duplicates. In menu-filter mode, empty values and the no-value placeholder are left out.
        /// </summary>
        private List<string> sortFilterTextValues(List<Field> values)
        {
            if (values == null || values.Count == 0)
                return new List<string>();

            values.Sort((lf1, lf2) => RecordList.SortByType(lf1.Type, lf1.Value, lf2.Value));
            var distinct = values?.Select(lr => lr.ConvertHebrewText(true))?.Distinct();
            if (hideEmptyFilters)
                return distinct.Where(v => !string.IsNullOrEmpty(v) && !FilterExpandableValues.NoValueString.Equals(v)).ToList();
            return distinct.ToList();
        }

        internal bool hideEmptyFilters => IsMenuFilter;

        internal bool IgnoreFilterCount { get; set; }

        internal bool ExactSearch { get; set; }

        internal bool LikeSearch { get; set; }
        internal int LikeSearchType { get; set; }
        /// <summary>
        /// Refreshes the items' search text once, before the first popup opens. The flag stays
        /// cleared afterwards.
        /// </summary>
        private void initSearchTextOnFilterFirstTime()
        {
            if (firstTimeFilter)
            {
                firstTimeFilter = false;
                updateItemsSearchText();
            }
        }

        internal void ResetLastFilteredItems()
        {
            lastFilteredItems = null;
        }

        /// <summary>
        /// Applies the popup selections. Within one column, a record matches if its text equals any
        /// selected value; across columns, a record must match every column. For example, Color =
        /// [Red, Blue] and Size = [L] keeps red and blue items in size L. The cached result is
        /// returned without looking at itemsToFilter, so callers reset the cache first.
        /// </summary>
        private List<ListRecord> getListFilteredItems(IEnumerable<ListRecord> itemsToFilter = null)
        {
            if (lastFilteredItems != null)
                return lastFilteredItems;

            var emptyValue = FilterExpandableValues.NoValueString;
            var allSelected = AllSelected;
            var allItems = (itemsToFilter == null) ? RecList.Items.ToList() : itemsToFilter.ToList();
            if (allSelected == null || allItems is null)
                return new List<ListRecord>();
            List<string> pks = null;
            foreach (var item in allSelected)
            {
                // Selections and saved filters are keyed by column Title, while menu filters are
                // keyed by column Name.
                ListColumn col = RecList.Columns.FirstOrDefault(c => c.Title?.Equals(item.Key) ?? false);
                if (col is null)
                    continue;
                int indx = RecList.Columns.IndexOf(col);
                if (indx < 0)
                    continue;
                var values = item.Value;
                if (values != null)
                {
                    // Rewrites the shared selection list in place, replacing the no-value
                    // placeholder with an empty string so that it matches fields that have no
                    // text.
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (emptyValue.Equals(values[i]))
                            values[i] = String.Empty;
                    }
                }
                var query = allItems.Where(lr => values?.Contains(lr.Fields[indx].ConvertHebrewText(true)) ?? false).Select(f => f.PK.Value.ToString());
                // The first column seeds the primary-key set, and each later column intersects
                // with it. A selection entry with a null value list yields no keys, so the result
                // becomes empty.
                pks = pks == null ? query?.ToList() : pks?.Intersect(query).ToList();
                allItems = pks == null ? new List<ListRecord>() : allItems.Where(c => pks.Contains(c.PK.Value)).ToList();
            }

            lastFilteredItems = allItems;
            return allItems;
        }

        /// <summary>
        /// With reset set or a user-filter list, no attribute query runs. Otherwise makeFilterQuery
        /// supplies keys, and the text before the first ':' of each row is used as the primary key.
        /// Parts-category lists keep the records with those keys; user-filter lists chain each menu
        /// filter and then the popup selections. When no branch produces items, all of
        /// RecList.Items are returned.
        /// </summary>
        private List<ListRecord> getFilteredItems(bool reset, IEnumerable<ListRecord> itemsToFilter = null)
        {
            bool isUICustomFilter = RecList.UserFilterAvaliable;
            // Each menu filter is applied with level set to activeMenuFilters.Count, not to its
            // own position in the list.
            var ans = reset || isUICustomFilter ? null : makeFilterQuery();
            var customCodeResult = (ans == null && !isUICustomFilter) ? null : new List<string>();
            if (!isUICustomFilter && ans != null && ans.Count > 0)
            {
                foreach (var pair in ans)
                {
                    var parts = (pair as string)?.Split(':');
                    if (parts != null && parts.Length > 0 && !string.IsNullOrEmpty(parts[0]))
                    {
                        customCodeResult.Add(parts[0]);
                    }
                }
            }

            List<ListRecord> items = null;

            if (RecList is PartsCategoriesRecordList)
                items = customCodeResult == null ? RecList.Items.ToList() : RecList.Items.Where(c => customCodeResult.Contains(c.PK.Value)).ToList();
            else if (RecList.UserFilterAvaliable)
            {
                if (activeMenuFilters != null)
                    foreach (var menuFilter in activeMenuFilters)
                    {
                        // A null itemsToFilter is passed on as null, so the menu filter starts
                        // from the original items.
                        itemsToFilter = getMenuFilterItems(menuFilter.Item1, menuFilter.Item2, activeMenuFilters.Count, itemsToFilter?.ToList());
                    }
                items = getListFilteredItems(itemsToFilter);
            }
            return items ?? RecList?.Items?.ToList();
        }

        /// <summary>
        /// Clears the cache and rebuilds the list, sets the icon to active only when some selection
        /// has a value list, and then saves the selections.
        /// </summary>
        internal void FilterList(bool reset)
        {
            ResetLastFilteredItems();
            rebuildItems(String.IsNullOrEmpty(SearchText));
            FilterIconName = (!reset && selectedAttributes.Any(d => d.Value != null)) ? "activeFilter" : "filter";
            initDynamicFilterIcon();
            saveFilters();
        }

        /// <summary>
        /// Flattens selectedAttributes into one (title, value) pair per selected value, which is
        /// the same form initSelectedFilter reads back. NewFilterEnabled is true only while at
        /// least one column has an entry. Parts-category lists are never saved.
        /// </summary>
        private void saveFilters()
        {
            if (!Connection.IsActiveAndValid || !DisplaySettings.SaveFilterState || selectedAttributes is null || RecList is PartsCategoriesRecordList)
                return;
            List<Tuple<string, string>> values = new List<Tuple<string, string>>();

            foreach (string key in selectedAttributes.Keys)
            {
                var list = selectedAttributes[key];
                if (list != null)
                    foreach (string val in list)
                    {
                        values.Add(new Tuple<string, string>(key, val));
                    }
            }

            if (values != null)
                ListFilterItems.SetFilter(RecList?.SortConnectionName, RecList?.SortTableName, values);
            RecList.NewFilterEnabled = selectedAttributes != null && selectedAttributes.Count > 0;
        }
        /// <summary>
        /// Builds a self-join with one Attributes alias per checked attribute. For two attributes,
        /// a1 is tied to a0 by Category and PartNo, a0.Category is bound to the list's
        /// CategoryName, and each alias's Value must be in its own selected set. Returns the first
        /// column of each result row, or null when nothing is checked.
        /// </summary>
        private List<object> makeFilterQuery()
        {
            var cat = (RecList as PartsCategoriesRecordList)?.CategoryName;

            var checkedAttributes = AllSelected;
            if (checkedAttributes == null || checkedAttributes.Count == 0)
            {
                Logger.AddMessageToLog("Can't execute filter action CheckedAttributes are empty");
                return null;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append("select a0.PrimaryKey from\n");

            sb.Append(string.Join(summurizeSeparator, checkedAttributes.Select(c => "Attributes a" + checkedAttributes.IndexOf(c).ToString())));
            sb.Append("\nwhere ");

            sb.Append(string.Join("\nand ", checkedAttributes.Select(c => "a" + checkedAttributes.IndexOf(c).ToString() + ".Attribute = ?")));
            // Parameters are added in the same order as the placeholders in the SQL text: the
            // attribute names, then the category, then each attribute's values. Reordering either
            // side would bind the wrong values.
            var parValues = checkedAttributes.Select(c => new Field(new Column { Name = "a", Type = ColType.Char }) { Value = c.Key }).ToList();
            sb.Append("\nand a0.Category = ?");
            parValues.Add(new Field(new Column { Name = "a", Type = ColType.Char }) { Value = cat });

            for (int i = 1; i < checkedAttributes.Count; i++)
            {
                sb.Append("\nand a" + i.ToString() + ".Category = a0.Category");
            }

            for (int i = 1; i < checkedAttributes.Count; i++)
            {
                sb.Append("\nand a" + i.ToString() + ".PartNo = a0.PartNo");
            }

            for (int i = 0; i < checkedAttributes.Count; i++)
            {
                sb.Append("\nand a" + i.ToString() + ".Value in (");
                sb.Append(string.Join(summurizeSeparator, checkedAttributes[i].Value.Select(c => "?")));
                parValues.AddRange(checkedAttributes[i].Value.Select(c => new Field(new Column { Name = "a", Type = ColType.Char }) { Value = c }));
                sb.Append(")");
            }

            string query = sb.ToString();
            var localResults = Connection.ActiveConnection.ExecuteQuery(query, parValues, new[] { ColType.Char });
            return localResults.Select(c => c[0]).ToList();
        }

        /// <summary>
        /// Clears all selections and the cache and sets the inactive icon. The following save then
        /// stores an empty selection and sets NewFilterEnabled to false.
        /// </summary>
        private void resetFilters()
        {
            ResetLastFilteredItems();
            if (selectedAttributes == null)
                selectedAttributes = new Dictionary<string, List<string>>();
            FilterIconName = "filter";
            selectedAttributes.Clear();
            saveFilters();
        }
    }
}
