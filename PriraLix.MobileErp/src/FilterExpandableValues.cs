/*
 * Builds the expandable list of selectable values for one filter attribute in a filter popup, and
 * handles both expansion and per-value selection. Every value command is kept in allItems, but the
 * collection itself holds them only while Expanded is true, so a bound list shows or hides them as
 * the title command is tapped. Selection state lives entirely in each value command's
 * MenuItemIcon: a tap flips the checked or unchecked icon and SelectedValues reads it back. Counts
 * and previous selections come from the parent model's view model, and changes go back through
 * FilterCategories and UpdateExpandedList.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using PriraLix.MobileErp.Models;
using static PriraLix.MobileErp.Models.Extensions;

namespace PriraLix.MobileErp
{
    public class FilterExpandableValues : ObservableCollection<CommandLink>
    {
        private const string expandIcon = "filter_expand_triangle";
        private const string reduceIcon = "filter_reduce_triangle";
        private const string noValue = "no_value_title";
        public string Title { get; set; }
        public CommandLink TitleCommand { get; set; }
        ObservableCollection<CommandLink> allItems { get; set; }
        FilterPopupModel parentModel { get; set; }
        RecordListViewModel parentVM => parentModel?.ParentViewModel;
        List<string> prevSelection { get; set; }
        public bool Expanded { get; set; }

        /// <summary>
        /// The assignment order matters. parentModel must be set before createItems because
        /// parentVM is derived from it. Expanded must be set before createCommand because the icon
        /// reads it. Title must be set before createItems because counts are looked up by Title.
        /// </summary>
        public FilterExpandableValues(FilterPopupModel model, string title, IEnumerable<Object> itemNames, bool expanded)
        {
            parentModel = model;
            Title = title;
            Expanded = expanded;
            TitleCommand = createCommand(title);
            allItems = createItems(title, itemNames);
            if(expanded)
            {
                foreach (var item in allItems)
                {
                    Add(item);
                }
            }
        }
        internal static String NoValueString => Translate.getTranslation(noValue);
        bool isListFilter => parentModel?.listFilter ?? false;

        /// <summary>
        /// Produces one command per value. The count suffix and the hide-empty rule are applied
        /// here, and the value's previous selection decides the starting checkbox icon.
        /// </summary>
        ObservableCollection<CommandLink> createItems(string attributeName, IEnumerable<Object> itemNames)
        {
            var prev = parentVM?.GetSelectedForAttribute(attributeName);
            prevSelection = prev;
            var res = new ObservableCollection<CommandLink>();
            if (itemNames != null && itemNames.Any())
            {
                foreach (var item in itemNames)
                {
                    var name = item as string;
                    // The ?? binds tighter than ?:, so when IgnoreFilterCount is true the count is
                    // -1. That value suppresses the "(n)" suffix and also passes the hide-empty
                    // test below.
                    var count = parentVM?.IgnoreFilterCount ?? false ? -1 : countItems(parentVM, Title, name);
                    var hideEmpty = parentVM?.hideEmptyFilters ?? false;
                    if (!hideEmpty || count != 0)
                    {
                        // In a list filter a null or empty value is shown under the translated
                        // no-value title. When empty filters are hidden, that value is dropped
                        // even though its count was not zero.
                        if (isListFilter && string.IsNullOrEmpty(name))
                        {
                            if (hideEmpty)
                                continue;
                            name = NoValueString;
                        }
                        // The previous selection is matched against the original item, not the
                        // replacement title.
                        res.Add(createValueCommand(name, prev?.Contains<object>(item) ?? false, count));
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns 0 when there is no view model or no column, which hides the value when
        /// hideEmptyFilters is set.
        /// </summary>
        int countItems(RecordListViewModel vm, string column, string value)
        {
            if (vm == null || string.IsNullOrEmpty(column))
                return 0;
            return vm.CountAppearances(column, value);
        }

        CommandLink createValueCommand(string name, bool selected, int count)
        {
            // For count 5 the suffix is " (5)", giving a title such as "Red (5)". In an RTL UI the
            // RLM mark goes in front of the space.
            var extra = count < 0 ? null : string.Format("{0} ({1})", Translate.RTL ? RLM : String.Empty, count);
            var cmd = createCommand(name, extra);
            cmd.MenuItemIcon = selected ? "checked_square" : "unchecked_square";
            // Replaces the expand command that createCommand assigned, so value rows toggle
            // selection instead of expansion.
            cmd.MenuItemCommand = valueButtonCommand;
            return cmd;
        }

        ICommand _valueButtonCommand;

        ICommand valueButtonCommand
        {
            get
            {
                if (_valueButtonCommand == null)
                {
                    // Built once and shared by every value command. Its parameter is the name that
                    // createCommand stored as MenuItemCommandParameter.
                    _valueButtonCommand = new Xamarin.Forms.Command(r =>
                    {
                        // Runs on the UI thread, and the lookup matches on Name, which is the
                        // command parameter set in createCommand.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (!(r is string attributeName))
                                return;
                            // If two commands share a name, only the first match is toggled.
                            var command = allItems.FirstOrDefault(c => c != null && attributeName.Equals(c.Name));
                            if (command == null)
                                return;
                            // This flips MenuItemIcon, which SelectedValues and ResetSelections read.
                            command.MenuItemIcon = "unchecked_square".Equals(command.MenuItemIcon) ? "checked_square" : "unchecked_square";
                            parentModel?.FilterCategories(false);
                        });
                    });
                }
                return _valueButtonCommand;
            }
        }

        /// <summary>
        /// Returns the names of the commands whose icon is the checked square, or null when
        /// allItems is null.
        /// </summary>
        public List<String> SelectedValues => allItems?.Where(c => c != null && "checked_square".Equals(c.MenuItemIcon))?.Select(c => c.Name)?.ToList();

        internal void ResetSelections()
        {
            // Unchecks every value by resetting its icon, which is the only thing SelectedValues
            // looks at.
            foreach (CommandLink it in allItems?.Where(c => c != null))
            {
                it.MenuItemIcon = "unchecked_square";
            }
            var selections = SelectedValues;
            if (selections != null && selections.Count > 0)
            {
                foreach (String value in selections)
                {
                    parentVM?.SetSelectedForAttribute(value, new List<string>());
                }
            }
        }

        /// <summary>
        /// Shared by the title and the value commands. The parameter equals the name so the value
        /// command can find its row again.
        /// </summary>
        CommandLink createCommand(string name, String extra = null)
        {
            return new CommandLink
            {
                Name = name,
                MenuItemTitle = name + extra,
                MenuItemIcon = Expanded ? reduceIcon : expandIcon,
                MenuItemCommand = expandAttributeCommand,
                MenuItemCommandParameter = name,
                CmdType = CommandType.FilterSelector,
                IsPrimary = true
            };
        }

        ICommand _expandAttributeCommand;
        public ICommand expandAttributeCommand
        {
            get
            {
                if (_expandAttributeCommand == null)
                {
                    _expandAttributeCommand = new Xamarin.Forms.Command(() =>
                    {
                        // Collapsing leaves the collection empty. Expanding refills it from
                        // allItems in the original order. The flag is flipped only afterwards, so
                        // the test reads the old state.
                        Clear();
                        if (!Expanded)
                        {
                            foreach (var item in allItems)
                            {
                                Add(item);
                            }
                        }
                        Expanded = !Expanded;
                        TitleCommand.MenuItemIcon = Expanded ? reduceIcon : expandIcon;
                        parentModel?.UpdateExpandedList(false);
                    });
                }
                return _expandAttributeCommand;
            }
        }
    }
}
