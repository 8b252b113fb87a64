/*
 * Lets the user edit many list records inline, commit them together, and recover unsaved edits
 * after a crash. It also counts changes not yet synced against a maximum. On the first appearance
 * it checks that limit, starts a loop that writes a snapshot of pending field edits to the
 * CatalogAutoSave table every three seconds, and reapplies any restored values. stopEdit waits for
 * field tasks to finish, then saveChanges validates and writes all changed records in one
 * transaction. After that it may sync, navigates back and runs the list's next command. After a
 * crash, ContinuePreviousCatalog reads the saved rows, opens the catalog again through its
 * command, and passes the values to the new instance through the static ItemsToRestore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using PriraLix.MobileErp.Models;
using System.Threading;
using PriraLix.MobileErp.Models.DataModel;

namespace PriraLix.MobileErp {
    public class CatalogListViewModel : RecordListViewModel {

        /// <summary>
        /// Cache for maxAllowedChanges; zero or less means the maximum has not been loaded yet.
        /// </summary>
        int _maxAllowedChanges = 0;
        /// <summary>
        /// Holds -1 until the first currentChangesNumber call stores the base change count as the
        /// baseline.
        /// </summary>
        int startWithChangesNumber { get; set; } = -1;
        /// <summary>
        /// Limits the work in OnAppearing to the first appearance of this instance.
        /// </summary>
        bool firstCheck = true;
        public bool IsAutoCatalogSearch { get; private set; } = false;
        public bool NoMoreChangesAllowed { get; private set; } = false;
        /// <summary>
        /// Set by UpdateItemChangeTime; the autoSave loop writes a snapshot only when this is later
        /// than lastAutoUpdate.
        /// </summary>
        DateTime lastItemUpdateTime = DateTime.MinValue;
        public bool ShouldWarnOnChanges { get; private set; }
        /// <summary>
        /// Starts at construction time, so only an edit made after the view model was created
        /// triggers the first auto-save.
        /// </summary>
        DateTime lastAutoUpdate = DateTime.UtcNow;
        public CatalogListViewModel() {
            HasTitleOnToolbar = true;
            HasFavoriteMenu = false;
            HasBackButton = false;
        }

        /// <summary>
        /// Sets table mode from the stored preference and reads IsAutoCatalogSearch from the
        /// argument only when it is a RecordList; any other argument gives false.
        /// </summary>
        public override void Init(object args) {
            base.Init(args);
            IsTableMode = getTableModePreference();
            if (IsTableMode) {
                SwitchTableMode(true, true);
            }
            IsAutoCatalogSearch = (args is RecordList) ? (args as RecordList).IsAutoCatalogSearch : false;
        }
        /// <summary>
        /// On the first appearance, a background task waits 1500 ms and then checks the change
        /// limit. If the check fails, further changes are blocked and the view navigates back;
        /// otherwise the baseline count is stored and warnings are enabled. The auto-save loop
        /// starts in both cases, and pending restore values are applied in a second task that runs
        /// at the same time.
        /// </summary>
        public override void OnAppearing() {
            base.OnAppearing();
            if (firstCheck) {
                _ = Task.Run(async () => {
                    await Task.Delay(1500);    // hasMaxNonSyncChanges() has no meaning on first appearing of the catalog view
                    if (!await CheckMaxNonSyncChanges()) {
                        NoMoreChangesAllowed = true;
                        App.INSTANCE.NavigateBack();
                    } else {
                        startWithChangesNumber = currentChangesNumber();
                        ShouldWarnOnChanges = true;
                    }
                    StartAutoSaveSession();
                });
                if (ItemsToRestore != null) {
                    _ = Task.Run(async () => {
                        await restoreItems();
                    });
                }
            }
            // Cleared right away rather than inside the background task, so a quick second
            // appearance cannot start a second auto-save loop.
            firstCheck = false;
        }

        internal async Task CheckMaxChangesAndWarn() {
            await CheckMaxNonSyncChanges();
        }

        /// <summary>
        /// Loads the maximum lazily; if maximumChangesNumber returns zero or less, it is queried
        /// again on every read.
        /// </summary>
        int maxAllowedChanges { get
            {
                if (_maxAllowedChanges <= 0) {
                    return _maxAllowedChanges = maximumChangesNumber();
                } else
                    return _maxAllowedChanges;
            } }

        /// <summary>
        /// The first call only stores and returns the base count. Later calls add the edits pending
        /// in the catalog. For example, a baseline of 10 with 4 pending gives 14, and with a
        /// maximum of 12 NoMoreChangesAllowed becomes true. This method never resets the flag to
        /// false.
        /// </summary>
        protected override int currentChangesNumber() {
            if (startWithChangesNumber < 0) {
                startWithChangesNumber = base.currentChangesNumber();
                return startWithChangesNumber;
            }
            int changesToCome = calculatePendingChanges();
            int res = startWithChangesNumber + changesToCome;
            if (res > maxAllowedChanges) {
                NoMoreChangesAllowed = true;
            }
            return res;
        }

        /// <summary>
        /// Counts only records that have edit fields and a positive CatalogChanges value. Each such
        /// record adds its change count plus its IncludeAlways fields from both Fields and
        /// CatalogEditFields. For example, 2 changes, one IncludeAlways field and one IncludeAlways
        /// edit field add 4; an unchanged record adds 0.
        /// </summary>
        private int calculatePendingChanges() {
            if (Items == null)
                return 0;
            int calc = 0;
            foreach (ListRecord r in Items) {
                if (r.CatalogEditFields != null) {
                    int currDif = r.CatalogChanges();
                    if (currDif > 0) {
                        calc += currDif;
                        // add each checked includeAlways
                        calc += r.Fields.Count(f => f.IncludeAlways) + r.CatalogEditFields.Count(f => f.IncludeAlways);
                    }
                }
            }
            return calc;
        }

        /// <summary>
        /// The commands are created on first access and cached; OnDisappearing clears the caches so
        /// fresh commands are built on the next access.
        /// </summary>
        ICommand _editOkCommand;
        public ICommand EditOkCommand { get {
                return _editOkCommand ?? (_editOkCommand = new Xamarin.Forms.Command(
                    async () => await stopEdit(true)
                ));
            } }

        ICommand _editCancelCommand;
        public ICommand EditCancelCommand { get {
                return _editCancelCommand ?? (_editCancelCommand = new Xamarin.Forms.Command(
                    async () => await stopEdit(false)
                ));
            } }
        ICommand _itemTappedCommand;
        public override ICommand ItemTappedCmd {
            get {
                return _itemTappedCommand ?? (_itemTappedCommand = new Command<Field>(async (field) => await fieldTapped(field)));
            }
        }
        /// <summary>
        /// Only PageField taps are handled, and a lookup command takes priority over the date
        /// picker. A non-null date result is passed to the field triggers. If they reject it, the
        /// pending value is cleared, and the field text is refreshed in both cases.
        /// </summary>
        async Task fieldTapped(Field field) {
            if (!(field is PageField pf))
                return;

            if (!string.IsNullOrEmpty(pf.LookupCmd)) {
                await pf.executeLookupCmd();
            }
            else if (pf.Type.IsDate()) {
                if (await pf.executeDateCmd() is Object result) {
                    if (!await pf.RunTriggers(result)) {
                        pf.PendingValue = null;
                    }
                    pf.OnTextUpdated();
                }
            }
        }
        /// <summary>
        /// Polls every 250 ms until no edit field of any item has a task in progress. It then reads
        /// and clears every RunTriggersHadError flag, so the next call starts fresh. It returns
        /// false only when it had to wait at least once and some trigger flagged an error.
        /// </summary>
        internal async Task<bool> AwaitPageFieldAsyncTask() {
            if (Items == null)
                return true;

            bool waited = false;
            while (Items?.Any(lr => lr?.CatalogEditFields?.Any(pf => pf.TaskInProgress) == true) == true) {
                waited = true;
                await Task.Delay(250);      // wait for the PageField task
            }

            // Checked again because Items can become null during the wait.
            if (Items == null)
                return true;

            // catch errors in changes of (self) field (i.e. formulas)
            bool hadErrorInEdit = Items?.Any(lr => lr?.CatalogFillRecord?.RunTriggersHadError == true) == true;
            foreach (ListRecord lr in Items) {
                if (lr?.CatalogFillRecord != null)
                    lr.CatalogFillRecord.RunTriggersHadError = false;
            }

            return !hadErrorInEdit || !waited;
        }
        /// <summary>
        /// Blocks re-entry into stopEdit while a save started by OK is running.
        /// </summary>
        bool isStopping = false;
        internal bool IsStopping {
            get {
                return isStopping;
            }
        }
        /// <summary>
        /// Default cap on the records a macro may process; an item targeting the limitColName
        /// column can override it.
        /// </summary>
        const int maxMacroItems = 20;
        const string limitColName = "Limit";
        /// <summary>
        /// Returns false while another OK stop is running, or when a field task or trigger failed.
        /// It also returns false when the user keeps the editor open or validation fails. Otherwise
        /// it saves the changes when OK, may sync, navigates back and then runs the list's next
        /// command. isStopping is reset on every exit path.
        /// </summary>
        internal async Task<bool> stopEdit(bool isOk, bool navigateBack = true) {
            if (isStopping)
                return false;
            // Only an OK stop marks the view as stopping, so a cancel does not block a later OK.
            isStopping = isOk;
            if (!await AwaitPageFieldAsyncTask()) {
                isStopping = false;
                return false;
            }

            bool changed = wereChanges();
            // When nothing changed locally but the DB search kept edited records from earlier
            // searches, those still count as changes.
            if (!changed && RecList?.ListDBSearch == true && RecList?.DBSearchCatalogChangedItemsPageRecord?.Any() == true) {
                // there are no local changes, but there are changes comming from db search. it's a change.
                changed = true;
            }
            // OK with nothing to save is treated as cancel, so no save, sync or next command
            // happens.
            if (isOk && !changed)
                isOk = false;

            // Cancelling with changes needs confirmation. A null or false answer keeps the editor
            // open. Otherwise the auto-save table is cleared, so the discarded edits are not
            // offered again after a restart.
            if (!isOk && changed) {
                ManualButtonsPopupDialogModel md = new ManualButtonsPopupDialogModel(
                        TranslateExtensions.translateDictKey("cancel_changes_question"), true, OkCancelMode.OkCancelYesNo);
                object answer = md != null ? await md.Present() : false;
                if (answer == null || answer is bool b && b == false) {
                    isStopping = false;
                    return false;
                }
                ClearAutoSaveTable();
            }

            if (isOk) {
                // Saving runs on a background task; a false result, such as a missing mandatory
                // field, keeps the editor open.
                if (!await Task.Run(async () => await saveChanges(navigateBack))) {
                    isStopping = false;
                    return false;
                }
            }
            
            Command c = null;
            Record refRec = null;
            // The next command is built before navigating away, while RecList still holds the
            // reference and local variables.
            if (RecList?.NextCmd?.NextCmd?.Length > 0) {
                c = new Command(RecList?.NextCmd?.NextCmd, false, RecList?.Reference, RecList.LocalVars);
            }
            if (isOk && RecList?.FillPage?.AutoSync == true)
                await Sync.Synchronize(false, false);

            // The next command gets a fresh copy of the reference record with the same page or
            // parent and the same PK, reloaded from storage. It gets null when the reference has
            // no PK value or the reload fails.
            if (c != null) {
                if (RecList?.Reference is PageRecord) {
                    PageRecord pr = RecList.Reference as PageRecord;
                    refRec = new PageRecord(pr.Page);
                }
                else if (RecList?.Reference is ListRecord) {
                    ListRecord lr = RecList.Reference as ListRecord;
                    refRec = new ListRecord(lr.Parent);
                }
                if (RecList?.Reference?.PK?.Value == null) {
                    refRec = null;
                }
                else if (refRec != null) {
                    refRec.ParentRecord = RecList?.Reference?.ParentRecord;
                    if (refRec.PK != null)
                        refRec.PK.Value = RecList?.Reference?.PK?.Value;

                    bool refreshed = (refRec is PageRecord) ? ((PageRecord)refRec).refreshRecord() : refRec.Refresh(false);
                    if (!refreshed)
                        refRec = null;
                }
            }
            // Navigating back happens before the next command runs, so that command starts from
            // the previous page.
            if (navigateBack && App.INSTANCE != null)
                await App.INSTANCE.NavigateBack();

            // The next command runs only after OK. A reloaded reference without Fields skips the
            // command but still returns success.
            if(isOk && c != null) {
                if(refRec != null && refRec.Fields == null) {
                    isStopping = false;
                    return true;
                }
                await c?.Execute(refRec);
            }
            isStopping = false;
            return true;
        }

        /// <summary>
        /// Reads from OriginalItems rather than the filtered Items, so edits hidden by the current
        /// search are included. The result is null when RecList or its list is null.
        /// </summary>
        private IEnumerable<ListRecord> getChangedItems() {
            return (RecList?.OriginalItems)?.Where(rec => rec.WereChanges());
        }
        /// <summary>
        /// Saves the current catalog's changes
        /// </summary>
        /// <param name="willBeClosed">indicates whether the catalog will be closed</param>
        /// <returns>true if callers thread may continue</returns>
        private async Task<bool> saveChanges(bool willBeClosed) {
            // In DB search mode, the records kept from earlier searches are merged in. Duplicates
            // are removed by the PK text of the fill record, keeping the first occurrence.
            IEnumerable<ListRecord> itemsChanged = getChangedItems();

            if(RecList?.ListDBSearch == true) {       // App search mode: find all items that were changed in this page, make sure they are in the original list
                itemsChanged = new List<ListRecord>(itemsChanged);
                IEnumerable<ListRecord> newItems = RecList?.DBSearchCatalogChangedItemsPageRecord?.Select(dictPair => dictPair.Value.Item1);
                ((List<ListRecord>)itemsChanged).AddRange(newItems);
                itemsChanged = itemsChanged.DistinctBy(lr => ((ListRecord)lr).CatalogFillRecord.PK.ToString());
            }

            // An empty set means there is nothing to save, which counts as success.
            if (!itemsChanged?.Any() ?? false)
                return true;

            // Every record is validated before any is written, in NewRecordId order. The first
            // missing mandatory field or failing page trigger shows an error or focuses the record
            // and aborts, so nothing is saved.
            foreach (ListRecord r in itemsChanged.OrderBy(r => r.CatalogFillRecord?.NewRecordId)) {
                PageField mandatoryField = r.CatalogEditFields.FirstOrDefault(f => f.IsMandatory && f.IsEmpty);
                if (mandatoryField != null) {
                    await App.INSTANCE.ShowErrorAndWait(string.Format(TranslateExtensions.translateDictKey("mandatory_field_missing"), mandatoryField?.Title), false);
                    bringToFocus(r, mandatoryField);
                    return false;
                }
                if (!await PageViewModel.runPageTrigger(RecList?.FillPage, r.CatalogFillRecord)) {
                    bringToFocus(r, r.CatalogEditFields.FirstOrDefault());
                    return false;
                }
            }
            // When the catalog is closing, this view model stops handling App.RecordChanged.
            if (willBeClosed) {
                App.RecordChanged -= OnRecordChanged;
            }
            // Records are saved in the same NewRecordId order. The last SaveOneChanges argument is
            // true for every record except the last; with n = 3 the values are true, true, false.
            ListRecord[] ci = itemsChanged.OrderBy(r => r.CatalogFillRecord?.NewRecordId)?.ToArray();
            int n = ci.Length;

            // The saves and the clearing of the auto-save snapshot share one transaction, so a
            // committed save leaves no stale snapshot.
            Connection.ActiveConnection.RunInTransaction(() => {
                for (int i = 0; i < n; i++) {
                    ci[i].CatalogFillRecord.SaveOneChanges(true, false, false, i != n - 1);
                }
                ClearAutoSaveTable();
            });
            Connection.ActiveConnection.ResetErrors();
            Connection.ActiveConnection.ResetPendingChanges();        // reset since the temp key are wrong
            // A single Update notification is raised for the first saved record rather than one
            // per record.
            App.OnRecordChanged(new RecordChangedEventArgs(ci?.FirstOrDefault()?.CatalogFillRecord, CrudOp.Update, true, false));

            // Page actions run only after the commit, awaited one at a time in save order.
            for (int i = 0; i < n; i++) {
                await PageViewModel.runPageAction(RecList?.FillPage, ci[i].CatalogFillRecord);
            }
            
            return true;
        }

        /// <summary>
        /// Marks the record by PK text as the last edited item and asks the list to update its
        /// visible records. On the main thread it then clears the search text, waits 200 ms and
        /// focuses the field.
        /// </summary>
        private void bringToFocus(ListRecord rec, PageField field) {
            LastEditedItem = rec?.PK?.ToString();
            MessagingCenter.Send<RecordListViewModel>(this, UpdateVisibleRecordsMessage);
            Device.BeginInvokeOnMainThread(async () => {
                SearchText = string.Empty;
                await Task.Delay(200);
                field?.SetFocus();
            });
        }

        /// <summary>
        /// In an automatic search catalog, this function opens the search field
        /// </summary>
        internal void DisplayAutoSearch() {
            // Has no effect unless the search view is hidden and the catalog is an
            // automatic-search catalog.
            if(IsSearchVisible == false && IsAutoCatalogSearch) {
                ShowSearchCommand.Execute(null);
            }
        }

        /// <summary>
        /// False when RecList or its original list is null.
        /// </summary>
        internal bool wereChanges() {
            return RecList?.OriginalItems?.Any(lr => lr.WereChanges()) == true;
        }
        /// <summary>
        /// Static so it survives from navigateToLastCatalog to the newly presented catalog;
        /// restoreItems in that instance consumes it and sets it back to null.
        /// </summary>
        static public List<ListRecord> ItemsToRestore { get; private set; }
        #region Overrides of RecordListViewModel
        /// <summary>
        /// On UWP the rebuild runs synchronously. On other platforms it runs on the thread pool
        /// without being awaited, so the caller returns before the rebuild finishes.
        /// </summary>
        protected override void rebuildItems(bool notAsyncSearch = false, List<ListRecord> newItems = null, bool forceAfterRebuildItems = false) {
            if (Device.RuntimePlatform == Device.UWP)
                rebuildFunc(notAsyncSearch, newItems, forceAfterRebuildItems);
            else
                _ = Task.Run(() => rebuildFunc(notAsyncSearch, newItems, forceAfterRebuildItems));
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so afterItemsRebuild runs when a quick rebuild was
        /// called for a non-async search, or whenever it is forced.
        /// </summary>
        private void rebuildFunc(bool notAsyncSearch = false, List<ListRecord> newItems = null, bool forceAfterRebuildItems = false) {
            base.rebuildItems(notAsyncSearch, newItems);
            if (quickRebuildCalled && notAsyncSearch || forceAfterRebuildItems) {
                afterItemsRebuild();
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription per Summarize
        /// field, even if this is called repeatedly for the same record.
        /// </summary>
        public void SignPropChanges(ListRecord rec) {
            if(rec != null) {
                foreach (PageField field in rec.CatalogEditFields.Where(f => f.Summarize)) {
                    field.PropertyChanged -= FieldPropertyChanged;
                    field.PropertyChanged += FieldPropertyChanged;
                }
            }
        }
        /// <summary>
        /// Detaches the handler from every edit field of every original record. Removing a handler
        /// that was never attached has no effect on a .NET event.
        /// </summary>
        internal void UnSignPropChanges() {
            if (RecList?.OriginalItems != null) {
                foreach (ListRecord rec in RecList.OriginalItems) {
                    if (rec?.CatalogEditFields != null) {
                        foreach(PageField field in rec.CatalogEditFields) {
                            field.PropertyChanged -= FieldPropertyChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the totals in the title whenever a summarized field's displayed text changes.
        /// </summary>
        private void FieldPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if(e.PropertyName.Equals(nameof(Field.DisplayText))) {
                LinesCountTitle = getLinesCountTitle();
            }
        }

        /// <summary>
        /// For each summarize column, the position in CatalogEditColumns is used to index each
        /// record's CatalogEditFields. Money and INT values are summed as long and formatted as
        /// Money; FLOAT and REAL are summed as double. Deleted records are skipped. For example,
        /// INT values 3 and 5 in two live records append the column title with total 8.
        /// </summary>
        protected override string getLinesCountTitle(ListRecord currentItem = null) {
            string tit = base.getLinesCountTitle(currentItem);
            if (dbSearchFirstAppear) {
                return tit;
            }
            if (RecList?.CatalogEditColumns == null) {   // this is a list, probably with no columns
                return tit;
            }

            foreach (PageColumn pc in RecList?.CatalogSummarizeColumns()) {
                int i = RecList.CatalogEditColumns.IndexOf(pc);
                if (pc.Type == ColType.Money || pc.Type==ColType.INT) {
                    long? total = Items?.Where(r => r is { IsDeleted:false})?.Select(r=>r?.CatalogEditFields?[i])?.Select(f=>(long)f.DBValue)?.Sum();
                    string catRes = ColTypeExtensions.ToString(ColType.Money, total, pc.Decimal, Translate.NumberFormat, false, true);
                    tit += lineAddText(pc.Title, catRes, !string.IsNullOrEmpty(tit));
                }
                else if (pc.Type == ColType.FLOAT || pc.Type == ColType.REAL) {
                    double? total = Items?.Where(r => r is { IsDeleted:false})?.Select(r=>r?.CatalogEditFields?[i])?.Select(f=>(double)f.DBValue)?.Sum();
                    string catRes = ColTypeExtensions.ToString(ColType.FLOAT, total, pc.Decimal, Translate.NumberFormat, false, true);
                    tit += lineAddText(pc.Title, catRes, !string.IsNullOrEmpty(tit));
                }
            }
            tit = breakLines(tit);
            return tit;
        }
        #endregion

        /// <summary>
        /// Before a new search replaces the items, each changed record is stored with its fill
        /// record, keyed by PK text. A record edited again overwrites its own entry, so each
        /// appears once for stopEdit and saveChanges.
        /// </summary>
        public override async Task DBSearch() {
            if(wereChanges()) {
                foreach(ListRecord lr in getChangedItems()) {
                    RecList.DBSearchCatalogChangedItemsPageRecord[lr.PK.ToString()] = new Tuple<ListRecord, PageRecord>(lr, lr.CatalogFillRecord);
                }
            }
            await base.DBSearch();
        }

        /// <summary>
        /// The back button first closes an open popup, then hides a visible search, and only then
        /// takes the cancel path of stopEdit.
        /// </summary>
        internal async void BackButtonPressed() {
            if(!App.INSTANCE.RemovePopup()) {
                if (IsSearchVisible) {
                    displaySearchView(false);
                }
                else {
                    await stopEdit(false);
                }
            }
        }

        /// <summary>
        /// Detaches the field handlers and drops the cached commands before the base class
        /// disappears.
        /// </summary>
        public override void OnDisappearing() {
            UnSignPropChanges();
            _editCancelCommand = null;
            _editOkCommand = null;
            _itemTappedCommand = null;
            base.OnDisappearing();
        }

        /// <summary>
        /// A Limit item that evaluates above zero replaces the default cap of 20 and is removed
        /// from the constraints. If it evaluates to zero or less, there is no cap and the item
        /// stays among the constraints. When more records are selected than the cap, an error is
        /// shown and false is returned.
        /// </summary>
        internal async Task<object> executeMacro(Record r, List<CommandItem> items) {
            int maxItems = maxMacroItems;
            CommandItem limitCommandItem = items.FirstOrDefault(item => item.ToCol.Equals(limitColName));
            List<CommandItem> constraints;
            if (limitCommandItem != null && (maxItems = Command.parseIntExpr(limitCommandItem, r)) > 0) {
                constraints = items.Where(item => !item.ToCol.Equals(limitColName)).ToList();
            } else
                constraints = items;

            List<ListRecord> lrs = Items?.Where(rec => rec.MultiSelected == MultipleSelection)?.ToList();
            int n = lrs.Count;
            if (maxItems > 0 && n > maxItems) {
                await App.INSTANCE.ShowErrorAndWait(string.Format(TranslateExtensions.translateDictKey("macro_max_items"), maxItems), true);
                return false;
            }
            int k = 1;
            // Progress shows "k of n". The first record that fails to fill stops the macro: the
            // loading view is hidden, the selection is cancelled, and the list scrolls to that
            // record.
            foreach (ListRecord lr in lrs) {
                PopupMenu.ShowLoading(string.Format(TranslateExtensions.translateDictKey("executing_macro"), k++, n));
                PopupMenu.PreventDelayedLoading(true);
                PageRecord pr = lr.CatalogFillRecord;
                if (pr != null) {
                    if (!await pr.fillByConstraints(r, constraints, true)) {
                        PopupMenu.PreventDelayedLoading(false);
                        PopupMenu.HideLoading();
                        CancelMultipleSelection();
                        MarkLastEditedItem(lr);
                        if (App.INSTANCE.CurrentPage is RecordListView rlv)
                            rlv.ScrollToLastEditedItem();
                        return false;
                    }
                }
            }
            PopupMenu.PreventDelayedLoading(false);
            PopupMenu.HideLoading();
            CancelMultipleSelection();
            return true;
        }

        #region design
        /// <summary>
        /// Builds design records: a system page record keyed by the list name, a save page over it,
        /// and one record per edit field of the first item, keyed list name dot column name. For
        /// example, list Orders with field Qty gives "Orders.Qty". Any exception is logged and
        /// turns design mode off.
        /// </summary>
        protected override void createDesignRecords() {
            base.createDesignRecords();
            try {        // typically fails in UWP since the fields were not loaded yet.
                if (Items == null || Items.Count == 0)
                    return;
                designCatalogItems = new List<PageRecord>();
                designDeletedCatalogItems = new List<PageRecord>();
                PageRecord dummyRecord = new PageRecord(new Page(SysPageName));
                dummyRecord.PK.PendingValue = RecList.Name;
                dummyRecord.Refresh(false);

                Page catPage = new Page(SysPageItemName, CommandType.Save, null, dummyRecord);

                designCurrentItems = new List<PageRecord>();
                var flist = Items?.FirstOrDefault()?.CatalogEditFields;
                if (flist == null)
                    return;
                foreach (PageField f in flist) {
                    PageRecord rec = new PageRecord(catPage);
                    rec.PK.PendingValue = (RecList.Name + "." + f.ColumnName);
                    rec.Refresh(false);
                    designCurrentItems.Add(rec);
                }
            }catch (Exception e) {
                Logger.AddErrorToLog(e);
                DesignModeEnabled = false;
            }
        }

        internal void DesignExchangePageItems(PageField source, PageField destination) {
        }

        // Insert the source page item before the destination item
        private void designItemInsertBefore(PageField source, PageField destination) {
            List<PageField> currentFields = Items?.FirstOrDefault()?.CatalogEditFields;
            
            if (source == null || destination == null || currentFields == null || currentFields.Count == 0)
                return;

            int fieldLineNum = destination.ShowOrder;
            bool fieldPos = destination.SameCatalogLine;
        }

        // Called AFTER an item has been moved in a page; we have to insert it into the corresponding PageRecord
        protected void designReorderSourceInPageFields(List<PageField> designListFields, PageField source,
            int srcPosition, int dstPosition) {
            if (designListFields != null && source != null && dstPosition >= 0 &&
                designListFields.Count > dstPosition && designListFields.Contains(source)
                ) {
                designListFields.Remove(source);
                designListFields.Insert(dstPosition, source);
            }
            if (designCatalogItems != null && srcPosition >= 0 && designCatalogItems.Count > srcPosition) {
                PageRecord designRecord = designCatalogItems[srcPosition];
                designCatalogItems.Remove(designRecord);
                designCatalogItems.Insert(dstPosition, designRecord);
            }
        }
        
        internal void DesignInsertPageToNewLine(PageField source, int lineNumber) {
            if (source == null || lineNumber < 0)
                return;

            if (Items == null) {
                return;
            }
            List<PageField> currentFields = Items.FirstOrDefault()?.CatalogEditFields;
        }
        #endregion
        #region auto save

        // we MUST call this AFTER creating the table
        internal static void ClearAutoSaveTable() {
            // Deletes every snapshot row; with no valid active connection it does nothing.
            if(Connection.IsActiveAndValid) {
                Connection.ActiveConnection.ExecuteNonQuery(@"delete from CatalogAutoSave");
            }
        }
        /// <summary>
        /// False when there is no valid active connection; otherwise true when the table has at
        /// least one row.
        /// </summary>
        internal static bool HasAutoSaveValues { get {
                return Connection.IsActiveAndValid && Connection.ActiveConnection.ExecuteQuery("select count(*) from CatalogAutoSave", typeof(int)).Select(res=> (int)res[0]).FirstOrDefault() > 0;
            } }

        internal static async Task ContinuePreviousCatalog() {
            // confirm to continue
            try {

            // Declining to continue leads to a second question. Declining that as well still
            // reopens the catalog, while confirming it discards the snapshot. The finally block
            // clears the table on every path, after any restored values have been read into
            // memory.
            object answer = await new ManualButtonsPopupDialogModel(Translate.getTranslation("continue_catalog_after_crash", false), true, OkCancelMode.OkCancelYesNo).Present();
            if (answer == null || answer is bool b && b == false) {
                object cancelAnswer = await new ManualButtonsPopupDialogModel(TranslateExtensions.translateDictKey("cancel_changes_question"), true, OkCancelMode.OkCancelYesNo).Present();
                if (cancelAnswer == null || cancelAnswer is bool bb && bb == false) {
                    await navigateToLastCatalog();
                } else
                    ClearAutoSaveTable();
            }
            else
                await navigateToLastCatalog();
            }catch (Exception e) {
                Logger.AddErrorToLog(e);
            }finally {
                ClearAutoSaveTable();
            }
        }

        /// <summary>
        /// Called when an item changes, so the next auto-save tick writes a new snapshot.
        /// </summary>
        internal void UpdateItemChangeTime() {
            lastItemUpdateTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Waits 200 ms before restoring. Column pairs come by position from the first change
        /// record's first CatalogAutoChange, whose names updatePKFieldName set. Each change record
        /// is then matched to a list item and its values are applied, and the static list is
        /// cleared afterwards.
        /// </summary>
        private async Task restoreItems() {
            if (ItemsToRestore == null)
                return;

            await Task.Delay(200);

            ChangeRecord cr = ItemsToRestore?.FirstOrDefault() as ChangeRecord;
            CatalogAutoChange cac = cr?.Items?.FirstOrDefault() as CatalogAutoChange;
            IEnumerable<String> listColumnName = cac?.ListColumnName;
            IEnumerable<String> changeNames = cac?.ChangeColumnName;
            List<ColumnNamesPair> colmnsList = new List<ColumnNamesPair>();
            for (int i = 0; i < listColumnName.Count(); i++) {
                colmnsList.Add(new ColumnNamesPair(listColumnName.ElementAt(i), changeNames.ElementAt(i)));
            }

            foreach (ChangeRecord ch in ItemsToRestore.Where(i => i is ChangeRecord)) {
                ListRecord itemToChange = findRelevantItem(ch, colmnsList);
                await designUpdateFieldValues(itemToChange, ch?.Items);
            }
            ItemsToRestore = null;
        }

        // finds the relevant item in the list of items by the ListColumnNames we have in the change
        private ListRecord findRelevantItem(ChangeRecord ch, List<ColumnNamesPair> colmnsList) {
            if (ch == null || colmnsList == null)
                return null;
            int index = colmnsList.Count;
            if (index <= 0) {
                Logger.AddMessageToLog($"Catalog findRelevantItem: index <= 0: {index}");
                return null;
            }
            HashSet<FiledValueToSearch> changeValues = new HashSet<FiledValueToSearch>();
            for(int i = 0; i < index; i++) {
                changeValues.Add(new FiledValueToSearch(colmnsList.ElementAt(i).CatalogName, findPKFromChange(ch, colmnsList.ElementAt(i).ChangeName)));
            }
            return Items.FirstOrDefault(a => a.Fields.Count(f => changeValues.Contains( new FiledValueToSearch(f.ColumnName, f.Value?.ToString()))) == index);
        }

        /// <summary>
        /// Looks in the change's record fields first and then in its change items. It returns an
        /// empty string for missing input, and null when neither source has the column.
        /// </summary>
        private string findPKFromChange(ChangeRecord ch, string changeColumn) {
            if (ch == null || string.IsNullOrEmpty(changeColumn))
                return string.Empty;
            return ch.Rec?.Fields?.FirstOrDefault(a => changeColumn.Equals(a?.ColumnName))?.Value?.ToString() ??
                ch.Items?.FirstOrDefault(a => changeColumn.Equals(a?.ColumnName))?.Value;
        }
        /// <summary>
        /// Sets each edit field that has a matching non-empty change value and refreshes its text;
        /// a null item is ignored.
        /// </summary>
        private async Task designUpdateFieldValues(ListRecord itemToChange, List<Change> items) {
            if (itemToChange != null) {
                foreach (PageField f in itemToChange.CatalogEditFields) {
                    Change c = items?.FirstOrDefault( a => a?.ColumnName?.Equals(f?.ColumnName) == true);
                    if (c != null && !string.IsNullOrEmpty(c.Value)) {
                        await f.SetValue(c.Value);
                        f.OnTextUpdated();
                    }
                }
            }
        }

        /// <summary>
        /// The default struct equality compares both name and value, which is what the HashSet
        /// lookup in findRelevantItem relies on.
        /// </summary>
        struct FiledValueToSearch {
            public string FieldName { get; private set; }
            public string FieldValue { get; private set; }
            public FiledValueToSearch(string fieldName, string fieldValue) : this() {
                FieldName = fieldName;
                FieldValue = fieldValue;
            }
        }
        /// <summary>
        /// Links a catalog column name to the column name stored in the change.
        /// </summary>
        struct ColumnNamesPair {
            public string CatalogName { get; private set; }
            public string ChangeName { get; private set; }
            public ColumnNamesPair(string catalogName, string changeName) : this() {
                CatalogName = catalogName;
                ChangeName = changeName;
            }
        }

        #region saving

        /// <summary>
        /// The loop ends when IsDisposed becomes true.
        /// </summary>
        private void StartAutoSaveSession() {
            Task.Run(() => autoSave(), cancelAutoSave);
        }

        /// <summary>
        /// Milliseconds between checks of the auto-save loop.
        /// </summary>
        const int autoSaveDelay = 3000;
        CancellationToken cancelAutoSave;

        /// <summary>
        /// Every 3 seconds, a snapshot is written when an edit happened since the last one. For
        /// example, an edit at 10.2 s and a wake-up at 12 s save once and set lastAutoUpdate to 12;
        /// the next wake-up saves nothing unless another edit happens.
        /// </summary>
        private async void autoSave() {
            while (!IsDisposed) {
                if (lastAutoUpdate < lastItemUpdateTime) {
                    saveChangesToTable();
                    lastAutoUpdate = DateTime.UtcNow;
                }
                await Task.Delay(autoSaveDelay);
            }
        }

        /// <summary>
        /// Changes are collected first. Inside one transaction all rows are then deleted and the
        /// current set inserted, so the table holds a full snapshot rather than a history.
        /// </summary>
        private void saveChangesToTable() {
            List<CatalogAutoChange> changes = getChanges();
            Connection.ActiveConnection.RunInTransaction(() => {
                ClearAutoSaveTable();
                foreach (CatalogAutoChange c in changes) {
                    insertIntoChange(c);
                }
            });
        }

        /// <summary>
        /// Emits one change per field with a non-null pending value that differs from its stored
        /// value, ordered by NewRecordId. A null pending value makes the condition false, so
        /// untouched fields are skipped. All changes share one device timestamp.
        /// </summary>
        private List<CatalogAutoChange> getChanges() {
            String timestamp = DependencyService.Get<IFileManagement>().DeviceCurrentTime.ToString("yyyy-MM-dd HH:mm:ss");
            var cannotSave = getChangedItems(); // we have to restore the whole catalog, not only for mandatory fields!
            // find the changes form the page fields in the catalog's page records
            var changes = cannotSave?.OrderBy(r => r.CatalogFillRecord?.NewRecordId)
                            ?.SelectMany(r => r?.CatalogFillRecord?.PageFields.Where(f => !f.PendingValue?.Equals(f?.Value) == true),
                                                    (r, f) => createChange(r, f, timestamp))?.ToList();
            return changes;
        }

        /// <summary>
        /// The ref flags from getChange are not used afterwards. An empty FatherKey is filled from
        /// the parent record's PK. The parent command name is stored so the catalog can be
        /// recreated later.
        /// </summary>
        private CatalogAutoChange createChange(ListRecord lr, Field f, string timestamp) {
            PageRecord pr = lr?.CatalogFillRecord;
            bool needUpdate = false;
            bool hide = false;
            Change c = pr?.getChange(f, timestamp, ref needUpdate, ref hide);
            var res = new CatalogAutoChange(c);
            if(string.IsNullOrEmpty(res.FatherKey))
                res.FatherKey = pr?.ParentRecord?.PK?.FieldValue?.ToString();

            res.CommandName = RecList?.ParentCommandName;
            return res;
        }

        /// <summary>
        /// Parameterised insert with fifteen placeholders in column order; Status is stored as int,
        /// and a null change is ignored.
        /// </summary>
        private void insertIntoChange(CatalogAutoChange c) {
            if (c == null)
                return;
            Connection.ActiveConnection.ExecuteNonQuery(@"insert into CatalogAutoSave(
                                                            Status,Message,Timestamp,Value,HasFile,Deleted,TableName,ColumnName,
                                                            FatherKey,PrimaryKey,OrigValue,PageName,HideInLog,IsClientOnly,CommandName)
                                                        values(?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)",
                                             (int)c.Status, c.Message, c.Timestamp, c.Value, c.HasFile, c.Deleted, c.TableName, c.ColumnName,
                                             c.FatherKey, c.PrimaryKey, c.OrigValue, c.PageName, c.HideInLog, c.IsClientOnly, c.CommandName);
        }
        #endregion saving

        // go to last catalog
        private static async Task navigateToLastCatalog() {

            if (!HasAutoSaveValues)
                return;

            var changes = getChangesFromAutoTable();
            if (changes == null)
                return;
            try {
                CatalogAutoChange ch = changes?.FirstOrDefault();
                String catalogName = ch?.TableName;
                PopupMenu.ShowLoading(TranslateExtensions.translateDictKey("please_wait_label"));
                // create the items
                List<ListRecord> items = ChangeList.CreateItemsFromChanges(new RecordList(catalogName), changes);
                if (!String.IsNullOrEmpty(ch?.CommandName)) {
                    Command c = new Command(ch?.CommandName);
                    ChangeRecord firstChange = (items?.FirstOrDefault()) as ChangeRecord;
                    var fatherRec = firstChange?.Rec?.ParentRecord;
                    if (fatherRec == null)
                        fatherRec = firstChange?.Rec;
                    if (fatherRec == null)
                        Logger.AddMessageToLog("navigateToLastCatalog: fatherRec is null, Rec : " + firstChange?.Rec?.PageName);
                    
                    RecordList rl = (fatherRec != null ? c.CreateNewEntity(fatherRec) : null) as RecordList;
                    if (rl != null) {
                        updatePKFieldName(rl, items);
                        ItemsToRestore = items;
                        PopupMenu.HideLoading();
                        await (rl.Present());
                    }
                }
            }
            catch (Exception e) {
                Logger.AddErrorToLog(e);
            }finally {
                ClearAutoSaveTable();
                PopupMenu.HideLoading();
            }
        }

        // we have to replace the names of the columns in the auto table with the column names in the command's FillList
        private static void updatePKFieldName(RecordList rl, List<ListRecord> items) {

            ChangeRecord first = items.FirstOrDefault() as ChangeRecord;
            // Keeps fill items whose ToCol is a list column and whose FromCol appears among the
            // first change record's fields. Select returns deferred queries, so the assigned name
            // sequences are evaluated again on each enumeration.
            var commands = rl.catalogItems.Where(@_ => rl.Columns.Any(c => c.Name.Equals(@_.ToCol) && first.Fields.Any(i => i.ColumnName.Equals(@_.FromCol))));
            if (commands != null) { 
                foreach (ChangeRecord cr in items.Where(a => a is ChangeRecord)) {
                    foreach(CatalogAutoChange ch in cr.Items.Where(a => a is CatalogAutoChange)) {
                        ch.ListColumnName = commands.Select(a => a.ToCol);
                        ch.ChangeColumnName = commands.Select(a => a.FromCol);
                    }
                }
            }
        }

        /// <summary>
        /// Reads rowid plus fourteen columns, with types listed in the same positions; each row
        /// becomes a CatalogAutoChange. With no valid connection it returns an empty list.
        /// </summary>
        public static IEnumerable<CatalogAutoChange> getChangesFromAutoTable() {
            List<CatalogAutoChange> list = new List<CatalogAutoChange>();
            String sqlHost = "select rowid as RowId, TableName, PrimaryKey, ColumnName, Value, Status, Timestamp, FatherKey, HasFile, Deleted, OrigValue," +
                             "Message, HideInLog, PageName, CommandName from CatalogAutoSave";
            if (Connection.IsActiveAndValid) {
                foreach (List<object> res in Connection.ActiveConnection.ExecuteQuery(sqlHost, typeof(int), typeof(String),
                    typeof(String), typeof(String), typeof(String), typeof(int), typeof(String),
                    typeof(String), typeof(bool), typeof(bool), typeof(String), typeof(String), typeof(bool),typeof(String), typeof(String) )) {

                    CatalogAutoChange ch = new CatalogAutoChange(res);
                    list.Add(ch);
                }
            }
            return list;
        }
        #endregion auto save
    }
}
