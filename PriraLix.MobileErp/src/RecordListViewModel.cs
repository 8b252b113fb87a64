/*
 * Drives a record list screen. Init takes a RecordList, copies its search settings, builds the
 * toolbar and search buttons, subscribes to messaging-center events and can switch into table
 * mode. Typing goes through search(), which waits 250 ms before rebuilding. rebuildItems takes the
 * source rows through getRebuildItems, which narrows them by calendar day and filters, and then
 * either hands them to background search routines or assigns Items directly. The last visible and
 * last edited record keys and a start position are kept for returning to a spot in the list.
 * Barcode and auto-tap paths set SearchText and tap a single matching record. Static caches hold
 * the updated-first ordering and the user item limits until ResetDefaults clears them.
 */
using Plugin.CortexDecoderUnifiedXF.Abstractions;
using PriraLix.MobileErp.Models;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PriraLix.MobileErp
{

    [BasicCommand]
    public partial class RecordListViewModel : BaseViewModel, IScanHandle
    {
        public const string UpdateVisibleRecordsMessage = "UpdateVisibleRecordsMessage";
        public const string FocusOnSearchMessage = "FocusOnSearchMessage";

        /// <summary>
        /// Message names subscribed in addMessageEvents. The sharing message is subscribed only
        /// when automatic attachment adding is on or the list is an attachment list.
        /// </summary>
        public const string SendSortEventName = "ListSortRecords";
        public const string SendFilterEventName = "SendFilterEventName";
        public const string SendUpdateAndSortListName = "SendUpdateAndSortListName";
        public const string SendSharingEnabledMessage = "SendSharingEnabledMessage";
        /// <summary>
        /// Cached user override for the navigation limit. Null means not read yet, and
        /// ResetDefaults sets it back to null.
        /// </summary>
        static int? _userMaxItemsForNavigation = null;
 
        const int maxItemsForNavigation = 10;
        static int? _userMaxItemsForPresent = null;

        const int maxItemsForPresent = 20;
        /// <summary>
        /// Delay in milliseconds. search() captures SearchText, waits this long and rebuilds only
        /// if the text has not changed in the meantime.
        /// </summary>
        internal const int textEnterDelayTime = 250;

        const string listHasNoItemsError = "no_items_msg";
        const string tooManyItemsForSort = "sort_items_error";
        const string sortDistance = "sort_distance_title";
        const string sortOptimal = "sort_optimal_title";
        const string sortRegular = "sort_regulat_title";
        const string navigationRoute = "navigation_route_title";
        const string routeByTime = "route_by_time_title";
        const string exportToGoogleMaps = "export_to_google_maps";
        const string navigationRouteCalculate = "navigation_route_calculate_title";
        const string routeError = "invalid_route_msg";
        const string routeNoValidAddress = "route_no_valid_address_title";
        internal const string galleryStateCellsNumberKey = "GalleryCellsNumberState";
        internal const string galleryViewModeKey = "GalleryViewModeState";
        const string galleryImageOnSide = "gallery_image_on_side";
        const string galleryImageUp = "gallery_image_up";
        const string galleryOneCellInRowText = "gallery_cell_in_row_text";
        const string galleryCellsInRowText = "gallery_cells_in_row_text";
        /// <summary>
        /// Maximum gallery cells per row by device and image layout: 3 on a phone, 1 on a phone
        /// with the image on the side, 9 on a tablet, 3 on a tablet with the image on the side.
        /// </summary>
        const int galleryMaxCellsNumberPhone = 3;
        const int galleryMaxCellsNumberPhoneOnSide = 1;
        const int galleryMaxCellsNumberTablet = 9;
        const int galleryMaxCellsNumberTabletOnSide = 3;

        public bool _multipleSelection;
        ICommand _searchDotsCommand;
        bool _isCalendarMode;
        DateTime _calendarPivotDate;
        public ICommand _minusweek;
        public ICommand _minusday;
        public ICommand _choosedate;
        public ICommand _plusday;
        public ICommand _plusweek;
        int _cellsInRow;
        GalleryViewMode? _galleryImageState;
        bool donotRestoreImageState;
        bool? navigationEnabled;
        const string sortCommandName = "Sort";
        bool _resetTitleBar;
        ICommand _eraseCommand;
        ICommand _calendarCommand;
        const string calendarIconName = "calendar";
        Command calendarCmd;
        const string resetAllFiltersName = "resetAllFiltersName";
        const string allTextTranslate = "all_filter_label";
        int menuNextLevel;
        List<ListRecord> menuFilterItems;
        List<(string, string)> activeMenuFilters;
        bool ignoreSearch;
        internal const string MenuFilterRefreshCommandMessage = "MenuFilterRefreshCommandMessage";
        internal const string MenuFilterReduceFilterMessage = "MenuFilterReduceFilterMessage";
        const string dynamicFilterCommand = "DynamicFilter";
        bool _isFilterVisible;
        bool userFilterShouldVisible;
        ICommand _filterCommand;
        List<ListRecord> lastFilteredItems;
        bool _isScrollToTopVisible;
        bool _isScrollToBottomVisible;
        List<ListRecord> _myItems;
        string _searchText;
        bool firstSearchTextChanged;
        List<string> _categoryItems;
        static char[] searchDividers;
        public const int MinimumGalleryLines = 5;
        int[] breakLineOrder;
        const string summurizeSeparator = ", ";
        const string summurizeTitleValueSeparator = ": ";
        ICommand attachSharedFileCommand;
        bool? _shareableParent;
        bool? _shareableList;
        internal const string DesignModeActionMessage = "ListDesignModeActionMessage";
        internal const string RelayoutViewMessage = "ListRelayoutViewMessage";
        const string LineColumnName = "Line";
        const string ColumnInLineColumnName = "Col";
        const string OrderInLineColumnName = "OrderInLine";
        const string ShowTitleColumnName = "ShowTitle";
        ListRecord dummyRecord;
        bool designSwipeWasUpdated;
        const string TableModeStringTitle = "TableModeStringTitle";
        bool _headerExpandable;
        public List<Field> _tableItemsNames;
        bool _isTableMode;
        protected CommandLink titleExpandButton;
        const string dbSeparator = "\t";
        const string TableSizesStringState = "TableSizesStringState";
        string _filterIconName = "filter";
        bool firstTimeFilter = true;
        bool dbSearchFirstAppearance = true;

        internal CommandLink tableModeSwitchButton;
        protected bool quickRebuildCalled = false;
        internal bool dontMarkLastVisible = false;
        /// <summary>
        /// The toolbar is shown by default, so the search bar starts hidden. firstSearchDisplay is
        /// also set back to true when a filter message arrives for this list.
        /// </summary>
        public RecordListViewModel()
        {
            ShowToolbar = true;
            IsSearchVisible = !ShowToolbar;
            firstSearchDisplay = true;
        }

        /// <summary>
        /// Expects args to be a RecordList. The table-mode preference is read, or reset to false
        /// when table mode is off in display settings, before the null check, so even a bad
        /// argument updates it. Gallery state must be set before IsGalleryMode is derived from it
        /// and before InitToolbarItems runs.
        /// </summary>
        public override void Init(object args)
        {
            base.Init(args);
            RecList = args as RecordList;
            if (DisplaySettings.ListTableMode)
                IsTableMode = getTableModePreference();
            else
                updateTableModePreference(false);
            // A non-RecordList argument also lands here, because the as cast yields null.
            if (RecList == null)
            {
                Logger.AddErrorToLog(new Exception("RecordListVM Init args is null"), false);
                return;
            }
            ListAutoSearch = RecList.ListAutoSearch;
            LinesCountVisible = RecList.LinesCountVisible;
            IncludeCountLines = RecList.IncludeCountLines;
            IgnoreFilterCount = RecList.IgnoreFilterCount;
            ExactSearch = RecList.ExactSearch;
            LikeSearch = RecList.LikeSearch;
            LikeSearchType = RecList.LikeSearchType;
            setDefaultGalleryState();
            // Any nonzero gallery state counts as gallery mode.
            RecList.IsGalleryMode = GalleryImageState != 0;
            InitToolbarItems();
            Title = RecList.SubstitutedTitle;
            // In table mode the existing search text is kept.
            if (!IsTableMode)
                SearchText = string.Empty;
            ListStartPosition = RecList.StartPosition;
            App.RecordChanged += OnRecordChanged;
            resetTitlebarIcons();
            setTitle();
            HasTitleOnToolbar = false;
            initFilter();
            initPathViewCommands();
            // addMessageEvents unsubscribes before each subscribe, so calling Init again does not
            // stack message handlers.
            addMessageEvents();
            var searchDotsCommands = getCommandsFotSearchDots();
            IsSearchDotsVisible = searchDotsCommands != null && searchDotsCommands.Count() > 0;
            // Manual attaching is offered only when the list does not add shared files on its own
            // and file sharing is enabled.
            AttachSharedFileEnabled = !RecList.AutoAddShareFile && isFileSharingEnabled;
            AutoAddShareFile = RecList.AutoAddShareFile;
            // Switching to table mode comes last, after the title, filter and commands exist.
            if (IsTableMode)
                SwitchTableMode(true, false);
        }

        public bool ListAutoSearch { get; set; }
        /// <summary>
        /// -1 means no start position has been stored.
        /// </summary>
        int _listStartPosition = -1;
        public RecordList RecList { get; set; }

        public int ListStartPosition
        {
            get
            {
                return _listStartPosition;
            }
            set
            {
                SetProperty(ref _listStartPosition, value);
            }
        }
        public string LastVisibleItem { get; set; }
        /// <summary>
        /// Skipped while dontMarkLastVisible is set.
        /// </summary>
        public void MarkLastVisibleItem(ListRecord r)
        {
            if (dontMarkLastVisible)
                return;
            markLastItem(r, false);
        }
        public string LastEditedItem { get; set; }
        public void MarkLastEditedItem(ListRecord r)
        {
            markLastItem(r, true);
        }

        /// <summary>
        /// Stores the row's index as ListStartPosition and its primary key as text. Only a positive
        /// index is stored, so the first row (0) and a row not found (-1) both keep the previous
        /// position. For example, index 5 sets ListStartPosition to 5. A row without a PK value
        /// stores an empty string.
        /// </summary>
        internal void markLastItem(ListRecord r, bool isEdit)
        {
            if (r == null)
                return;
            var pos = r != null && RecList?.Items != null ? RecList.Items.IndexOf(r) : -1;
            if (pos > 0)
                ListStartPosition = pos;
            var value = r == null || r.PK?.Value == null ? string.Empty : r.PK.ValueToString(r.PK.Value);
            if(isEdit)
                LastEditedItem = value;
            else
                LastVisibleItem = value;
        }

        string _linesCountTitle;
        public string LinesCountTitle
        {
            get
            {
                return _linesCountTitle;
            }
            set
            {
                SetProperty(ref _linesCountTitle, value);
                OnPropertyChanged(nameof(LinesCountTitle));
            }
        }

        Xamarin.Forms.Color _linesCountTextColor = Theme.ToolbarTitleColor;
        public Xamarin.Forms.Color LinesCountTextColor
        {
            get
            {
                return _linesCountTextColor;
            }
            set
            {
                SetProperty(ref _linesCountTextColor, value);
            }
        }
        bool _linesCountVisible = false;
        public bool LinesCountVisible
        {
            get
            {
                return _linesCountVisible;
            }
            set
            {
                SetProperty(ref _linesCountVisible, value);
            }
        }
        public bool IncludeCountLines { get; private set; }
        public bool IsBarcodeActionSearch { get; set; }
        public List<object> CategoriesPathList { get; private set; } = new List<object>();

        public bool[] ListsAreExpanded { get; set; } = new bool[0];

        private Dictionary<string, List<string>> selectedAttributes { get; set; } = new Dictionary<string, List<string>>();

        internal const string UpdatedRecordsFirstString = "updatedRecordsFirst";

        /// <summary>
        /// Cache for UpdatedRecordsFirst: null means not read, 1 means updated records first, 2
        /// means not. The value 0 appears only briefly while reading.
        /// </summary>
        static int? updFirst = null;
        internal static bool UpdatedRecordsFirst
        {
            get
            {
                // With app settings the start parameter is skipped and the stored preference
                // decides. Either way the result stays cached until the setter or ResetDefaults
                // clears it.
                if (updFirst == null)
                {
                    //cmdline for test - UpdFirst 0/1/2(0- do not use, 1-yes, true, 2-false)
                    updFirst = AppSettings.HasAppSettings ? 0 : App.getParamFromStartCommand<int>("UpdFirst");
                    if (updFirst == 0)
                    {
                        updFirst = Preference.GetState(UpdatedRecordsFirstString, true) ? 1 : 2;
                    }
                }
                return updFirst == 1;
            }
            // Writes the preference and clears the cache. Without app settings, a start parameter
            // of 1 or 2 still wins over the stored value on the next read.
            set
            {
                Preference.UpdateState(UpdatedRecordsFirstString, value);
                updFirst = null;
            }
        }

        /// <summary>
        /// Clears every static cache, so each value is read again on next use.
        /// </summary>
        internal static void ResetDefaults()
        {
            updFirst = null;
            _userMaxItemsForNavigation = null;
            _userMaxItemsForPresent = null;
        }

        void addMessageEvents()
        {
            MessagingCenter.Unsubscribe<BaseViewModel>(this, SendSortEventName);
            MessagingCenter.Subscribe<BaseViewModel>(this, SendSortEventName, (sender) =>
            {
                // Re-sorts only when a change left the list unsorted and updated-first ordering is
                // on. The flag is cleared before sorting. With empty search text the rebuild is
                // synchronous; otherwise it goes through the search path.
                if (RecList != null && NotSortedAfterChange && UpdatedRecordsFirst)
                {
                    NotSortedAfterChange = false;
                    Sort();
                    rebuildItems(string.IsNullOrEmpty(SearchText));
                }
            });

            MessagingCenter.Unsubscribe<Entity>(this, SendFilterEventName);
            MessagingCenter.Subscribe<Entity>(this, SendFilterEventName, (sender) =>
            {
                // Only filter messages for this exact RecordList are handled; those for other
                // lists are ignored. The menu filter and cached filtered rows are reset first.
                // forceAfterRebuildItems makes afterItemsRebuild run even though the rebuild is
                // not synchronous.
                if (sender is RecordList && RecList != null && (sender as RecordList) == RecList)
                {
                    firstSearchDisplay = true;
                    resetMenuFilter(false, false, true);
                    ResetLastFilteredItems();
                    rebuildItems(false, null, true);
                    setTitle();
                }
            });

            MessagingCenter.Unsubscribe<object>(this, SendUpdateAndSortListName);
            MessagingCenter.Subscribe<object>(this, SendUpdateAndSortListName, (sender) =>
            {
                UpdateNewRecordsAndRebuild();
            });
            if (AdvancedSettings.AutomaticAttachmentFilesAdd || Action.isAttachmentList(RecList))
            {
                MessagingCenter.Unsubscribe<object>(this, SendSharingEnabledMessage);
                MessagingCenter.Subscribe<object>(this, SendSharingEnabledMessage, (sender) =>
                {
                    updateSharingStatus();
                });
            }
        }

        public bool NotSortedAfterChange { get; set; }

        [BasicCommand]
        public static void AddBasicCommands()
        {
            // Registers named handlers in the shared static table. Calling this again overwrites
            // the same keys.
            Command.BasicCommands[sortCommandName] = new BaseCommandParameters(async (r) => await sortBy(r));
            Command.BasicCommands[dynamicFilterCommand] = new BaseCommandParameters(async (r) => await runListFilters(r));
            Command.BasicCommands["PrepareSignatures"] = new BaseCommandParameters(async (r) => await prepareSignatures(r));
            Command.BasicCommands["ExportAsText"]          = new BaseCommandParameters(async (r) => await exportListValuesToTextFile(r));
        }
        /// <summary>
        /// Order matters: search items, toolbar items, gallery state, then the expand button. The
        /// table-mode switch is added for catalog lists or when table mode is enabled in display
        /// settings. The expand button is added only when already in table mode.
        /// </summary>
        protected override void InitToolbarItems()
        {
            initSearchItems();
            addToolbarItems();
            initGalleryState();
            titleExpandButton = createExpandCommand();
            if (this is CatalogListViewModel || (this != null && DisplaySettings.ListTableMode))
            {
                tableModeSwitchButton = createTableModeSwitchCommand();
                ToolbarItems.Add(tableModeSwitchButton);
            }
            if (IsTableMode)
                ToolbarItems.Add(titleExpandButton);
        }
        /// <summary>
        /// Drops the cached floating buttons so the getter rebuilds them from the current commands.
        /// </summary>
        protected override void ReinitRecordCommands()
        {
            base.ReinitRecordCommands();
            initDynamicFilterIcon();
            _floatingButtonCommands = null;
        }
        IEnumerable<CommandLink> _floatingButtonCommands = null;
        /// <summary>
        /// Built once and cached: list-item commands that are not per item, capped at 7 before
        /// removals, so fewer may remain. Commands not meant for edit mode are removed for
        /// one-record editable or fill-in lists, and commands invalid for a read-only parent are
        /// removed too. When nothing qualifies, null is returned and nothing is cached, so the
        /// query runs again on the next read.
        /// </summary>
        public override IEnumerable<CommandLink> FloatingButtonCommands
        {
            get
            {
                if (_floatingButtonCommands == null)
                {
                    var lstCMDs = RecList?.Commands?.Where(c => c.LinkType == CommandLinkType.ListItem && !c.IsPerItem())?.Take(7)?.ToList();
                    if (lstCMDs == null || lstCMDs.Count() == 0) return null;
                    if (RecList.ListType == (ListType.OneRecordEditableList) || RecList.ListType == ListType.OneRecordFillInPlace)
                    {
                        lstCMDs.RemoveAll(c => !c.ShowInEditMode); // not adding commands not intended for edit mode
                    }
                    lstCMDs.RemoveAll(c => isReadOnly(c));
                    foreach (var item in lstCMDs)
                    {
                        // Commands without an icon get a placeholder icon.
                        if (string.IsNullOrEmpty(item.Icon))
                            item.Icon = "file_unknown";
                    }
                    _floatingButtonCommands = lstCMDs;
                }

                return _floatingButtonCommands;
            }
        }

        /// <summary>
        /// A command counts as read-only only when a parent record exists, that parent is
        /// read-only, and the command is not valid for it.
        /// </summary>
        bool isReadOnly(CommandLink cmd) => RecList != null && RecList.ParentRecord != null && RecList.ParentRecord.IsReadonly && cmd != null && !cmd.IsValidForRecord(RecList.ParentRecord);

        /// <summary>
        /// With no list, SearchItems is left empty but not null. The keyboard toggle is added on
        /// desktop or when the list asks for it, unless keyboard icons are hidden; otherwise the
        /// barcode button is added if a camera exists. The filter button is added when a filter is
        /// available.
        /// </summary>
        void initSearchItems()
        {
            SearchItems = new List<object>();
            if (RecList == null)
                return;
            if (!RecList.HasHideKeyboardIconsCommand 
                && (Connection.CalcDeviceType() == ConnectionParameters.DevType.Desktop
                    || RecList.HasHideKeyboardCommand))
            {
                SearchItems.Add(KeyboardCommand);
            }
            else if (App.INSTANCE.PhotoPicker.IsCameraAvailable)
            {
                SearchItems.Add(BarcodeCmd);
            }
            if (RecList.IsFilterAvaliable)
                SearchItems.Add(RecList.FilterCommand);
        }

        /// <summary>
        /// Title is the list title, plus the pivot date on a new line in calendar mode, plus " - "
        /// and the filter title with parent parameters substituted. For example, list "Orders" with
        /// filter "Open" gives "Orders - Open".
        /// </summary>
        void setTitle()
        {
            var filter = RecList?.getFilterForList();
            Title = (RecList != null ? RecList.SubstitutedTitle : string.Empty) +
                (IsCalendarMode ? "\n" + CalendarPivotDate.ToString("D", Translate.CurrentCulture) : string.Empty) +
                (filter != null ?
                    " - " + (RecList != null && RecList.ParentRecord != null ? RecList.ParentRecord.SubstituteParams(filter.Title) : filter.Title) :
                    string.Empty);
        }
        ICommand _lookupCommand;
        /// <summary>
        /// Runs the lookup for the tapped row. Unless the last input was automatic, empty results
        /// are handled and the result is put into the search text. A DB search then runs whenever a
        /// list is bound.
        /// </summary>
        public ICommand LookupCmd => _lookupCommand
                                  ?? (_lookupCommand = new Command<ListRecord>(async (r) =>
                                      {
                                          var res = await runLookupCommand(r);
                                          if (App.INSTANCE.LastInputType != InputType.Auto)
                                          {
                                              if (hasNoResults(res))
                                              {
                                                  checkNoResultAndExecuteCommand(res);
                                              }

                                              setSearchText(res, r);
                                          }

                                          // A lookup that handed its choice back is closed.
                                          if (RecList != null)
                                              await DBSearch();
                                      }));
        /// <summary>
        /// Leaves multiple selection and, unless hierarchical filter search is on, clears the menu
        /// filter first. On the async path each call starts a task that waits 250 ms and rebuilds
        /// only if SearchText still matches. For example, typing "a" then "b" within 250 ms
        /// rebuilds once, for "ab".
        /// </summary>
        private void search(bool notAsyncSearch = false)
        {
            if (MultipleSelection)
                CancelMultipleSelection();
            if (!DisplaySettings.HierarchicalFilterSearch)
                resetMenuFilter(false, false, true);
            if (notAsyncSearch)
            {
                rebuildItems(notAsyncSearch);
            }
            else
            {
                Task.Run(async () =>
               {
                   string tempSearchText = SearchText;
                   await Task.Delay(textEnterDelayTime);
                   if (tempSearchText.Equals(SearchText))
                   {
                       rebuildItems();
                   }
               });
            }
        }
        /// <summary>
        /// Gets the search terms and narrows the rows. On the async path with terms, rows go to
        /// background construction; otherwise Items becomes a new list of the rows. The highlight
        /// pattern is set only on the synchronous path. afterItemsRebuild runs on the synchronous
        /// or forced path, except for catalog lists.
        /// </summary>
        protected virtual void rebuildItems(bool notAsyncSearch = false, List<ListRecord> newItems = null, bool forceAfterRebuildItems = false)
        {
            if (RecList == null)
                return;

            var terms = GetSearchTerms();

            var items = getRebuildItems(newItems);

            changeMapIcon();

            bool isOnlyNumbers = false;
            if (terms != null && !notAsyncSearch)
            {
                // Number-aware matching applies only when some visible searchable column is text,
                // number or phone and the terms contain numbers.
                isOnlyNumbers = (RecList?.Columns?.Any(c => c != null && c.ToShow && c.IsForSearch && (c.Type == ColType.String || c.Type == ColType.Number || c.Type == ColType.PhoneNumber)) ?? false)
                                && containsNumbers(terms);
                runSearchAsyncCmds(items, SearchText, terms, isOnlyNumbers);
            }
            else
            {
                if (items != null)
                    Items = new List<ListRecord>(items);
            }
            if (RecList != null && notAsyncSearch)
            {
                // An empty search text passes through unchanged as the highlight.
                var highlightStr = string.IsNullOrEmpty(SearchText) ? SearchText : getRegexForTextMatchMark(terms, isOnlyNumbers, ExactSearch || LikeSearch);
                RecList.SearchTextForHighlight = highlightStr;
            }
            if ((notAsyncSearch || forceAfterRebuildItems) && !(this is CatalogListViewModel))
                afterItemsRebuild();

            // continueWithListAutoTap reads firstRebuild, which lets auto-tap fire on the first
            // build even when the search text has not changed.
            firstRebuild = false;
        }
        bool firstRebuild = true;

        private void runSearchAsyncCmds(IEnumerable<ListRecord> items, string tempSearchText, string[] terms, bool isOnlyNumbers)
        {
            // On UWP, construction runs on the main thread; on other platforms it runs on a
            // thread-pool task.
            if (Device.RuntimePlatform == Device.UWP)
                Device.BeginInvokeOnMainThread(() =>
                    {
                        if (isOnlyNumbers)
                        {
                            constructItemsWithNumbers(items, tempSearchText, terms, isOnlyNumbers);
                            return;
                        }
                        constructItemsNoNumbers(items, tempSearchText, terms);
                    });
            else if (isOnlyNumbers)
                Task.Run(() => constructItemsWithNumbers(items, tempSearchText, terms, isOnlyNumbers));
            else
                Task.Run(() => constructItemsNoNumbers(items, tempSearchText, terms));
        }

        /// <summary>
        /// When newItems is given it replaces RecList.Items as the source. If filtering returns
        /// null, the unfiltered rows are returned.
        /// </summary>
        private IEnumerable<ListRecord> getRebuildItems(IEnumerable<ListRecord> newItems = null)
        {
            IEnumerable<ListRecord> left = newItems != null ? newItems : RecList.Items;
            // Calendar mode keeps rows whose calendar field holds a DateTime on the pivot day,
            // with time ignored. For example, a pivot of the 3rd keeps 3rd 09:00 and 3rd 18:00 but
            // drops 4th 00:00.
            if (IsCalendarMode)
            {
                var calendarColumn = RecList.Columns?.FirstOrDefault(c => RecordList.CalendarColumn(c));
                if (calendarColumn != null)
                {
                    ResetLastFilteredItems();
                    var index = RecList.Columns.IndexOf(calendarColumn);
                    left = left?.Where(r =>
                    {
                        // The column's index picks the field, which relies on each record's Fields
                        // being in column order.
                        var f = r?.Fields?[index];
                        return f != null && f.Value is DateTime calValue && calValue.Date == CalendarPivotDate.Date;
                    });
                }
            }
            if (shouldRebuildWithFilters)
            {
                var filteredItems = getFilteredItems(false, left);
                if (filteredItems != null)
                    return filteredItems;
            }

            return left;
        }

        private bool isListOnMap => RecList?.MyCmdType == CommandType.ListOnMap;

        /// <summary>
        /// Only for list-on-map commands: waits 800 ms on a background task, then shows the route
        /// by time on the main thread if the list and items still exist.
        /// </summary>
        internal void ExecuteListOnMapCommand()
        {
            if (isListOnMap)
                Task.Run(async () =>
                {
                    await Task.Delay(800);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (RecList != null && Items != null)
                            await showRouteByTime();
                    });
                });
        }

        /// <summary>
        /// Toolbar entry that toggles table mode by calling SwitchTableMode with its default
        /// arguments.
        /// </summary>
        internal CommandLink createTableModeSwitchCommand() => new CommandLink
        {
            Name = "TableMode",
            Icon = "tableMode",
            MenuItemTitle = Translate.getTranslation("switch_to_table_mode", false),
            MenuItemCommand = new Xamarin.Forms.Command(() =>
            {
                SwitchTableMode();
            }),
            MenuItemCommandParameter = null,
            CmdType = CommandType.ShowToolbar,
            ShowInEditMode = true,
            IsPrimary = true
        };

        public ICommandMenuItem KeyboardCommand => keyboardCommand ?? (keyboardCommand = createKeyboardCmd(true));

        ICommandMenuItem keyboardCommand = null;


        public ICommandMenuItem BarcodeCmd => barcodeCmd
                                           ?? (barcodeCmd = new CommandLink
                                           {
                                               Name = "Barcode",
                                               Icon = "barcode",
                                               MenuItemTitle = "Barcode",
                                               MenuItemIcon = "barcode",
                                               MenuItemCommand = new Xamarin.Forms.Command(async () =>
                                                                  {
                                                                      // The scanned text replaces the search text and the
                                                                      // input type is recorded as a barcode scan. Lists
                                                                      // with DB search then also query the database.
                                                                      SearchText = await Peripherals.BarcodeScan();
                                                                      App.INSTANCE.LastInputType = InputType.BarcodeScan;
                                                                      if (RecList?.ListDBSearch ?? false)
                                                                          await DBSearch();
                                                                  }),
                                               MenuItemCommandParameter = null,
                                               CmdType = CommandType.ShowToolbar,
                                               IsPrimary = true
                                           });
        ICommandMenuItem barcodeCmd = null;

        string lastDBSearchSearchText = string.Empty;

        /// <summary>
        /// Waits 300 ms off the UI thread before choosing the record to tap.
        /// </summary>
        public void AutoBarcodeTap()
        {
            Task.Run(async () =>
            {
                await Task.Delay(300);
                AutoBarcodeTapInner();
            });
        }

        /// <summary>
        /// Needs non-empty search text, a tap command and at least one row. Find-in-DB lists take
        /// the first row with a visible searchable field whose display text equals the search text
        /// exactly; other lists take the first row.
        /// </summary>
        private void AutoBarcodeTapInner()
        {
            if (App.IsServerDebugMode)
                App.INSTANCE.AddDebugMessage($"in AutoBarcodeTap, SearchText = '{SearchText}'");
            if (string.IsNullOrEmpty(SearchText)) return;
            if (App.IsServerDebugMode)
                App.INSTANCE.AddDebugMessage($"in AutoBarcodeTap, items.count = {Items?.Count}, cmdtype = {RecList?.MyCmdType}");
            if (ItemTappedCmd != null)
            {
                if (Items?.Count > 0)
                {
                    ListRecord item = null;
                    if (RecList?.MyCmdType == CommandType.FindRecordInDB)
                    {
                        item = Items?.FirstOrDefault(i => i.ListFields.Any(f => f.ToShow && f.IsForSearch && SearchText.Equals(f.DisplayText)));
                    }
                    else
                    {
                        item = Items[0];
                    }
                    if (App.IsServerDebugMode)
                        App.INSTANCE.AddDebugMessage($"in AutoBarcodeTap, item {(item == null ? "is null" : "is not null")}");
                    if (item == null)
                        return;
                    if (App.IsServerDebugMode)
                        App.INSTANCE.AddDebugMessage($"in AutoBarcodeTap, found item '{item.ListFields[0].DisplayText}");
                    // The search text is cleared on the main thread before the tap executes.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SearchText = string.Empty;
                        TapCommandForRecord(item).Execute(item);
                    });
                }
            }
        }

        string prevAutoTapSearchText = null;
        ListRecord selectionStart;

        /// <summary>
        /// Applies to find-records lists, and to unique-in-DB lists that have text. It runs on the
        /// first rebuild or when the text differs from the last processed text. One row triggers
        /// auto-tap. Zero rows on a unique lookup run NextCmd with the reference or show a
        /// wrong-barcode error, then clear the text and refocus search.
        /// </summary>
        private void continueWithListAutoTap()
        {
            // Empty text resets the remembered value, so entering the same code again later counts
            // as new.
            if (string.IsNullOrEmpty(SearchText))
                prevAutoTapSearchText = SearchText;
            if (RecList?.MyCmdType == CommandType.FindRecords
                || (RecList?.MyCmdType == CommandType.FindUniqueRecordInDB && !string.IsNullOrEmpty(SearchText)))
            {
                if (firstRebuild || (!string.IsNullOrEmpty(SearchText) && !SearchText.Equals(prevAutoTapSearchText)))
                {
                    prevAutoTapSearchText = SearchText;
                    // The text was already remembered, so while a popup is open this text is
                    // skipped rather than retried.
                    if (App.INSTANCE.popupPage != null)
                        return;
                    if (Items?.Count == 1)
                    {
                        AutoBarcodeTap();
                    }
                    else if (Items?.Count == 0 && RecList?.MyCmdType == CommandType.FindUniqueRecordInDB)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (RecList?.NextCmd != null)
                            {
                                DependencyService.Get<ISystemMethods>().HideKeyboard();
                                await Task.Delay(50);
                                await RecList.NextCmd.Execute(RecList.Reference);
                            }
                            else
                            {
                                DependencyService.Get<ISystemMethods>().HideKeyboard();
                                await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("wrong_barcode_error"));
                            }
                            // Clearing the text and sending the focus message readies the search
                            // box for the next scan.
                            SearchText = string.Empty;
                            MessagingCenter.Send(this, FocusOnSearchMessage);
                            hideKeyboardIfNeed(IsSearchVisible);
                        });
                    }
                }
            }
        }

        bool firstTimeCheck = true;

        const int asutoScrollTimeOutSeconds = 4;
    }
}
