/*
 * Drives a record list screen. It works out a sync status for the list from the active
 * connection's change queues. It reacts to record change events by refreshing, sorting or
 * rebuilding the shown items. It builds the toolbar from the list's commands and feature icons. It
 * also runs up to three levels of menu filters. The menu filters share the activeMenuFilters list,
 * which holds one (column, value) pair per chosen level, and the level 1, 2 and 3 command lists.
 * Choosing a filter trims deeper levels and then applies every remaining pair in turn, starting
 * from the full RecList.Items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    public partial class RecordListViewModel : BaseViewModel, IScanHandle
    {
        /// <summary>
        /// For a top-level list (no parent record), the connection's queues are checked in a fixed
        /// priority and the first related match wins: Error, then Processing, then
        /// ManualSynchronizationRequired, then PendingDependency. A child list reports its parent
        /// record's status instead.
        /// </summary>
        public override Status RecordStatus
        {
            get
            {
                Connection conn = Connection.ActiveConnection;
                // With no active connection or no list, there is nothing to relate changes to, so
                // Ok is reported.
                if (conn == null || RecList == null)
                    return Status.Ok;

                if (RecList.ParentRecord == null)
                {
                    if (conn.AllErrors?.Count > 0 && relatedChangeFound(conn.AllErrors))
                        return Status.Error;
                    if (conn.AllProcessingChanges?.Count > 0 && relatedChangeFound(conn.AllProcessingChanges))
                        return Status.Processing;
                    // Pending changes are checked twice on purpose. Manual-sync entries must
                    // outrank ordinary pending entries even when both exist.
                    if (conn.AllPendingChanges?.Count > 0)
                    {
                        if (relatedChangeFound(conn.AllPendingChanges.Where(c => c.Status == Status.ManualSynchronizationRequired)))
                            return Status.ManualSynchronizationRequired;
                    }
                    if (conn.AllPendingChanges?.Count > 0)
                    {
                        // Both plain Pending and PendingDependency changes are reported as
                        // PendingDependency.
                        if (relatedChangeFound(conn.AllPendingChanges.Where(c => c.Status == Status.PendingDependency || c.Status == Status.Pending)))
                            return Status.PendingDependency;
                    }
                    return Status.Ok;
                }
                return RecList.ParentRecord.RecordStatus;
            }
        }

        static async Task sortBy(Record r)
        {
            // A null record is logged and SortHandler is not called.
            if (r == null)
            {
                Logger.AddMessageToLog("Can't sort, record null", true);
                return;
            }
            await SortHandler(r);
        }

        Command toolbarSortCommand
        {
            get
            {
                // Returns the first toolbar item that is a Command named sortCommandName. It
                // returns null when ToolbarItems is null or holds no such item.
                return ToolbarItems?.FirstOrDefault(c =>
                 {
                     return c is Command && sortCommandName.Equals((c as Command)?.Name);
                 }) as Command;
            }
        }

        private void resortExistingItems(List<ListRecord> items)
        {
            // Sorts the given list in place with the list's own comparison, so the caller's list
            // instance is reordered.
            items.Sort((r1, r2) => RecList.CompareForSort(r1, r2));
        }

        private void Sort()
        {
            if (RecList != null)
            {
                // Cached filter results are dropped before sorting, and the not-sorted flag is
                // cleared because the list is sorted again here.
                ResetLastFilteredItems();
                NotSortedAfterChange = false;
                RecList.Sort(true);
            }
        }

        /// <summary>
        /// Returns true only when the changed record matches a shown row by primary key and a field
        /// with a non-null new value differs from that row's field whose SortOrder is above 0.
        /// Example: a row has Price 10 with SortOrder 1, and the change sets Price to 12, so the
        /// result is true. A change only to a field with SortOrder 0 gives false. Any exception is
        /// logged and false is returned.
        /// </summary>
        private bool rebuildNeeded(Record changedRecord)
        {
            try
            {
                if (changedRecord == null || changedRecord.Fields == null)
                    return false;
                var orgRecord = RecList?.Items?.FirstOrDefault(r =>
                    (r as ListRecord).PK?.Value?.Equals(changedRecord.PK?.Value) == true);
                if (orgRecord == null)
                    return false;
                foreach (var field in changedRecord.Fields)
                {
                    var listField = (orgRecord as ListRecord)?.FindField(field?.ColumnName, true) as ListField;
                    // Null new values are skipped, so clearing a sort field does not count as a
                    // sort-key change.
                    if (listField != null && field != null && field.FieldValue != null &&
                        !field.FieldValue.Equals(listField.FieldValue) && listField.SortOrder > 0)
                        return true;
                }
            }
            catch (Exception e)
            {
                Logger.AddErrorToLog(e, false);
            }
            return false;
        }

        protected virtual void OnRecordChanged(object sender, RecordChangedEventArgs e)
        {
            if (e == null || e.Record == null)
            {
                return;
            }
            // currentTableChange asks whether the record's table relates to this list.
            // refreshCurrentRecord holds only when the table name equals the list's own table.
            bool currentTableChange = relatedChangeFound(new List<string>() { e.Record?.TableName });
            bool refreshCurrentRecord = e.Record?.TableName == null ? false : e.Record?.TableName.Equals(RecList?.TableName) == true;
            // During catalog updates only the commands are reinitialised and the single row
            // refreshed. No rebuild, sort or filter work is done, and the method returns early.
            if (e.UpdatingCatalog)
            {
                if (currentTableChange)
                {
                    ReinitRecordCommands();
                    if (refreshCurrentRecord)
                    {
                        refreshRecord(e.Op, e.Record?.PK?.Value?.ToString(), e.Record?.PK?.PendingValue == null ? null : e.Record?.PK?.PendingValue?.ToString());
                    }
                }
                return;
            }
            // A full rebuild is forced whenever any column has a non-blank ColumnQuery.
            bool rebuild = RecList?.Columns?.Any(c => !string.IsNullOrWhiteSpace(c?.ColumnQuery)) == true;
            firstSearchDisplay = true;
            // formRebuild is true when the event asks for a rebuild or when a sort-key field of
            // the shown row changed.
            bool formRebuild = e.ToRebuild || rebuildNeeded(e.Record);
            bool resetFilter = false;
            ResetLastFilteredItems();
            if (rebuild || currentTableChange)
            {
                // New records and query columns need a full RebuildAll with title bar and icon
                // reset. Other changes refresh just the affected row, then either sort now or set
                // NotSortedAfterChange for later.
                if (rebuild || e.Record.IsNewRecord)
                {
                    if (!e.UpdatingCatalog)
                    {
                        resetTitlebarIcons();
                        RecList?.RebuildAll(null, true, IsSearchVisible, false);
                        resetTitlebar();
                        resetFilter = true;
                    }
                }
                else
                {
                    if (refreshCurrentRecord)
                    {
                        refreshRecord(e.Op, e.Record?.PK?.Value?.ToString(), e.Record?.PK?.PendingValue == null ? null : e.Record?.PK?.PendingValue?.ToString());
                    }
                    if (e.ToSort)
                    {
                        Sort();
                    }
                    else
                    {
                        NotSortedAfterChange = true;
                    }
                }
                // Reports whether an active filter already rebuilt the items, so the step below
                // does not rebuild them a second time.
                bool rebuildNeeded = rebuildAfterChange();

                // Items are rebuilt and observers told about visible records when the list orders
                // updated records first, a sort key changed, or a full rebuild reset the filter.
                if (!e.UpdatingCatalog && (UpdatedRecordsFirst || formRebuild || resetFilter))
                {
                    if (!rebuildNeeded)
                    {
                        rebuildItems(string.IsNullOrEmpty(SearchText));
                    }
                    MessagingCenter.Send<RecordListViewModel>(this, UpdateVisibleRecordsMessage);
                }
                // The row is looked up by primary key after any rebuild so the current instance is
                // flagged. If no row matches, null is passed and nothing is flagged.
                ListRecord m = RecList?.Items?.FirstOrDefault(r => (r as ListRecord)?.PK?.Value?.Equals(e.Record.PK.Value) == true) as ListRecord;
                updateItemsNotRebuilding(m);
                RecalculateLineBreak();
                OnPropertyChanged("RecordStatus");
                ReinitRecordCommands();
            }
            if (Items != null)
            {
                // Independently of the table check, every shown row for which
                // IsChildRecord(e.Record) holds is flagged for a UI update.
                foreach (ListRecord r in Items)
                {
                    if (r == null)
                        continue;
                    if (r.IsChildRecord(e.Record))
                    {
                        r.UpdateRecordUI = true;
                    }
                }
            }
            navigationEnabled = null;
        }

        public bool ResetTitleBar
        {
            get
            {
                return _resetTitleBar;
            }
            set
            {
                // SetProperty stores the value and raises change notification for ResetTitleBar.
                SetProperty(ref _resetTitleBar, value, nameof(ResetTitleBar));
            }
        }

        private void resetTitlebar()
        {
            ResetTitleBar = true;
        }

        private void resetTitlebarIcons()
        {
            // A top-level list has no parent record, so its page icons are cleared to null.
            PageIcons = RecList != null && RecList.ParentRecord != null ? RecList.ParentRecord.IconList : null;
        }

        /// <summary>
        /// With the old filter mode the list is fully rebuilt and then the items are rebuilt. With
        /// the active filter icon only the items are rebuilt. The return value tells the caller
        /// whether a rebuild already happened.
        /// </summary>
        private bool rebuildAfterChange()
        {
            if (oldFilterEnabled)
            {
                RecList.RebuildAll(null, false, IsSearchVisible, false);
                rebuildItems(string.IsNullOrEmpty(SearchText));
                return true;
            }
            if (FilterIconName.Equals("activeFilter"))
            {
                rebuildItems(string.IsNullOrEmpty(SearchText));
                return true;
            }
            return false;
        }

        private void updateItemsNotRebuilding(Record r)
        {
            // Only ListRecord instances carry the UI flag; other record types and null are
            // ignored.
            if (r is ListRecord)
            {
                (r as ListRecord).UpdateRecordUI = true;
            }
        }

        /// <summary>
        /// Fills the toolbar in a fixed order. The list's own menu commands come first, sorted by
        /// LinkOrder. Then come the item-tap command, search, erase, navigation, filter and
        /// keyboard. Base toolbar init runs next, then the feature icons added by initToolbarIcons.
        /// </summary>
        private void addToolbarItems()
        {
            // Date timer and database search button lists get no record commands and no favorites
            // menu.
            if (RecList.ListType == ListType.DATE_TIMER || RecList.ListType == ListType.DB_SEARCH_BUTTON)
            {
                HasFavoriteMenu = false;
            }
            else if (RecList.Commands != null)
            {
                foreach (CommandLink cmd in
                  RecList.Commands
                      .Where(c => c.LinkType != CommandLinkType.Button && c.CmdType != CommandType.barcode && !c.IsPerItem() && c.IsValid)
                              .OrderBy(c => c.LinkOrder))
                {
                    cmd.IsPrimary = cmd.LinkType == CommandLinkType.MainButton;
                    cmd.MenuItemCommandParameter = RecList.ParentRecord; // this record and not the selected one
                    // Read-only commands and the ShowOnMap command are not added, even though
                    // their primary flag and parameter were already set.
                    if (!isReadOnly(cmd) && !"ShowOnMap".Equals(cmd.Name))
                    {
                        ToolbarItems.Add(cmd);
                    }
                }
                var sortCmd = toolbarSortCommand;
                if (sortCmd != null)
                {
                    var sortCols = ListSortItems.GetSortColumns(RecList?.SortConnectionName, RecList?.SortTableName);
                    // The sort icon shows as active when a saved sort entry with an order above 0
                    // names a column of this list. Example: a saved ("Date", 1) with a Date column
                    // present gives sortTriangleActive.
                    if (sortCols.Count > 0 && RecList.Columns.Any(c => sortCols.Any(t => t != null && t.Item2 > 0 && t.Item1?.Equals(c?.Name) == true)))
                        sortCmd.MenuItemIcon = "sortTriangleActive";
                }
            }
            var ic = getItemTappedCommand();
            // A no-op command stands in when no tap command exists, so ItemTappedCmd is never
            // null.
            ItemTappedCmd = ic ?? new Xamarin.Forms.Command(() => { });
            addSearchIconToToolbar();
            // The erase icon is offered only on database search lists whose delete option is
            // visible.
            if (RecList.ListType == ListType.DB_SEARCH_BUTTON && RecList.DeleteIsVisible)
            {
                addEraseIconToToolbar();
            }
            if (NavigationEnabled)
            {
                ToolbarItems.Add(navigationCmd);
            }
            if (RecList.IsFilterAvaliable)
            {
                 ToolbarItems.Add(RecList.FilterCommand);
            }
            if (RecList.HideKeyboardInAutoSearch)
            {
                var cmd = createKeyboardCmd();
                ToolbarItems.Add(cmd);
            }

            base.InitToolbarItems();
            initToolbarIcons();
            ToolbarReferenceRecord = RecList.ParentRecord;
        }

        /// <summary>
        /// Tapping first shows the search view if it is hidden. It then asks for text in a popup
        /// and turns newlines into spaces. A cancelled popup (null) leaves SearchText unchanged.
        /// Database-search lists then run DBSearch, and catalog lists with auto-search jump to the
        /// first value on the current page.
        /// </summary>
        private CommandLink createKeyboardCmd(bool isPrimary = false)
        {
            return new CommandLink()
            {
                Name = "Keyboard",
                Icon = "keyboard",
                MenuItemTitle = Translate.getTranslation("keyboard"),
                MenuItemCommand = new Xamarin.Forms.Command(async () =>
                {
                    if (!IsSearchVisible)
                    {
                        displaySearchView(true);
                    }
                    String text = (await new PopupEntryDialogModel(Title, string.Empty, true).Present())
                        ?.ToString()?.Replace('\n', ' ');
                    if (text == null)
                        return;
                    SearchText = text;
                    if (RecList?.ListDBSearch == true)
                        await DBSearch();
                    if ((this as CatalogListViewModel)?.ListAutoSearch == true)
                        (App.INSTANCE.CurrentPage as CatalogListView)?.JumpFirstValue();
                }),
                MenuItemCommandParameter = null,
                CmdType = CommandType.keyboard,
                IsPrimary = isPrimary
            };
        }

        /// <summary>
        /// The sync command is skipped for picker, date timer and catalog lists. The calendar,
        /// gallery and clear-new-records icons depend on columns, pictures and unread records.
        /// </summary>
        private void initToolbarIcons()
        {
            //check if is not picker or watch or catalog
            if (RecList.ListType != ListType.DB_SEARCH_BUTTON && RecList.ListType != ListType.DATE_TIMER && RecList.ListType != ListType.CATALOG)
            {
                ToolbarItems.Add(BaseViewModel.syncCommand);
            }

            if (RecList.Columns.Any(c => RecordList.CalendarColumn(c)))
            {
                addCalendarIconToToolbar();
                // The saved calendar state is keyed by list name followed by the active connection
                // name, for example "Orders" plus "Main" gives "OrdersMain". The mode is toggled
                // only when it is not already on, because ToggleCalendarMode flips it.
                if (Preference.GetState(RecList.Name + (Connection.ActiveConnection != null ? Connection.ActiveConnection.Name : string.Empty), false) && !IsCalendarMode)
                {
                    ToggleCalendarMode();
                }
            }
            if (HasPicture)
            {
                addGalleryIconToToolbar();
            }
            if (RecList.HasUnreadNewRecords)
            {
                ToolbarItems.Add(createClearNewRecordsCommand(RecList?.TableName));
            }
        }

        protected ICommand EraseCommand
        {
            get
            {
                // The command is created once and cached in _eraseCommand. Running it returns an
                // empty string as the list's result.
                return _eraseCommand ?? (_eraseCommand = new Xamarin.Forms.Command(async () =>
         {
             await RecList.ReturnResult(string.Empty);
         }));
            }
        }

        private void addEraseIconToToolbar()
        {
            // The erase item is primary and uses the keyboard command type, as the keyboard item
            // does.
            var cmd = new Command()
            {
                Name = "Eraser",
                Icon = "eraser",
                MenuItemIcon = "eraser",
                MenuItemTitle = Translate.getTranslation("eraser_icon_title"),
                CmdType = CommandType.keyboard,
                MenuItemCommand = EraseCommand,
                MenuItemCommandParameter = null,
                IsPrimary = true
            };
            ToolbarItems.Add(cmd);
        }

        protected ICommand CalendarCommand
        {
            get
            {
                // The command is created once and cached in _calendarCommand. Every run flips
                // calendar mode.
                return _calendarCommand ?? (_calendarCommand = new Xamarin.Forms.Command(() =>
                {
                    ToggleCalendarMode();
                }));
            }
        }

        private void addCalendarIconToToolbar()
        {
            // The calendar item is built once with LinkOrder 3, and that same instance is reused
            // on later calls.
            if (calendarCmd == null)
            {
                calendarCmd = new CommandLink()
                {
                    Name = "Calendar",
                    Icon = calendarIconName,
                    MenuItemIcon = calendarIconName,
                    MenuItemTitle = Translate.getTranslation("calendar_icon_title"),
                    CmdType = CommandType.keyboard,
                    MenuItemCommand = CalendarCommand,
                    MenuItemCommandParameter = null,
                    IsPrimary = true,
                    LinkOrder = 3
                };
            }
            ToolbarItems.Add(calendarCmd);
        }

        /// <summary>
        /// Command lists for the second and third menu filter levels. resetMenuFilter sets both to
        /// null, and a single active filter sets the third to null.
        /// </summary>
        public List<CommandLink> SecondaryPageToolbarCommands { get; internal set; }
        public List<CommandLink> ThirdPageToolbarCommands { get; internal set; }

        /// <summary>
        /// Parts category lists open a filter popup. Other lists with user filters run
        /// runListFilters in the background. Their filter button is hidden when a dynamic filter
        /// exists, and the saved filter is restored when saving filter state is on. Menu filters
        /// and the dynamic filter icon are set up after either branch.
        /// </summary>
        private void initFilter()
        {
            PartsCategoriesRecordList categoriesFilter = RecList as PartsCategoriesRecordList;
            if (categoriesFilter != null)
            {
                IsFilterVisible = categoriesFilter.IsFilterVisible;
                FilterCommand = new Xamarin.Forms.Command(async () =>
                {
                    FilterPopupModel popupModel = new FilterPopupModel(this, Translate.getTranslation("filter_by"), true);
                    await popupModel.Present();
                    return;
                });
            }
            else if (RecList.UserFilterAvaliable)
            {
                IsFilterVisible = !dynamicFilterExist();//Query not exist for dynamic filter
                userFilterShouldVisible = true;
                FilterCommand = new Xamarin.Forms.Command(() =>
                {
                    // Task.Run moves the filter work off the thread that executes the command.
                    Task.Run(async () => { await runListFilters(); });
                });
                if (DisplaySettings.SaveFilterState)
                    initSelectedFilter();
            }
            if (RecList.IsMenuFilterAvaliable)
            {
                initMenuFilters();
            }

            initDynamicFilterIcon();
        }

        internal override void RefreshToolbarCommands()
        {
            // Rebuilds the menu filters from level 1, resetting any that are active.
            initMenuFilters();
        }

        public bool IsMenuFilter { get; private set; }

        /// <summary>
        /// Builds the commands for one menu level. A negative level gives null. A level with no
        /// matching constraints gives an empty list. Constraints match when Expr or FromCol equals
        /// the level number as text, e.g. "1" for level 1. menuNextLevel is set to level + 1 before
        /// any list is built.
        /// </summary>
        private List<CommandLink> getMenuFilters(int level, List<ListRecord> items = null)
        {
            if (level < 0)
            {
                return null;
            }
            int nextLevel = level + 1;
            menuNextLevel = nextLevel;
            var menu = RecList?.MenuFilterContraints?.Where(c => level.ToString().Equals(c.Expr) || level.ToString().Equals(c.FromCol));
            if (menu == null || menu.Count() == 0)
            {
                return new List<CommandLink>();
            }
            List<CommandLink> commandLinkList = new List<CommandLink>();

            // The leading "All" entry resets every menu filter and the search text on level 1. On
            // deeper levels it calls executeMenuFilterCommand with the all-translation key, which
            // trims deeper filters without adding a new one.
            commandLinkList.Add(new CommandLink()
            {
                MenuItemTitle = Translate.getTranslation(allTextTranslate),
                MenuItemCommandParameter = resetAllFiltersName,
                MenuItemCommand = level == 1 ? new Xamarin.Forms.Command(s =>
                {
                    resetMenuFilter(true);
                }) : new Xamarin.Forms.Command(s =>
                {
                    executeMenuFilterCommand(allTextTranslate, "all", level);
                })
            });
            foreach (var item in menu)
            {
                var scrollLabels = filterValuesForColumn(item?.ToCol, items);
                if (scrollLabels != null)
                {
                    // Empty values are dropped so the menu shows no blank entries.
                    scrollLabels.RemoveAll(s => string.IsNullOrEmpty(s));
                    var iconcol = !string.IsNullOrEmpty(item?.FromCol) ? RecList?.Columns?.FirstOrDefault(c => (item?.FromCol).Equals(c.Name)) : null;
                    foreach (var label in scrollLabels)
                    {
                        // One command is made per remaining value. Each lambda captures its own
                        // item and label, so every entry filters by its own value.
                        var selectCmd = new CommandLink()
                        {
                            Name = item.ToCol + label,
                            MenuItemTitle = label,
                            MenuItemCommandParameter = item.ToCol,
                            MenuItemCommand = new Xamarin.Forms.Command(s =>
                            {
                                executeMenuFilterCommand(item.ToCol, label, level);
                            })
                        };
                        var filterIcon = findIconForMenuFilter(iconcol, item.ToCol, label);
                        if (!string.IsNullOrEmpty(filterIcon))
                            selectCmd.Icon = filterIcon;
                        commandLinkList.Add(selectCmd);
                    }
                }
            }
            return commandLinkList;
        }

        /// <summary>
        /// Finds the first original row whose ToCol display text equals the label, takes that row's
        /// text in the icon column by column index, and builds a server URI from it. Example: with
        /// columns Category and CategoryIcon, label "Tools" uses the CategoryIcon text of the first
        /// row whose Category is "Tools". A non-URL icon column, a missing column or no matching
        /// row gives null.
        /// </summary>
        private string findIconForMenuFilter(ListColumn iconcol, string tocol, string filter)
        {
            if (iconcol == null || !iconcol.IsUrl)
                return null;
            ListColumn depCol = RecList?.Columns?.FirstOrDefault(c => tocol.Equals(c.Name));
            if (depCol == null)
                return null;
            int indexDep = RecList.Columns.IndexOf(depCol);
            var row = indexDep == -1 ? null : RecList?.OriginalItems?.FirstOrDefault(lr => lr.ListFields[indexDep]?.DisplayText.Equals(filter) == true);
            if (row == null)
                return null;
            int indexIcon = RecList.Columns.IndexOf(iconcol);
            if (indexIcon == -1)
                return null;
            // Find the icon of the record in the original list
            return WebServiceClient.buildServerUri(row.Fields[indexIcon]?.DisplayText);
        }

        /// <summary>
        /// The first call creates an empty active-filter list. Later calls reset the current
        /// filters, without clearing search text or sending the reduce message, before level 1 is
        /// rebuilt.
        /// </summary>
        private void initMenuFilters()
        {
            IsMenuFilter = RecList.IsMenuFilterAvaliable;
            if (activeMenuFilters == null)
                activeMenuFilters = new List<(string, string)>();
            else
                ResetMenuFilter();
            PageToolbarCommands = getMenuFilters(1);
            markMenuFilterAllButton();
            addEmptyCommands(PageToolbarCommands);
        }

        /// <summary>
        /// The "All" entry is found by its translated title. Level 1 "All" is bold with no active
        /// filters, level 2 with at most one, and level 3 with at most two. Example: one active
        /// filter unbolds level 1 "All" and bolds it on level 2.
        /// </summary>
        private void markMenuFilterAllButton()
        {
            string title = Translate.getTranslation(allTextTranslate);
            CommandLink cmdAll = PageToolbarCommands?.FirstOrDefault(cmd => cmd != null && title.Equals(cmd.MenuItemTitle));
            if (cmdAll != null)
            {
                cmdAll.IsBold = activeMenuFilters == null || activeMenuFilters.Count == 0;
            }
            cmdAll = SecondaryPageToolbarCommands?.FirstOrDefault(cmd => cmd != null && title.Equals(cmd.MenuItemTitle));
            if (cmdAll != null)
            {
                cmdAll.IsBold = activeMenuFilters != null && activeMenuFilters.Count <= 1;
            }
            cmdAll = ThirdPageToolbarCommands?.FirstOrDefault(cmd => cmd != null && title.Equals(cmd.MenuItemTitle));
            if (cmdAll != null)
            {
                cmdAll.IsBold = activeMenuFilters != null && activeMenuFilters.Count <= 2;
            }
        }

        internal void ResetMenuFilter()
        {
            // The items are rebuilt only when the shown Items count differs from the full list
            // count, meaning a filter has narrowed them. Nothing happens without an active filter.
            bool rebuild = RecList?.Items != null && Items != null && RecList.Items.Count != Items.Count;
            if (activeMenuFilters != null && activeMenuFilters.Count > 0)
                resetMenuFilter(false, rebuild, false);
        }

        private void resetMenuFilter(bool resetSearchText, bool rebuild = true, bool reduceFilter = true)
        {
            // Without items or without an active filter there is nothing to undo, so nothing
            // changes, including the level 2 and 3 commands.
            if (RecList?.Items == null || Items == null || activeMenuFilters == null || activeMenuFilters.Count == 0)
                return;
            resetFilters();
            SecondaryPageToolbarCommands = null;
            ThirdPageToolbarCommands = null;
            activeMenuFilters.Clear();
            foreach (var cmd in PageToolbarCommands)
            {
                if (cmd != null)
                    cmd.IsBold = false;
            }
            markMenuFilterAllButton();
            if (resetSearchText)
            {
                resetSearchTextForFilter();
            }
            if (reduceFilter)
                sendMenuFilterReduceCommand();
            sendMenuFilterRefreshCommand();
            // QuickRebuild restores the full unfiltered items when rebuild is requested. The shown
            // items are then stored as menuFilterItems.
            if (rebuild)
                QuickRebuild(RecList?.Items);
            menuFilterItems = Items;
            // The user filter button is shown again if this list allows it and it had been hidden.
            if (userFilterShouldVisible && IsFilterVisible != userFilterShouldVisible)
                IsFilterVisible = userFilterShouldVisible;
        }

        /// <summary>
        /// Trims active filters to those above the chosen level, adds the new pair unless it is
        /// "All", and applies every pair in order starting from the full list. Example: with
        /// [("Region","North"),("Type","A")], choosing Type B on level 2 leaves
        /// [("Region","North")], then adds ("Type","B"), and items are filtered by Region and then
        /// Type.
        /// </summary>
        private void executeMenuFilterCommand(string columnName, string value, int level)
        {
            if (string.IsNullOrEmpty(columnName) || string.IsNullOrEmpty(value) || RecList?.Columns == null || Items == null)
            {
                return;
            }
            resetFilters();
            resetSearchTextForFilter();
            removeExtraLevels(activeMenuFilters, level);
            if (!allTextTranslate.Equals(columnName))
            {
                activeMenuFilters.Add((columnName, value));
            }

            List<ListRecord> resultItems = RecList?.Items;

            foreach (var activeMenuFilter in activeMenuFilters)
            {
                // Each pass narrows the previous result. The clicked level is passed for every
                // pair, not the pair's own level.
                resultItems = getMenuFilterItems(activeMenuFilter.Item1, activeMenuFilter.Item2, level, resultItems);
            }
            
            // With a single active filter the level-3 commands no longer apply, so they are
            // cleared.
            if (activeMenuFilters != null && activeMenuFilters.Count == 1)
            {
                ThirdPageToolbarCommands = null;
            }
            markMenuFilterAllButton();
            sendMenuFilterReduceCommand();
            // A new list is made so Items is never the same instance as RecList.Items, even when
            // no filter is active.
            Items = new List<ListRecord>(resultItems);
            menuFilterItems = Items;
            if (RecList?.UserFilterAvaliable == true)
            {
                checkToShowUserFilter();
            }
            sendMenuFilterRefreshCommand();
            afterItemsRebuild();
        }

        /// <summary>
        /// Shows the user filter button (IsFilterVisible true) when any named filter column still
        /// has values within the menu-filtered Items, and hides it otherwise. The property is
        /// written only when it actually changes.
        /// </summary>
        private void checkToShowUserFilter()
        {
            if (activeMenuFilters == null || activeMenuFilters.Count == 0 || RecList == null || userFilterShouldVisible == false)
                return;
            List<String> names = RecList.UserFilterNames;
            if (names == null || names.Count == 0)
                return;
            bool visible = true;
            var columns = RecList.Columns?.Where(c => names.Contains(c.Title) && RecordList.FilterColumn(c)).ToList();
            if (columns != null)
            {
                foreach (var col in columns)
                {
                    // The guard above ensures at least one active filter, so the current Items are
                    // always passed here.
                    var cItems = activeMenuFilters != null && activeMenuFilters.Count > 0 ? Items : null;
                    List<string> GFilterValues = filterValuesForColumn(col, cItems);
                    if (GFilterValues != null && GFilterValues.Count > 0)
                    {
                        visible = false;
                        break;
                    }
                }
                if (IsFilterVisible == visible)
                    IsFilterVisible = !visible;
            }
        }

        private void resetSearchTextForFilter()
        {
            if (!string.IsNullOrEmpty(SearchText))
            {
                // ignoreSearch stays true while SearchText and the highlight text are cleared, and
                // is set back to false right after.
                ignoreSearch = true;
                SearchText = null;
                RecList.SearchTextForHighlight = null;
                ignoreSearch = false;
            }
        }

        private void removeExtraLevels(List<(string, string)> activeMenuFilters, int level)
        {
            // Keeps at most level - 1 pairs by removing from the end. Example: three pairs and
            // level 2 leave one, and level 1 empties the list.
            while (activeMenuFilters != null && activeMenuFilters.Count > level - 1)
            {
                activeMenuFilters.RemoveAt(activeMenuFilters.Count - 1);
            }
        }
    }
}
