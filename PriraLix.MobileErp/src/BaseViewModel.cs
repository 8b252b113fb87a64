/*
 * Provides the common view-model layer for the app's pages: property-change notification, toolbar
 * and search commands, page lifecycle hooks, a limit on unsynchronized changes, and the
 * bookkeeping behind design mode. Many members test the concrete subtype (RecordListViewModel,
 * PageViewModel, CatalogListViewModel, MenuViewModel) instead of overriding, so the result depends
 * on which subclass is running. Pages pass their entity to Init, then call OnAppearing, which runs
 * OnStart the first time only. OnDisappearing marks the model disposed and passes on to a model
 * handed over through App.INSTANCE.ClearOnNextPageVM. Design mode keeps PageRecord edits in
 * protected lists and dictionaries, prunes them by primary key, saves them in a fixed order in
 * saveDesignModeChanges and releases them in disposeDesignRecords. The cached sync command and the
 * pending-changes warning threshold are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using PriraLix.MobileErp.Models.DataModel;
using PriraLix.MobileErp.Models;
using System.Collections.Concurrent;

namespace PriraLix.MobileErp
{
    public class BaseViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Translation key, not display text. ProcessingUserMessage looks it up in the current
        /// language.
        /// </summary>
        internal static string ProcessingMessage = "record_processing_status_message";
        public const int MaxFloatingCommands = 7;
        /// <summary>
        /// Cache behind the static syncCommand property. Every view model shares it.
        /// </summary>
        private static CommandLink _syncCommand = null;
        List<object> _backingFieldForPageIcons;
        string _backingFieldForTitle;
        Entity myEntity;
        bool started;

        internal const string likeSignForSearch = ".*";
        internal bool AutoSyncOnSave;
        /// <summary>
        /// warningChanges and maxChanges are the fallbacks used when the active connection reports
        /// a negative (unset) WarningChanges or MaxChanges.
        /// </summary>
        private const int warningChanges = 1000;
        private const int maxChanges = 2000;
        /// <summary>
        /// Amount by which the shared warning threshold climbs in CheckMaxNonSyncChanges, so the
        /// user is not asked on every save once the first threshold is passed.
        /// </summary>
        private const int warningStep = 100;
        /// <summary>
        /// LinkOrder given to items that must sort last, such as the clear-new command and the
        /// empty filler tiles.
        /// </summary>
        protected const int MaxOrderNumber = 99;
        protected const int MaxTilesOrderNumber = 999;

        /// <summary>
        /// Current pending-change count that triggers a warning. It is static, so raising it in one
        /// view model raises it for all of them until ResetMaxChangesCount sets it back.
        /// </summary>
        protected static int warningChangesNumber = warningChanges;
        public static readonly Color DragHightlightColor = Color.LightGray;
        public static readonly Color DesignDisabledColor = Color.FromHex("eeeeee");

        /// <summary>
        /// The defaults set here (title, back button, favorites menu, empty toolbar, non-modal) are
        /// what a subclass starts from before Init and InitToolbarItems run.
        /// </summary>
        public BaseViewModel()
        {
            Title = "Mobile4ERP";
            started = false;
            HasTitleOnToolbar = true;
            HasBackButton = true;
            HasFavoriteMenu = true;
            ToolbarItems = new List<ICommandMenuItem>();
            IsModal = false;
            // A model parked in ClearOnNextPageVM is claimed by the next view model built and then
            // cleared, so only that one model takes it. It is later told to disappear together
            // with this one.
            if (App.INSTANCE.ClearOnNextPageVM != null)
            {
                previousViewModel = App.INSTANCE.ClearOnNextPageVM;
                App.INSTANCE.ClearOnNextPageVM = null;
            }
        }

        internal virtual Task LongClickMenu(string Name, string CommandName, Point pos) { return Task.FromResult(false); }

        public List<ICommandMenuItem> ToolbarItems
        {
            get;
            set;
        }

        public virtual Record ToolbarReferenceRecord
        {
            get;
            set;
        }

        private BaseViewModel previousViewModel
        {
            get;
            set;
        }

        internal bool needsToBeRemoved
        {
            get;
            set;
        }

        public virtual Status RecordStatus
        {
            get { return Status.Original; }
        }

        /// <summary>
        /// Built lazily, and only while a connection is active and valid. Until then the cache
        /// stays null and each access tries again. Once built, the same link is returned even if
        /// the connection later becomes invalid.
        /// </summary>
        protected static CommandLink syncCommand
        {
            get
            {
                if (_syncCommand == null)
                {
                    if (Connection.IsActiveAndValid)
                    {
                        var cl = new CommandLink("Sync") 
                        { 
                            IsPrimary=true,
                            LinkType = CommandLinkType.Command,
                            MenuItemCommandParameter = null,
                            LinkOrder = 0,
                            MenuItemIcon = "sync"
                        };
                        _syncCommand = cl;
                    }
                    else
                        _syncCommand = null;
                }
                return _syncCommand;
            }
        }

        public static string SyncCommandIconName
        {
            // Returns an empty string when no sync command can be built, so bindings never get
            // null.
            get { return syncCommand == null ? string.Empty : syncCommand.MenuItemIcon; }
        }

        public static LayoutOptions HorizontalAlignment
        {
            get
            {
                // In right-to-left languages, content is pushed to the end edge so it reads from
                // the correct side.
                if (Translate.RTL)
                    return LayoutOptions.EndAndExpand;
                else
                    return LayoutOptions.StartAndExpand;
            }
        }

        public bool HasBackButton
        {
            get;
            set;
        }

        public bool HasFavoriteMenu
        {
            get;
            set;
        }

        public bool IsModal
        {
            get;
            set;
        }

        public List<object> PageIcons
        {
            get
            {
                return _backingFieldForPageIcons;
            }
            set
            {
                SetProperty(ref _backingFieldForPageIcons, value);
            }
        }

        public string Title {
            get
            {
                return _backingFieldForTitle;
            }
            // Besides Title itself, ToolbarTitle is also raised, because that value is derived
            // from Title.
            set
            {
                SetProperty(ref _backingFieldForTitle, value);
                UpdateToolbarTitle();
            }
        }

        public string ToolbarTitle
        {
            get
            {
                // Pages that hide the title on the toolbar bind to an empty string instead of the
                // title.
                if (!HasTitleOnToolbar)
                    return string.Empty;
                return Title;
            }
        }

        internal void UpdateToolbarTitle()
        {
            OnPropertyChanged("ToolbarTitle");
        }

        public bool HasTitleOnToolbar
        {
            get;
            set;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Compares with object.Equals and raises PropertyChanged only on a real change. The return
        /// value tells the caller whether a notification was sent. CallerMemberName fills in the
        /// calling property's name.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T property, T value, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(property, value))
            {
                property = value;
                OnPropertyChanged(propertyName);
                return true;
            }

            return false;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        internal Entity Entity
        {
            get
            {
                return myEntity;
            }
        }

        /// <summary>
        /// Only an Entity argument is stored. Any other argument is ignored here and left for
        /// overrides. The toolbar reference record is cleared every time so a reused model does not
        /// keep the previous record.
        /// </summary>
        public virtual void Init(object args = null)
        {
            if (args != null && args is Entity)
            {
                myEntity = args as Entity;
            }
            ToolbarReferenceRecord = null;
        }

        public virtual System.Windows.Input.ICommand ItemTappedCmd
        {
            get;
            set;
        }
        #region toolbar and click related properties and code

        protected virtual void InitToolbarItems()
        {
            // The design-mode toggle is added only in the design app, only if it is not already
            // there, and never for design-only or read-only design views or web-link pages.
            if(!DesignModeOnly && App.IsDesignApp && !ToolbarItems.Contains(designModeCommand) && !DesignModeReadOnly && !(this is WebLinkViewModel))
                ToolbarItems.Add(designModeCommand);
        }

        internal static string ProcessingUserMessage
        {
            get
            {
                return Translate.getTranslation(ProcessingMessage);
            }
        }

        internal virtual bool IsProcessingStatus
        {
            get
            {
                return false;
            }
        }

        protected virtual bool DesignModeReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Resolves the record that commands act on, according to the subclass: the parent record
        /// of a record list, the reference of a page, or the reference of a Menu entity. Any other
        /// case gives null.
        /// </summary>
        Record currentRecord
        {
            get
            {
                if (this is RecordListViewModel)
                    return ((RecordListViewModel)this).RecList.ParentRecord;
                if (this is PageViewModel)
                    return ((PageViewModel)this).myPage.myReference;
                if (this is MenuViewModel)
                {
                    if (myEntity is Menu)
                        return ((Menu)myEntity).reference;
                }
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the toolbar from scratch: clears it, lets the entity recreate its commands for
        /// the current record, then adds the design toggle back through InitToolbarItems.
        /// </summary>
        protected virtual void ReinitRecordCommands()
        {
            if (ToolbarItems != null)
                ToolbarItems.Clear();

            Record rec = currentRecord;

            myEntity?.InitCommands(rec, true);

            InitToolbarItems();
        }

        public virtual void OnAppearing()
        {
            // OnStart runs only on the first appearance. Later appearances just reset the removal
            // and init-app flags.
            if (!started)
            {
                OnStart();
                started = true;
            }

            needsToBeRemoved = false;
            FromInitApp = false;
        }

        public virtual IEnumerable<CommandLink> FloatingButtonCommands { get; }

        /// <summary>
        /// With no floating commands, the null-propagated count is not equal to 1, so the state
        /// falls back to SingleToMulti. Only exactly one command gives SingleCommand.
        /// </summary>
        public FloatCommandState FloatCommandState => FloatingButtonCommands?.Count() == 1 ? FloatCommandState.SingleCommand : FloatCommandState.SingleToMulti;

        internal bool IsDisposed { get; private protected set; }

        /// <summary>
        /// Called when the page goes away. A return task that has not completed gets a null
        /// ReturnValue, and the previously handed-over model is closed through the same method, so
        /// a chain of parked models closes in turn.
        /// </summary>
        public virtual void OnDisappearing()
        {
            IsDisposed = true;
            if (myEntity != null && myEntity.HasReturnTask && !myEntity.IsTaskCompleted)
            {
                myEntity.ReturnValue = null;
            }
            if (previousViewModel != null)
                previousViewModel.OnDisappearing();

            needsToBeRemoved = false;
        }

        public virtual void OnStart()
        {
        }

        public virtual void Refresh()
        {
        }

        public virtual System.Windows.Input.ICommand SearchDotsCommand
        {
            get
            {
                // Each access builds a new command that does nothing. Subclasses override the
                // property to attach a real action.
                return new Xamarin.Forms.Command(() => 
                {
                });
            }
        }

        private string _searchDotsIconName = "dots";

        public string SearchDotsIconName
        {
            get
            {
                return _searchDotsIconName;
            }
            protected set
            {
                SetProperty(ref _searchDotsIconName, value);
            }
        }

        bool _isSearchVisible;

        public bool IsSearchVisible
        {
            get { return _isSearchVisible; }
            set { SetProperty(ref _isSearchVisible, value); }
        }

        bool _isSearchDotsVisible;

        public bool IsSearchDotsVisible
        {
            get { return _isSearchDotsVisible; }
            protected set { SetProperty(ref _isSearchDotsVisible, value); }
        }

        string _searchText;
        public virtual string SearchText
        {
            get { return _searchText; }
            set { SetProperty(ref _searchText, value); }
        }

        public List<object> SearchItems
        {
            get;
            set;
        }

        public System.Windows.Input.ICommand ShowSearchCommand
        {
            get
            {
                // Show and hide both go through displaySearchView, so a subclass overrides that
                // one method to change how search appears. A new Command is built on every get.
                return new Xamarin.Forms.Command(() =>
                {
                    displaySearchView(true);
                });
            }
        }

        public System.Windows.Input.ICommand HideSearchCommand
        {
            get
            {
                return new Xamarin.Forms.Command(() =>
                {
                    displaySearchView(false);
                });
            }
        }

        protected virtual void displaySearchView(bool toShow)
        {
        }

        /// <summary>
        /// LinkOrder 1 puts search just after order-0 items such as sync and the design toggle. It
        /// is marked primary, so it appears as a toolbar icon.
        /// </summary>
        protected void addSearchIconToToolbar()
        {
            CommandLink c = new CommandLink()
            {
                Name = "Search",
                Icon = "search",
                MenuItemIcon = "search",
                MenuItemTitle = Translate.getTranslation("search_icon_title"),
                CmdType = CommandType.Search,
                MenuItemCommand = ShowSearchCommand,
                MenuItemCommandParameter = null,
                IsPrimary = true,
                LinkOrder = 1
            };
            ToolbarItems.Add(c);
        }

        /// <summary>
        /// The terms come back sorted from longest to shortest. A null from GetSearchTermsFromText
        /// (empty search text) is passed on unchanged.
        /// </summary>
        protected string[] GetSearchTerms()
        {
            string[] terms = GetSearchTermsFromText();
            if (terms == null)
                return null;

            return terms.OrderByDescending(s => s.Length).ToArray();
        }

        /// <summary>
        /// Outside exact and like search, the lowercased text is split on
        /// RecordListViewModel.SearchDividers and empty pieces are dropped. Each remaining word
        /// becomes its own term.
        /// </summary>
        protected string[] GetSearchTermsFromText()
        {
            if (string.IsNullOrEmpty(SearchText))
                return null;
            if (this is RecordListViewModel)
            {
                RecordListViewModel rlv = (RecordListViewModel)this;
                // Exact and like search build one regex-style pattern. Like type 0 joins the
                // lowercased words with ".*", other like types use the whole lowercased text, and
                // exact search keeps the original case. For example, like type 0 on "Red Car"
                // split into "red" and "car" gives ".*red.*car.*".
                if (rlv.ExactSearch || rlv.LikeSearch)
                {
                    string terms = rlv.LikeSearch ? (rlv.LikeSearchType == 0) ?
                            String.Join(likeSignForSearch, SearchText?.ToLower().Split(RecordListViewModel.SearchDividers)?.Where(s => !string.IsNullOrEmpty(s))) :
                            SearchText?.ToLower() : SearchText;
                    // Type 2 anchors the pattern at the end ("ends with") and type 1 at the start
                    // ("starts with"). Every other case may match anywhere, because ".*" wraps
                    // both sides.
                    if (rlv.LikeSearch && rlv.LikeSearchType == 2)
                        return new string[] { likeSignForSearch + terms + "$" };
                    if (rlv.LikeSearch && rlv.LikeSearchType == 1)
                        return new string[] { "^" + terms + likeSignForSearch};
                    return new string[] { likeSignForSearch + terms + likeSignForSearch };
                }
            }
            return SearchText?.ToLower().Split(RecordListViewModel.SearchDividers)?.Where(s => !string.IsNullOrEmpty(s))?.ToArray();
        }
        #endregion
        #region more properties and methods
        bool _showToolbar = false;

        public bool ShowToolbar
        {
            get { return _showToolbar; }
            set { SetProperty(ref _showToolbar, value); }
        }

        protected ICommand _galleryCommand;

        /// <summary>
        /// Built once and cached, so the gallery toolbar item and any binding share the same
        /// command instance.
        /// </summary>
        public ICommand GalleryCommand
        {
            get
            {
                if (_galleryCommand == null)
                    _galleryCommand = new Xamarin.Forms.Command(() =>
                    {
                        toggleGalleryMode();
                    });
                return _galleryCommand;
            }
        }
        protected const string galleryOptionsTitle = "gallery_view_options";
        internal const string galleryNoImage = "gallery_no_image";
        internal const string ClearNewCmdName = "ClearNew";

        protected virtual void toggleGalleryMode() { }

        public virtual bool IsGalleryMode
        {
            get { return false; }
        }

        CommandLink galleryCmd = null;

        /// <summary>
        /// Shows the items in a popup menu under the translated title, anchored top-right by
        /// default, and completes when the popup's Present task finishes.
        /// </summary>
        internal static async Task showIconsOptions(List<CommandLink> items, string title = galleryOptionsTitle, PopupPosition pos = PopupPosition.TopRight)
        {
            await new PopupMenuModel(items, Translate.getTranslation(title), null, pos).Present();
        }

        /// <summary>
        /// The command carries tableName in its closure and sorts last (MaxOrderNumber). It is
        /// hidden in edit mode and found again later by ClearNewCmdName.
        /// </summary>
        protected ICommandMenuItem createClearNewRecordsCommand(string tableName)
        {
            return new CommandLink()
            {
                Name = ClearNewCmdName,
                MenuItemIcon = "doubleCheck",
                MenuItemTitle = Translate.getTranslation("set_all_as_read"),
                CmdType = CommandType.Search,
                MenuItemCommand = new Xamarin.Forms.Command(() => clearNewRecordsForTable(tableName)),
                MenuItemCommandParameter = null,
                IsPrimary = true,
                ShowInEditMode = false,
                LinkOrder = MaxOrderNumber
            };
        }

        /// <summary>
        /// An empty table name does nothing. A record list clears the new-record marks of its own
        /// list's table, not the argument, and then rebuilds its rows. Every case finishes by
        /// removing the clear-new button.
        /// </summary>
        internal void clearNewRecordsForTable(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
                return;
            if (this is RecordListViewModel)
            {
                new CommandLink(((RecordListViewModel)this).RecList.IsInterestingNewRecordName);
                NewRecordsList.RemoveRecordFromNewList(((RecordListViewModel)this).RecList?.TableName);
            }
            else
                NewRecordsList.RemoveRecordFromNewList(tableName);
            if (this is RecordListViewModel)
                ((RecordListViewModel)this).UpdateNewRecordsAndRebuild();
            RemoveClearNewFromToolbarItems();
        }

        protected void RemoveClearNewFromToolbarItems()
        {
            // Only the first command named ClearNewCmdName is removed. When the current page is a
            // ContentPage, its toolbar layout is forced so the removal shows at once.
            ICommandMenuItem cmd = (ToolbarItems)?.FirstOrDefault(c => (c is CommandLink) && ClearNewCmdName.Equals(((CommandLink)c).Name));
            if (cmd != null)
            {
                ToolbarItems.Remove(cmd);
                ContentPage page = App.INSTANCE?.CurrentPage as ContentPage;
                if (page != null)
                    page.Toolbar.ForceLayout();
            }
        }

        /// <summary>
        /// The gallery link is built once and then reused, so later calls add the same CommandLink
        /// instance again instead of making a new one.
        /// </summary>
        protected void addGalleryIconToToolbar()
        {
            if (galleryCmd == null)
                galleryCmd = new CommandLink()
                {
                    Name = "Gallery",
                    Icon = "Display_Images",
                    MenuItemIcon = "Display_Images",
                    MenuItemTitle = Translate.getTranslation(galleryOptionsTitle),
                    CmdType = CommandType.Search,
                    MenuItemCommand = GalleryCommand,
                    MenuItemCommandParameter = null,
                    IsPrimary = true,
                    ShowInEditMode=true,
                    LinkOrder=3
                };
            ToolbarItems.Add(galleryCmd);
        }

        /// <summary>
        /// Continues only if no popup page is open both before and after waiting for a pending
        /// page-field task. Subclasses without such a task just check the popup.
        /// </summary>
        public async Task<bool> ContinueAfterPageFieldTaskAsync()
        {
            bool retVal = App.INSTANCE.popupPage == null;
            if (this is PageViewModel)
            {
                retVal = await ((PageViewModel)this).AwaitPageFieldAsyncTask();
            }
            else if (this is CatalogListViewModel)
            {
                retVal = await ((CatalogListViewModel)this).AwaitPageFieldAsyncTask();
            }
            return retVal && App.INSTANCE.popupPage == null;
        }

        public bool FromInitApp { get; internal set; }

        /// <summary>
        /// Returns false, after an error dialog, once pending plus failed changes reach the
        /// maximum. Between the warning threshold and the maximum it warns but still returns true.
        /// Without a valid connection the check is skipped.
        /// </summary>
        protected async Task<bool> CheckMaxNonSyncChanges()
        {
            if (!Connection.IsActiveAndValid)
                return true;
            int maxChangesNumber = maximumChangesNumber();
            int changesCount = currentChangesNumber();
            if (changesCount >= maxChangesNumber)
            {
                await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("too_many_changes_error"));
                return false;
            }
            if (changesCount >= warningChangesNumber)
            {
                // If the user accepts the warning, later saves sync on their own, and a catalog
                // list ends its edit with saving.
                if (await App.INSTANCE.ShowWarningAndWait(Translate.getTranslation("too_many_changes_warning")))
                {
                    AutoSyncOnSave = true;
                    if (this is CatalogListViewModel)
                        await ((CatalogListViewModel)this).stopEdit(true);
                }
                // Raises the shared threshold in steps of 100 until one more step would reach or
                // pass the current count. For example, at 1350 changes it goes 1000, 1100, 1200,
                // 1300 and stops, because 1400 is not below 1350. It never passes the maximum.
                while (warningChangesNumber < maxChangesNumber && (warningChangesNumber + warningStep) < changesCount)
                {
                    warningChangesNumber += warningStep;
                }
            }
            return true;
        }

        /// <summary>
        /// A negative MaxChanges from the connection counts as unset, and the default of 2000
        /// applies.
        /// </summary>
        protected int maximumChangesNumber()
        {
            if (!Connection.IsActiveAndValid)
                return maxChanges;
            int retVal = Connection.ActiveConnection.MaxChanges;
            if (retVal < 0)
                retVal = maxChanges;
            return retVal;
        }

        /// <summary>
        /// Counts changes not yet sent plus changes sent that came back with errors, treating a
        /// missing collection as zero.
        /// </summary>
        protected virtual int currentChangesNumber()
        {
            if (!Connection.IsActiveAndValid)
                return 0;
            var nonSync = Connection.ActiveConnection.AllPendingChanges;
            var sentWithErr = Connection.ActiveConnection.AllErrors;
            return (nonSync?.Count ?? 0) + (sentWithErr?.Count ?? 0);
        }

        /// <summary>
        /// Sets the shared warning threshold back to the connection's value, or to 1000 when there
        /// is no valid connection or the value is negative.
        /// </summary>
        internal static void ResetMaxChangesCount()
        {
            warningChangesNumber = Connection.IsActiveAndValid ? Connection.ActiveConnection.WarningChanges : warningChanges;
            if (warningChangesNumber < 0) //not set
                warningChangesNumber = warningChanges;
        }

        internal virtual void Synchronize(object sender, SynchronizedEventArgs e) 
        {
        }

        /// <summary>
        /// Tells a sync listener to drop out when the app is starting or when the sync event
        /// belongs to a connection other than the active one. Other event types never cause this.
        /// </summary>
        public bool OnSyncShouldDie(EventArgs e)
        {
            var se = e as SynchronizedEventArgs;
            if (se != null && (se.IsAppStarting || !Connection.ActiveConnection.Id.Equals(se.ConnectionId)))
                return true;
            return false;
        }

        /// <summary>
        /// True if any kind of sharing (single file, multiple files or text) is on in the app.
        /// </summary>
        protected bool shareEnabled
        {
            get { return App.INSTANCE.FileSharingEnabled || App.INSTANCE.MultipleFileSharingEnabled || App.INSTANCE.TextSharingEnabled; }
        }

        protected string _attachSharedFileIconName = "pasteIcon";

        public string AttachSharedFileIconName
        {
            get { return _attachSharedFileIconName; }
            set { SetProperty(ref _attachSharedFileIconName, value); }
        }

        protected bool _attachSharedFileEnabled;

        public bool AttachSharedFileEnabled
        {
            get { return _attachSharedFileEnabled; }
            set { SetProperty(ref _attachSharedFileEnabled, value); }
        }

        public virtual System.Windows.Input.ICommand AttachSharedFileCommand
        {
            get { return null; }
        }

        #endregion
        #region design mode
        #region Scroll Commands
        protected const string DesignOrderColumnName = "ShowOrder";
        protected const string DesignOrdColumnName = "Ord";
        #endregion

        protected const string ToShowColumnName = "ToShow";
        protected const string ShowColumnName = "Show";
        protected const string CommandTypeColumnName = "CommandType";
        protected const string CommandLinkTypeColumnName = "CommandLinkType";
        protected const string LinkTypeColumnName = "LinkType";
        protected const string CommandNameColumnName = "CommandName";
        protected const string EntityNameColumnName = "EntityName";
        protected const string CurrentLangTitleColumnName = "CurLangTitle";
        protected const string CommandCurrentLangTitleColumnName = "CommandTitleCurLang";
        internal const string dragSourceProperty = "dragSourceProperty";
        internal const string dragDestinationProperty = "dragDestinationProperty";
        internal const string SysPageName = "SysPage";
        internal const string SysPageItemName = "SysPageItem";
        internal const string SysCommandName = "SysCommand";
        internal const string SysMenuName = "SysMenu";
        internal const string SysCmdFromEnt = "SysCmdFromEnt";
        internal const string SysCommand = "SysCommand";

        bool _designModeEnabled = false;

        internal const string DesignModeCommandName = "DesignerMode";

        public virtual bool DesignModeOnly { get { return false; } }

        /// <summary>
        /// Changing the flag swaps the icon of both design-toggle commands between the active and
        /// normal wand, and notifies only on a real change. Reading those getters creates the
        /// commands if they do not exist yet.
        /// </summary>
        public bool DesignModeEnabled
        {
            get { return _designModeEnabled; }
            set
            {
                if (!_designModeEnabled.Equals(value))
                {
                    _designModeEnabled = value;
                    if (designModeCommand!=null)
                        designModeCommand.MenuItemIcon = value ? "magicWandActive" : "magicWand";
                    if (designModeCommandEditMode != null)
                        designModeCommandEditMode.MenuItemIcon = value ? "magicWandActive" : "magicWand";
                    OnPropertyChanged("DesignModeEnabled");
                }
            }
        }

        /// <summary>
        /// Runs the first command of the record list whose type counts as a "new" command, passing
        /// the list's reference record. Other view model types do nothing.
        /// </summary>
        public void RunFirstNewCommand()
        {
            if (this is RecordListViewModel)
            {
                RecordList rl = ((RecordListViewModel)this).RecList;
                if (rl != null)
                {
                    CommandLink cmd = rl.Commands?.FirstOrDefault(c => c?.CmdType.IsNewCommand() ?? false);
                    if (cmd != null)
                        cmd.Execute(rl.Reference);
                }
            }
        }

        internal CommandLink designModeCommand
        {
            get
            {
                if (_designModeCommand == null)
                    _designModeCommand = createDesignModeCommand(false);
                return _designModeCommand;
            }
        }

        internal CommandLink designModeCommandEditMode
        {
            get
            {
                if (_designModeCommandEditMode == null)
                    _designModeCommandEditMode = createDesignModeCommand(true);
                return _designModeCommandEditMode;
            }
        }

        /// <summary>
        /// Two variants are built from this: the normal one is primary and hidden in edit mode, and
        /// the edit-mode one is non-primary and shown only in edit mode. Both start with the
        /// inactive wand icon.
        /// </summary>
        private CommandLink createDesignModeCommand(bool editMode)
        {
            return new CommandLink()
            {
                Name = DesignModeCommandName,
                MenuItemTitle = Translate.getTranslation("design_mode_title", false),
                MenuItemCommand = startDesignModeCommand,
                MenuItemIcon = "magicWand",
                LinkType=CommandLinkType.Command,
                CmdType=CommandType.Search,
                IsPrimary = !editMode,
                ShowInEditMode = editMode ? true : false,
                LinkOrder = 0
            };
        }

        protected CommandLink _designModeCommand = null;
        protected CommandLink _designModeCommandEditMode = null;

        /// <summary>
        /// By default the command does nothing. Overrides supply the real start of design mode, and
        /// both design-toggle links use this command.
        /// </summary>
        internal virtual System.Windows.Input.ICommand startDesignModeCommand
        {
            get
            {
                if (_startDesignModeCommand == null)
                {
                    _startDesignModeCommand = new Xamarin.Forms.Command(() => { });
                }
                return _startDesignModeCommand;
            }

        }

        protected const string CommandLinkOrderColumnName = "ShowOrder";
        protected ICommand _startDesignModeCommand;

        /// <summary>
        /// Design-mode working sets. Items and toolbar entries are kept in lists, commands in
        /// dictionaries keyed by Command. Each holds PageRecords with pending field values until
        /// saveDesignModeChanges writes them or disposeDesignRecords releases them.
        /// </summary>
        protected List<PageRecord> designCurrentItems;
        protected Dictionary<Command, PageRecord> designCurrentCommands;
        protected Dictionary<Command, PageRecord> designNewAddedCommands;
        protected List<PageRecord> designDeletedItems;
        protected List<PageRecord> designDeletedCommands;

        protected List<PageRecord> designCatalogItems;
        protected List<PageRecord> designPageToolbarItems;
        protected List<PageRecord> designDeletedCatalogItems;

        /// <summary>
        /// Commands hidden in the design view. DesignDisabledItem reports membership in this list.
        /// </summary>
        protected List<CommandLink> nonVisbleItems;

        protected virtual void createDesignRecords() { }

        /// <summary>
        /// Saves in a fixed order. Each later group is first filtered through listForSave, so a
        /// record with the same table and key as one already saved in this pass is skipped. Record
        /// lists save every current command, while other views save only those with changed fields.
        /// </summary>
        protected void saveDesignModeChanges()
        {
            removeNotRelevant();

            List<PageRecord> updated = saveChangesForList(designCurrentItems);
            List<PageRecord> currentCommands = listForSave(designCurrentCommands?.Values?.ToList(), updated);
            if (this is RecordListViewModel)
                updated.AddRange(saveChangesForNewAddedList(currentCommands));
            else
                updated.AddRange(saveChangesForList(currentCommands));
            updated.AddRange(saveChangesForNewAddedList(listForSave(designNewAddedCommands?.Values?.ToList(), updated)));
            updated.AddRange(saveChangesForNewAddedList(listForSave(designDeletedItems, updated)));
            updated.AddRange(saveChangesForNewAddedList(listForSave(designDeletedCommands, updated)));
            updated.AddRange(saveChangesForList(listForSave(designPageToolbarItems, updated)));

            if (this is CatalogListViewModel)
            {
                updated.AddRange(saveChangesForList(listForSave(designCatalogItems, updated)));
                updated.AddRange(saveChangesForList(listForSave(designDeletedCatalogItems, updated)));
            }
        }

        /// <summary>
        /// A command added and then deleted in the same session is dropped from every collection,
        /// so neither its addition nor its deletion is saved.
        /// </summary>
        private void removeNotRelevant()
        {
            List<KeyValuePair<Command, PageRecord>> removed = designNewAddedCommands?.Where(p => designDeletedItems?.Contains(p.Value) ?? false)?.ToList();
            if (removed != null && removed.Any())
            {
                foreach (KeyValuePair<Command, PageRecord> x in removed)
                {
                    if (designNewAddedCommands != null && designNewAddedCommands.ContainsKey(x.Key))
                        designNewAddedCommands.Remove(x.Key);
                    if (designCurrentItems != null && designCurrentItems.Contains(x.Value))
                        designCurrentItems.Remove(x.Value);

                    if (designDeletedItems != null && designDeletedItems.Contains(x.Value))
                        designDeletedItems.Remove(x.Value);
                    if (designDeletedCommands != null && designDeletedCommands.Contains(x.Value))
                        designDeletedCommands.Remove(x.Value);
                    if (designPageToolbarItems != null && designPageToolbarItems.Contains(x.Value))
                        designPageToolbarItems.Remove(x.Value);
                }
            }
        }

        /// <summary>
        /// Returns the records not yet saved in this pass. Records match on TableName and primary
        /// key value. A null list gives an empty list.
        /// </summary>
        private List<PageRecord> listForSave(List<PageRecord> origList, List<PageRecord> saved)
        {
            if (origList == null)
                return new List<PageRecord>();
            return origList.Where(c => !saved.Any(i=>i.TableName.Equals(c.TableName) && i.PK.FieldValue.Equals(c.PK.FieldValue) )).ToList();
        }

        /// <summary>
        /// Saves every record in the list whether or not its fields changed, and returns the whole
        /// list so the caller can add it to the saved set.
        /// </summary>
        private List<PageRecord> saveChangesForNewAddedList(List<PageRecord> list)
        {
            if (list != null)
            {
                foreach (PageRecord p in list)
                {
                    p.SaveChanges(true, false, false, false);
                }
            }
            return list;
        }

        /// <summary>
        /// Saves only records whose page fields have changed and returns just those. Unchanged
        /// records stay eligible for the later groups in saveDesignModeChanges.
        /// </summary>
        private List<PageRecord> saveChangesForList(List<PageRecord> list)
        {
            if (list != null)
            {
                List<PageRecord> changed = list.Where(rec => PageViewModel.fieldsChanged(rec.PageFields)).ToList();
                foreach (PageRecord p in changed)
                {
                    p.SaveChanges(true, false, false, false);
                }
                return changed;
            }
            return new List<PageRecord>();
        }

        /// <summary>
        /// Any newly added command counts as a change on its own. The other collections count only
        /// when a record's page fields changed. Catalog lists also check their catalog item lists.
        /// </summary>
        protected virtual bool DesignChangesExist()
        {
            bool retVal = changeExist(designCurrentItems)
                || changeExist(designCurrentCommands?.Values?.ToList())
                || (designNewAddedCommands!=null && designNewAddedCommands.Count>0)
                || changeExist(designDeletedItems)
                || changeExist(designDeletedCommands)
                || changeExist(designPageToolbarItems);
            if (this is CatalogListViewModel)
            {
                retVal = retVal
                    || changeExist(designCatalogItems)
                    || changeExist(designDeletedCatalogItems)
                    ;
            }
            return retVal;
        }

        private bool changeExist(List<PageRecord> list)
        {
            if (list != null)
                return list.Any(rec => PageViewModel.fieldsChanged(rec.PageFields));
            return false;
        }

        /// <summary>
        /// Looks up the command's tracked design record and sets its visibility on it. A command
        /// with no record gets null, and the overload below then leaves it alone.
        /// </summary>
        protected void changeDesignVisibility(CommandLink cmd, bool v)
        {
            if (cmd == null)
                return;
            PageRecord p = getDesignRecordOfCommand(cmd);
            changeDesignVisibility(p,cmd,v);
        }

        protected void changeDesignVisibility(Record rec, CommandLink cmd, bool visible)
        {
            if (cmd != null && rec != null)
            {
                // Writes 1 or 0 to the ToShow column, or to Show if ToShow is not there. This uses
                // the Record overload of getRecordField, which searches Fields.
                Field f = getRecordField(rec, ToShowColumnName, ShowColumnName); 
                if (f != null)
                    f.SetPendingValue(visible ? 1 : 0);
            }
        }


        internal virtual void DesignExchangeItems(object src, object dstn) { }
        internal virtual void DesignDeleteCommand(object obj, bool notifyUpdate = true) { }
        internal virtual void DesignAddCommand(object obj, bool notifyUpdate = true) { }
        protected string floatingMenuDesignPrefix
        {
            get { return " - " + Translate.getTranslation("floating_menu_design_prefix"); }
        }
        protected string topToolbarMenuDesignPrefix
        {
            get { return " - " + Translate.getTranslation("top_toolbar_menu_design_prefix"); }
        }
        protected string pageScrollbarMenuDesignPrefix
        {
            get { return " - " + Translate.getTranslation("page_scrollbar_menu_design_prefix"); }
        }
        protected string dotsMenuMenuDesignPrefix
        {
            get { return " - " + Translate.getTranslation("dots_menu_design_prefix"); }
        }
        protected string swipeMenuDesignPrefix
        {
            get { return " - " + Translate.getTranslation("swipe_menu_design_prefix"); }
        }
        protected string itemMenuDesignPrefix
        {
            get { return " - " + Translate.getTranslation("item_menu_design_prefix"); }
        }


        /// <summary>
        /// Only in design mode, and never for StartFunction or PageHeader links. Otherwise it opens
        /// the design menu for the command's link type.
        /// </summary>
        public virtual async Task DesignShowMenuForCommand(CommandLink cmd)
        {
            if (cmd == null || !DesignModeEnabled)
                return;

            if (cmd.LinkType != CommandLinkType.StartFunction && cmd.LinkType != CommandLinkType.PageHeader)
                await DesignShowMenuOfType(cmd.LinkType);

        }

        internal virtual async Task DesignShowMenuOfType(CommandLinkType type)
        {
        }

        internal virtual async Task DesignAddCommandOfType(CommandLinkType type) { }

        System.Windows.Input.ICommand designOkCommand;

        public System.Windows.Input.ICommand DesignOkCommand
        {
            get
            {
                // The OK and Cancel commands are built once. Both end design editing, OK with
                // saving and Cancel without.
                if (designOkCommand == null)
                    designOkCommand = new Xamarin.Forms.Command(async () => { await stopDesignEdit(true); });
                return designOkCommand;
            }
        }

        System.Windows.Input.ICommand designCancelCommand;

        public System.Windows.Input.ICommand DesignCancelCommand
        {
            get
            {
                if (designCancelCommand == null)
                    designCancelCommand = new Xamarin.Forms.Command(async () => { await stopDesignEdit(false); });
                return designCancelCommand;
            }
        }

        internal bool DisableDesignCommands { get { return myEntity?.DisableDesignGestures ?? false; } }

        /// <summary>
        /// A negative index or no design items does nothing, and unsaved design changes block the
        /// dialog. The record is kept from disposal while its edit dialog is open. The method then
        /// waits up to two 300 ms pauses for this view model to be current again. A true result
        /// triggers a sync and a reset of the design items if the model is still alive. Exceptions
        /// are logged and not rethrown.
        /// </summary>
        internal async Task OpenSettingsForDesignItem(int index)
        {
            try
            {
                if (index < 0 || designCurrentItems == null)
                    return;
                if (DesignChangesExist())
                {
                    await App.INSTANCE.ShowErrorAndWait("design_save_changes_message");
                    return;
                }
                PageRecord rec = designCurrentItems[index];
                DesignPage dp = new DesignPage(rec.PageName, CommandType.Edit, null, rec)
                {
                    EditModeOnly=true
                };
                rec.DoNotDispose = true;
                dp.Rec.DesignUpdatePageFields(rec.PageFields);
                object o = await dp.Present();
                if (App.INSTANCE.CurrentViewModel != this)
                {
                    await Task.Delay(300);
                }
                if (App.INSTANCE.CurrentViewModel != this)
                {
                    await Task.Delay(300);
                }
                rec.DoNotDispose = false;
                if (o is bool && ((bool)o))
                {
                    await Sync.Synchronize(false);
                    if (!IsDisposed)
                        resetDesignItemsAfterChange(true);
                }
            }
            catch (Exception e)
            {
                Logger.AddErrorToLog(e);
            }
        }

        /// <summary>
        /// Name of the entity shown by this view model. A menu without a name uses the target
        /// entity of its parent command. A record list uses its list name and a page uses its
        /// entity name. Anything else gives null.
        /// </summary>
        private string ViewModelEntity()
        {
            if (this is MenuViewModel)
            {
                MenuViewModel mvm = (MenuViewModel)this;
                return (String.IsNullOrEmpty(mvm.Name) ? 
                    (new Command(mvm.ParentCommandName))?.TargetEntityName :
                    mvm.Name);
            }
            if (this is RecordListViewModel)
                return (((RecordListViewModel)this).RecList?.Name);
            if (this is PageViewModel)
                return (((PageViewModel)this).Entity?.Name);
            return null;
        }

        /// <summary>
        /// Entity commands are looked up in the SysCmdFromEnt page by a name:entity:link-type key
        /// and opened in edit-only mode. Other commands are looked up by name alone in SysCommand.
        /// Unsaved design changes block both.
        /// </summary>
        internal virtual async Task OpenSettingsForDesignCommand(CommandLink cmd,bool entcommand)
        {
            if (cmd != null)
            {
                if (DesignChangesExist())
                {
                    await App.INSTANCE.ShowErrorAndWait("design_save_changes_message");
                    return;
                }
                PageRecord pr;
                if (entcommand)
                {
                    string entName = ViewModelEntity();
                    if (string.IsNullOrEmpty(entName))
                        return;
                    Page p = new Page(SysCmdFromEnt, CommandType.DeleteWithoutParent, null, null);
                    pr = new PageRecord(p);
                    pr.PK.PendingValue = cmd.Name + ":" + entName + ":" + ((int)cmd.LinkType);
                }
                else
                {
                    Page p = new Page(SysCommand, CommandType.DeleteWithoutParent, null, null);
                    pr = new PageRecord(p);
                    pr.PK.PendingValue = cmd.Name;
                }
                pr.Refresh(false);
                pr.DoNotDispose = true;
                DesignPage dp = new DesignPage(pr.PageName,CommandType.Edit,null,pr);
                dp.EditModeOnly = entcommand;
                object o = await dp.Present();
                await Task.Delay(300);
                pr.DoNotDispose = false;
                if (pr != null)
                    pr.Dispose();
                if (o is bool && ((bool)o))
                {
                    await Sync.Synchronize(false);
                    if (!IsDisposed)
                        resetDesignItemsAfterChange(true);
                }
            }
        }

        /// <summary>
        /// Shows the system command list with hidden commands included and waits for it to return a
        /// command name. The row whose return-value field matches the name supplies the
        /// current-language title. A new CommandLink for that name is returned, or null if nothing
        /// was chosen.
        /// </summary>
        internal virtual async Task<CommandLink> DesignChooseNewCommandOfType(CommandLinkType? type = null)
        {
            CommandLink retVal = null;
            Command cmd = new Command("ListSysCommands",true);
            Command.RetrieveNotVisibleCommandsDesignMode = true;
            RecordList retVal1 = cmd.CreateNewEntity(null) as RecordList;
            if (retVal1 != null)
            {
                Command.RetrieveNotVisibleCommandsDesignMode = false;
                retVal1.DisableDesignGestures=true;
                retVal1.DoNotDispose = true;
                retVal1.HasReturnTask = true;
                object obj = await retVal1.Present();
                var name = obj as string;
                if (!string.IsNullOrEmpty(name))
                {
                    ListRecord r = retVal1?.Items?.FirstOrDefault(l=>l!= null && l.ListFields!=null && l.ListFields.Any(f=> f?.IsReturnValue==true && name.Equals(f.FieldValue)));
                    string title = (r?.ListFields?.FirstOrDefault(f => CommandCurrentLangTitleColumnName.Equals(f?.ColumnName)))?.ToString();
                    retVal1.DoNotDispose = false;
                    retVal1.Dispose();
                    retVal1.DisableDesignGestures=false;
                    CommandLink cl = new CommandLink(name);
                    if (type.HasValue && type.HasValue)
                        cl.LinkType = type.Value;
                    if (cl != null && !string.IsNullOrEmpty(title) && !title.Equals(cl.Title))
                        cl.Title = title;
                    retVal = cl;
                }
            }
            return retVal;
        }

        protected virtual void resetDesignItemsAfterChange(bool resetRecord)
        {
        }

        /// <summary>
        /// Asks only when leaving without saving while changes exist. It returns true if the dialog
        /// gives null or false, and false in every other case, including when no question was
        /// asked.
        /// </summary>
        protected async Task<bool> warnIfChangesExist(bool saveChanges)
        {
            if (!saveChanges && DesignChangesExist())
            {
                object o = await new ManualButtonsPopupDialogModel(TranslateExtensions.translateDictKey("cancel_changes_question"), true, OkCancelMode.OkCancelYesNo).Present();
                if (o == null || (o is bool && !((bool)o)))
                {
                    return true;
                }
            }
            return false;
        }

        protected virtual async Task stopDesignEdit(bool saveChanges)
        {
        }

        internal Field CurrentDropTarget
        {
            get;
            set;
        }

        /// <summary>
        /// Maps a link type to the translated label suffix for its menu area. Every gesture type
        /// shares the swipe suffix, and types not listed get no suffix.
        /// </summary>
        protected string menuSuffixForType(CommandLinkType type)
        {
            switch (type)
            {
                case CommandLinkType.OnSwipeDelete:
                case CommandLinkType.OnSwipeEdit:
                case CommandLinkType.OnSwipeGestureLeft:
                case CommandLinkType.OnSwipeGestureRight:
                case CommandLinkType.DoubleTap:
                case CommandLinkType.LongPress:
                    return swipeMenuDesignPrefix;
                case CommandLinkType.Command:
                    return topToolbarMenuDesignPrefix;
                case CommandLinkType.Footer:
                    return pageScrollbarMenuDesignPrefix;
                case CommandLinkType.Special:
                    return floatingMenuDesignPrefix;
                case CommandLinkType.ItemRibbon:
                    return itemMenuDesignPrefix;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only command records already tracked in designCurrentCommands are found. Untracked
        /// commands give null and nothing is created here.
        /// </summary>
        protected PageRecord getDesignRecordOfCommand(CommandLink cmd)
        {
            if (cmd == null)
                return null;
            if (designCurrentCommands != null && designCurrentCommands.ContainsKey(cmd))
                return designCurrentCommands[cmd];
            return null;
        }

        protected bool isNewAddedCommand(CommandLink cmd)
        {
            if (cmd == null)
                return false;
            return designNewAddedCommands?.ContainsKey(cmd) ?? false;
        }

        /// <summary>
        /// Builds the command's design record if none is given, sets it to hidden, adds it once to
        /// the deleted list, and then removes any record with the same key from the lists of
        /// current and added items. A record that cannot be built is logged and ignored.
        /// </summary>
        protected void addToDeletedCommands(Command cmd, PageRecord rec = null, string pageName = null)
        {
            if (designDeletedCommands == null)
                designDeletedCommands = new List<PageRecord>();
            if (designCurrentCommands == null)
                designCurrentCommands = new Dictionary<Command, PageRecord>();
            if (rec == null)
                rec = createDesignCommandRecord(cmd, pageName);
            if (rec == null)
            {
                Logger.AddMessageToLog("addToDeletedCommands: Trying to add to command: "+cmd.Name+", but couldn't create record for it");
                return;
            }
            changeDesignVisibility(rec, cmd as CommandLink, false);
            if (!designDeletedCommands.Contains(rec))
                designDeletedCommands.Add(rec);
            removeFromOtherChanges(rec.PK?.FieldValue?.ToString(), true);
        }

        /// <summary>
        /// Keeps one command key from being both deleted and kept. A deletion removes the key from
        /// every current, added, catalog and toolbar collection. A restore removes it from both
        /// deleted lists.
        /// </summary>
        private void removeFromOtherChanges(string pk, bool deleted)
        {
            if (string.IsNullOrEmpty(pk))
                return;
            if (deleted)
            {
                removePKFromList(designCurrentItems, pk);
                removePKFromDictionary(designCurrentCommands, pk);
                removePKFromDictionary(designNewAddedCommands, pk);
                removePKFromList(designCatalogItems, pk);
                removePKFromList(designPageToolbarItems, pk);
                removePKFromList(designDeletedCatalogItems, pk);
            }
            else
            {
                removePKFromList(designDeletedCommands, pk);
                removePKFromList(designDeletedItems, pk);
            }
        }

        private void removePKFromList(List<PageRecord> list, string pk)
        {
            if (list == null || string.IsNullOrEmpty(pk))
                return;
            List<PageRecord> candidates = list.Where(r => pk.Equals(r?.PK?.FieldValue?.ToString())).ToList();
            if (candidates != null)
            {
                foreach (PageRecord c in candidates)
                {
                    list.Remove(c);
                }
            }
        }

        private void removePKFromDictionary(Dictionary<Command, PageRecord> dict, string pk)
        {
            if (dict == null || string.IsNullOrEmpty(pk))
                return;
            // Finds matching records through the values and then removes each entry by looking up
            // the first key that maps to that record.
            List<PageRecord> candidates = dict.Values.Where(r => pk.Equals(r?.PK?.FieldValue?.ToString())).ToList();
            if (candidates != null)
            {
                foreach (PageRecord c in candidates)
                {
                    Command key = dict?.FirstOrDefault(x => x.Value == c).Key;
                    dict.Remove(key);
                }
            }
        }

        /// <summary>
        /// Reverses a deletion: the record leaves the deleted list and is tracked again under this
        /// command, unless that record is already a value there.
        /// </summary>
        protected void removeFromDeleted(Command cmd, PageRecord rec = null, string pageName = null)
        {
            if (designCurrentCommands == null)
                designCurrentCommands = new Dictionary<Command, PageRecord>();
            if (designNewAddedCommands == null)
                designNewAddedCommands = new Dictionary<Command, PageRecord>();
            if (designDeletedCommands == null)
                designDeletedCommands = new List<PageRecord>();
            if (rec == null)
                rec = createDesignCommandRecord(cmd, pageName);
            if (rec != null && designDeletedCommands.Contains(rec))
                designDeletedCommands.Remove(rec);
            if (rec != null
                && !designCurrentCommands.Values.Contains(rec))
                designCurrentCommands[cmd] = rec;
        }

        /// <summary>
        /// Always builds a new visible record and replaces any entry already tracked for the
        /// command. With isNewAdded it also goes in the new-added dictionary, so DesignChangesExist
        /// reports a change.
        /// </summary>
        protected void addDesignCommandRecord(Command cmd, CommandLinkType type, string pageName, bool isNewAdded=false)
        {
            if (cmd == null)
                return;
            if (designCurrentCommands == null)
                designCurrentCommands = new Dictionary<Command, PageRecord>();
            if (designNewAddedCommands == null)
                designNewAddedCommands = new Dictionary<Command, PageRecord>();
            PageRecord r = createDesignCommandRecord(cmd, pageName);
            designCurrentCommands[cmd] = r;
            if (isNewAdded)
                designNewAddedCommands[cmd] = r;
        }

        /// <summary>
        /// Looks for a field named name, and if none is found, for name1. Two overloads exist: this
        /// one searches Fields, and the PageRecord one searches PageFields. The compiler picks one
        /// by the argument's declared type.
        /// </summary>
        protected Field getRecordField(Record rec, string name, string name1 = null)
        {
            if (rec == null || string.IsNullOrEmpty(name) || rec.Fields == null)
                return null;
            Field retVal = null;
            if (!string.IsNullOrEmpty(name))
                retVal = rec.Fields.FirstOrDefault(f=>f != null && name.Equals(f.ColumnName));
            if (retVal == null && !string.IsNullOrEmpty(name1))
                retVal = rec.Fields.FirstOrDefault(f => f != null && name1.Equals(f.ColumnName));
            return retVal;
        }

        protected Field getRecordField(PageRecord rec, string name, string name1 = null)
        {
            if (rec == null || string.IsNullOrEmpty(name) || rec.PageFields == null)
                return null;
            Field retVal = null;

            if (!string.IsNullOrEmpty(name))
                retVal = rec.PageFields.FirstOrDefault(f => f != null && name.Equals(f.ColumnName));
            if (retVal == null && !string.IsNullOrEmpty(name1))
                retVal = rec.PageFields.FirstOrDefault(f => f != null && name1.Equals(f.ColumnName));
            return retVal;
        }

        /// <summary>
        /// An int argument picks this overload, and the value is stored as a long. Other values go
        /// through the object overload unchanged.
        /// </summary>
        protected void setFieldPendingValue(PageRecord p, string columnName, int value, string columnName1=null)
        {
            Field f = getRecordField(p, columnName, columnName1);
            if (f != null)
                f.SetPendingValue((long)value);
        }

        protected void setFieldPendingValue(PageRecord p, string columnName, object value, string columnName1 = null)
        {
            Field f = getRecordField(p, columnName, columnName1);
            if (f != null)
                f.SetPendingValue(value);
        }

        /// <summary>
        /// Creates and tracks the command's design record if it is missing, then copies the
        /// command's current LinkOrder into the ShowOrder column.
        /// </summary>
        protected void updateRecordCommandOrder(CommandLink cmd, string pageName)
        {
            if (cmd == null || string.IsNullOrEmpty(pageName))
                return;
            PageRecord rec = getDesignRecordOfCommand(cmd);
            if (rec == null)
            {
                addDesignCommandRecord(cmd, cmd.LinkType, pageName);
                rec = getDesignRecordOfCommand(cmd);
            }
            setFieldPendingValue(rec, DesignOrderColumnName, cmd.LinkOrder);
        }

        protected void updatePropertyCommandRecord(CommandLink cmd, string pageName, string propertyName, object value, string propertyName1=null)
        {
            if (cmd == null || string.IsNullOrEmpty(pageName) || string.IsNullOrEmpty(propertyName))
                return;
            PageRecord rec = getDesignRecordOfCommand(cmd);
            if (rec == null)
            {
                addDesignCommandRecord(cmd, cmd.LinkType, pageName);
                rec = getDesignRecordOfCommand(cmd);
            }
            setFieldPendingValue(rec, propertyName, value, propertyName1);
        }

        protected PageRecord createDesignCommandRecord(Command cmd, string pageName, bool setVisible=true)
        {
            if (cmd == null)
                return null;

            // The parent SysPage record is keyed by the page name and loaded first, because it
            // becomes the parent of the SysCmdFromEnt page. The command record's foreign key is
            // the command name.
            PageRecord pr = new PageRecord(new Page(SysPageName, false, null));
            pr.PK.PendingValue = pageName;
            pr.Refresh(false);

            PageRecord rec = new PageRecord(new Page(SysCmdFromEnt, CommandType.NoProcedure,null,pr));
            rec.FK.PendingValue = cmd.Name;
            // The key is command name, page name and link type number joined by colons. Commands
            // that are not CommandLink use the ItemRibbon type. removeFromOtherChanges matches
            // records by this key.
            rec.PK.PendingValue = cmd.Name + ":" + pageName + ":" + ((cmd is CommandLink) ? ((int)((CommandLink)cmd).LinkType) : ((int)CommandLinkType.ItemRibbon));
            rec.Refresh(false);
            if(setVisible)
                changeDesignVisibility(rec, cmd as CommandLink, true);
            return rec;
        }


        internal virtual void DesignExchangeCommands(Command source, Command dst) { }
        internal virtual void DesignAddCommand(Command source, CommandLinkType type,Command NextCommand = null) { }
        internal virtual List<CommandLink> DesignAvailableScrollCommands(Record r = null) { return null; }

        /// <summary>
        /// Returns at once. After 200 ms on a background task, func runs on the main thread. The
        /// Command overload below does the same with typed arguments.
        /// </summary>
        internal static void RunAfterDelay(Action<object, object> func, object source, object destination)
        {
            Task.Run(async () =>
            {
                await Task.Delay(200);
                Device.BeginInvokeOnMainThread(() => func(source, destination));
            });
        }

        internal static void RunAfterDelay(Action<Command, Command> func, Command source, Command destination)
        {
            Task.Run(async () =>
            {
                await Task.Delay(200);
                Device.BeginInvokeOnMainThread(() => func(source, destination));
            });
        }

        public List<CommandLink> PageToolbarCommands
        {
            get;
            internal set;
        }

        internal virtual void RefreshToolbarCommands()
        {
        }

        /// <summary>
        /// Pads the list with filler tiles up to a full line. If maxItemsInLine were 4, a list of 6
        /// gets 2 fillers to reach 8. With checkCount, lists shorter than one line are left as they
        /// are, and exact multiples never change.
        /// </summary>
        protected void addEmptyCommands(List<CommandLink> list, bool checkCount = true)
        {
            if (list == null || (checkCount && list.Count < PageToolbar.maxItemsInLine))
                return;
            int count = list.Count % PageToolbar.maxItemsInLine;
            if (count == 0)
                return;
            while (count < PageToolbar.maxItemsInLine)
            {
                CommandLink empty = CreateEmptyCommand();
                list.Add(empty);
                count++;
            }
        }

        /// <summary>
        /// The filler tile is recognized only by this exact title, which isEmptyCommand checks.
        /// Tapping it shows an error saying no command is set for the tile, and it sorts last.
        /// </summary>
        internal static CommandLink CreateEmptyCommand()
        {
            return new CommandLink()
            {
                MenuItemTitle = "\u200F",
                Icon = null,
                MenuItemIcon = null,
                MenuItemCommand = new Xamarin.Forms.Command(() =>
                {
                    App.INSTANCE.ShowError(Translate.getTranslation("no_command_for_tile_label"), true, "message_title", true, false);
                }),
                MenuItemCommandParameter = null,
                LinkOrder = MaxOrderNumber,
                IsExpandable = true
            };
        }

        internal static bool isEmptyCommand(Command cmd)
        {
            return cmd != null && "\u200F".Equals(cmd.MenuItemTitle);
        }

        protected void removeEmptyPageToolbars()
        {
            if (PageToolbarCommands == null)
                return;
            PageToolbarCommands.RemoveAll(cmd => isEmptyCommand(cmd));
        }

        /// <summary>
        /// Returns one page of num commands. With no name given it is the first page. Otherwise it
        /// is the page holding the named command, which is also set bold. For example, num 4 and
        /// the command at index 6 give page 1, which is indices 4 to 7. An unknown name gives an
        /// empty list.
        /// </summary>
        internal List<CommandLink> GetLimitedPageToolbarCommands(int num, string cmdName)
        {
            if (num <= 0)
                return new List<CommandLink>();
            if (string.IsNullOrEmpty(cmdName))
                return PageToolbarCommands.Take(num).ToList();
            CommandLink cmd = PageToolbarCommands.FirstOrDefault(c => c != null && cmdName.Equals(c.Name));
            if (cmd != null)
            {
                setCheckedCommand(PageToolbarCommands, cmd);
                int page = PageToolbarCommands.IndexOf(cmd) / num;
                return PageToolbarCommands.Skip(page * num).Take(num).ToList();
            }
            return new List<CommandLink>();
        }

        /// <summary>
        /// Clears bold on every command and then sets it on the selected one only, so at most one
        /// command is shown as checked.
        /// </summary>
        protected virtual void setCheckedCommand(List<CommandLink> commands, object command)
        {
            if (commands != null)
            {
                foreach (CommandLink c in commands)
                {
                    if (c.IsBold)
                        c.IsBold = false;
                }
                CommandLink selected = command as CommandLink;
                if (selected != null && !selected.IsBold)
                    selected.IsBold = true;
            }
        }

        internal virtual bool DesignDisabledItem(Command cmd)
        {
            if (cmd == null)
                return false;
            return nonVisbleItems != null && nonVisbleItems.Contains<Command>(cmd);
        }

        /// <summary>
        /// Disposes every record in each design collection and then sets all of them to null, so a
        /// new design session starts from createDesignRecords.
        /// </summary>
        protected virtual void disposeDesignRecords()
        {
            if (designCurrentItems != null)
                foreach (PageRecord p in designCurrentItems)
                    p.Dispose();
            if (designDeletedItems != null)
                foreach (PageRecord p in designDeletedItems)
                    p.Dispose();
            if (designCatalogItems != null)
                foreach (PageRecord p in designCatalogItems)
                    p.Dispose();
            if (designDeletedCatalogItems != null)
                foreach (PageRecord p in designDeletedCatalogItems)
                    p.Dispose();
            if (designPageToolbarItems != null)
                foreach (PageRecord p in designPageToolbarItems)
                    p.Dispose();
            if (designDeletedCommands != null)
                foreach (PageRecord p in designDeletedCommands)
                    p.Dispose();
            if (designCurrentCommands != null)
                foreach (PageRecord p in designCurrentCommands.Values)
                    p.Dispose();
            if (designNewAddedCommands != null)
                foreach (PageRecord p in designNewAddedCommands.Values)
                    p.Dispose();
            designPageToolbarItems = null;
            designDeletedCommands = null;
            designCurrentItems = null;
            designDeletedItems = null;
            designCatalogItems = null;
            designDeletedCatalogItems = null;
            designCurrentCommands = null;
            designNewAddedCommands = null;
        }

        #endregion

        /// <summary>
        /// Runs the entity's first "new"-type command on the current record found from the subclass
        /// type.
        /// </summary>
        public void ExecuteAddCommand()
        {
            CommandLink newCommand = myEntity.Commands.FirstOrDefault(c => c?.CmdType.IsNewCommand() ?? false);
            if (newCommand != null)
                newCommand.Execute(currentRecord);
        }
    }
}
