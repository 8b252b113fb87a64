/*
 * Builds the model behind a filter popup for a parts category list. On construction it reads the
 * category from the parent list, queries the Attributes table for the attribute names and each
 * one's distinct values, and wraps each attribute in a FilterExpandableValues group. The parent
 * view model's ListsAreExpanded array remembers which groups are open, kept in step by
 * UpdateExpandedList. FilterCategories passes each group's selected values to the parent and asks
 * it to refilter the list, and ResetAll clears every selection before doing the same. Which query
 * runs depends on whether the Attributes table has CategoryNo and Sort columns.
 */
using PriraLix.MobileErp.Models;
using Xamarin.Forms;
using System.Linq;
using static PriraLix.MobileErp.Models.Extensions;

namespace PriraLix.MobileErp
{
    public class FilterPopupModel : PopupBaseModel
    {
        /// <summary>
        /// Image names for the check box states of filter items.
        /// </summary>
        internal const string UncheckedButtonName = "unchecked_square";
        internal const string CheckedButtonName = "checked_square";
        private const string selectedItemsText = "selected_items";
        /// <summary>
        /// Attribute-name queries; the "No" variants filter by CategoryNo instead of Category, and
        /// the "Sort" variants order by Sort.
        /// </summary>
        private const string attributeQuery = "select distinct Attribute from Attributes where Category = ?";
        private const string attributeQueryNo = "select distinct Attribute from Attributes where CategoryNo = ?";
        private const string attributeQuerySort = "select distinct Attribute from Attributes where Category = ? order by Sort";
        private const string attributeQueryNoSort = "select distinct Attribute from Attributes where CategoryNo = ? order by Sort";
        /// <summary>
        /// Value queries for one attribute, skipping null and empty values; the "Sort" variants
        /// order by ASort.
        /// </summary>
        private const string filterAttributeValueQuery = "select distinct Value from Attributes where Category = ? and Attribute = ? and Value is not null and Value <> ''";
        private const string filterAttributeValueQueryNo = "select distinct Value from Attributes where CategoryNo = ? and Attribute = ? and Value is not null and Value <> ''";
        private const string filterAttributeValueQuerySort = "select distinct Value from Attributes where Category = ? and Attribute = ? and Value is not null and Value <> '' order by ASort";
        private const string filterAttributeValueQueryNoSort = "select distinct Value from Attributes where CategoryNo = ? and Attribute = ? and Value is not null and Value <> '' order by ASort";
        /// <summary>
        /// Read by UpdateExpandedList to decide whether an expanded-state array of a different
        /// length is kept.
        /// </summary>
        internal bool listFilter;

        public bool IsAttributes { get; set; }
        public FilterPopupModel(RecordListViewModel parentVM, string title, bool isAttributes = true, bool isListFilter = false)
        {
            // An empty title is logged and replaced by an empty string.
            if (string.IsNullOrEmpty(title))
            {
                Logger.AddMessageToLog("FilterPopupModel title is empty", false);
                title = string.Empty;
            }
            if (parentVM == null)
            {
                // With no parent the constructor returns before any setup, so ListedItems stays
                // null and HasReturnTask stays false.
                Logger.AddMessageToLog("FilterPopupModel constructor: parent VM is empty", false);
                return;
            }
            HasReturnTask = true;
            Title = title;
            ParentViewModel = parentVM;
            IsAttributes = isAttributes;
            // Category name and number are taken only from a PartsCategoriesRecordList; for any
            // other list both stay null.
            CategoryName = (ParentViewModel?.RecList as PartsCategoriesRecordList)?.CategoryName;
            CategoryNo = (ParentViewModel?.RecList as PartsCategoriesRecordList)?.CategoryNo;
            ListedItems = isAttributes ? createItems() : new System.Collections.Generic.List<FilterExpandableValues>();
            // listFilter has to be set before the call below, which reads it.
            listFilter = isListFilter;
            UpdateExpandedList(true);
        }

        /// <summary>
        /// Keeps the parent's ListsAreExpanded array in step with ListedItems. The array is
        /// replaced with all false when missing, or when its length differs and either it is empty
        /// or this is not a list filter. For example, with 3 stored flags and 5 groups, a normal
        /// filter gets a new array of 5, while a list filter keeps the 3 unchanged. With equal
        /// lengths and init false, each group's Expanded state is copied into the array.
        /// </summary>
        internal void UpdateExpandedList(bool init = false)
        {
            if (ParentViewModel == null)
            {
                return;
            }
            if (ParentViewModel.ListsAreExpanded == null ||
                (ParentViewModel.ListsAreExpanded.Length != ListedItems.Count &&
                (ParentViewModel.ListsAreExpanded.Length == 0 || !listFilter)))
            {
                // new
                bool[] exp = new bool[ListedItems.Count];
                for (int i = 0; i < exp.Length; i++)
                {
                    exp[i] = false;
                }
                ParentViewModel.ListsAreExpanded = exp;
            }
            else if (ParentViewModel.ListsAreExpanded.Length == ListedItems.Count && !init)
            {
                int i = 0;
                foreach (var item in ListedItems)
                {
                    ParentViewModel.ListsAreExpanded[i] = item.Expanded;
                    i++;
                }
            }
        }

        public RecordListViewModel ParentViewModel { get; set; }

        public string CategoryName { get; private set; }
        public string CategoryNo { get; private set; }
        public System.Collections.Generic.List<FilterExpandableValues> ListedItems { get; private set; }

        /// <summary>
        /// Clears all selections, then refilters with the reset flag set.
        /// </summary>
        internal void ResetAll()
        {
            foreach (var item in ListedItems)
            {
                item.ResetSelections();
            }

            FilterCategories(true);
        }

        public static bool IsAttributesAvailable(string categoryName, string categoryNo)
        {
            var attributes = getAllAttributes(categoryName, categoryNo);
            // True when the category has at least one attribute row.
            return attributes?.Any() == true;
        }

        public static bool attributeWithCategoryNo()
        {
            return BaseTable.TableHasColumnName("Attributes", "CategoryNo");
        }

        public static bool attributeWithSort()
        {
            return BaseTable.TableHasColumnName("Attributes", "Sort");
        }

        /// <summary>
        /// Chooses among four queries: CategoryNo when that column exists and Category otherwise,
        /// each ordered by Sort when that column exists.
        /// </summary>
        private static System.Collections.Generic.List<string> getAllAttributes(string categoryName, string categoryNo)
        {
            if (attributeWithSort())
            {
                if (attributeWithCategoryNo())
                {
                    return Connection.ActiveConnection.ExecuteQuery(attributeQueryNoSort, categoryNo, typeof(string)).Select(item => item[0] as string).ToList();
                }
                return Connection.ActiveConnection.ExecuteQuery(attributeQuerySort, categoryName, typeof(string)).Select(item => item[0] as string).ToList();
            }
            else if (attributeWithCategoryNo())
            {
                return Connection.ActiveConnection.ExecuteQuery(attributeQueryNo, categoryNo, typeof(string)).Select(item => item[0] as string).ToList();
            }
            else
                return Connection.ActiveConnection.ExecuteQuery(attributeQuery, categoryName, typeof(string)).Select(item => item[0] as string).ToList();
        }

        /// <summary>
        /// Returns the attribute names when isAttributes is true, or else the values of
        /// attributeName.
        /// </summary>
        private System.Collections.Generic.List<string> getAllValuesOfAttribute(bool isAttributes, string attributeName = null)
        {
            System.Collections.Generic.List<string> items = null;
            if (isAttributes)
            {
                items = getAllAttributes(CategoryName, CategoryNo);
            }
            else if (attributeWithCategoryNo())
            {
                if (attributeWithSort())
                {
                    items = Connection.ActiveConnection.ExecuteQuery(filterAttributeValueQueryNoSort,
                        CategoryNo, attributeName, typeof(string)).Select(item => item[0] as string).ToList();
                }
                else
                    items = Connection.ActiveConnection.ExecuteQuery(filterAttributeValueQueryNo,
                        CategoryNo, attributeName, typeof(string)).Select(item => item[0] as string).ToList();
            }
            else if (attributeWithSort())
            {
                items = Connection.ActiveConnection.ExecuteQuery(filterAttributeValueQuerySort,
                    CategoryName, attributeName, typeof(string)).Select(item => item[0] as string).ToList();
            }
            else
                items = Connection.ActiveConnection.ExecuteQuery(filterAttributeValueQuery,
                    CategoryName, attributeName, typeof(string)).Select(item => item[0] as string).ToList();
            // Without a Sort column, ordering is done in memory: attribute names by the default
            // string comparer, values numerically.
            if (!attributeWithSort())
            {
                if (isAttributes)
                {
                    items.Sort();
                }
                else
                    items.Sort((str1, str2) => compareStringNumbers(str1, str2));
            }
            return items;
        }
        /// <summary>
        /// Text that is not a number parses as 0, so "abc" ties with "0", and "10" sorts after "9".
        /// </summary>
        private int compareStringNumbers(string str1, string str2)
        {
            if (string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2))
            {
                return 0;
            }
            double num1 = 0, num2 = 0;
            double.TryParse(str1, out num1);
            double.TryParse(str2, out num2);
            if (num1 != num2)
            {
                return num1 > num2 ? 1 : -1;
            }
            return 0;
        }

        private System.Collections.Generic.List<FilterExpandableValues> createItems()
        {
            var items = new System.Collections.Generic.List<FilterExpandableValues>();
            var list = getAllValuesOfAttribute(true);
            // Stored expanded flags are used only when their count equals the attribute count, so
            // each index lines up with an attribute.
            bool initExp = ParentViewModel?.ListsAreExpanded != null && ParentViewModel.ListsAreExpanded.Length == list.Count;
            bool exp = false;
            int i = 0;
            foreach (var item in list)
            {
                if (initExp)
                {
                    exp = ParentViewModel?.ListsAreExpanded?[i] ?? false;
                }
                // Runs one values query per attribute.
                var vals = createItems(item, getAllValuesOfAttribute(false, item), exp);
                if (vals != null)
                {
                    items.Add(vals);
                }
                // The index advances even when a group is skipped, so it keeps matching the
                // position in the attribute list.
                i++;
            }

            return items;
        }

        internal void SetItems(System.Collections.Generic.List<FilterExpandableValues> list)
        {
            if (list == null)
            {
                return;
            }
            ListedItems = list;
        }

        private FilterExpandableValues createItems(string attributeName, System.Collections.Generic.IEnumerable<object> itemNames, bool expanded)
        {
            // No group is built for a missing value list or an empty attribute name.
            if (itemNames == null || string.IsNullOrEmpty(attributeName))
            {
                return null;
            }
            return new FilterExpandableValues(this, attributeName, itemNames, expanded);
        }

        internal void FilterCategories(bool reset = false)
        {
            foreach (var item in ListedItems)
            {
                var list = item.SelectedValues;
                // An empty selection is passed as null, meaning no filter on that attribute.
                ParentViewModel?.SetSelectedForAttribute(item.Title, list != null && list.Any() ? list : null);
            }
            // Runs once after all attributes have been passed on.
            ParentViewModel?.FilterList(reset);
        }

        public override async System.Threading.Tasks.Task<object> Present()
        {
            // With nothing to filter, a translated message is shown and null is returned without
            // opening the popup.
            if (ListedItems == null || !ListedItems.Any())
            {
                ReturnValue = null;
                await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("no_filter_items_msg"));
                return null;
            }
            return await base.Present();
        }

        public override System.Type GetViewModelType()
        {
            return typeof(FilterPopupViewModel);
        }
    }
}
