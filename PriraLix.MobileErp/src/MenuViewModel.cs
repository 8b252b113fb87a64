/*
 * Backs a menu screen: it shows a Menu's commands as tiles in Items, reports the connection
 * status, and offers a design mode for reordering, adding, hiding and deleting tiles. Init takes
 * the Menu, fills Items and subscribes to App.RecordChanged, and each sync refreshes the record
 * commands and the status. Design mode builds one SysCommand-based PageRecord per tile in
 * designTilesCurrentItems and appends the hidden commands from nonVisbleItems to the end of Items.
 * Editing methods first take the hidden commands out of Items, change the visible ones, then
 * append the hidden ones again, so visible tiles come first. stopDesignEdit saves or discards the
 * records, disposes them, and either reloads the menu or navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;
using System.Collections.Concurrent;

namespace PriraLix.MobileErp
{
    public class MenuViewModel : BaseViewModel
	{

		#region Private members
		/// <summary>
		/// Built on first read of ItemTappedCmd and reused after that.
		/// </summary>
		private ICommand _itemTappedCommand;
        /// <summary>
        /// Backing list for Items. Assigning Items raises a change through SetProperty, while
        /// in-place Add and RemoveAll on this list do not go through the setter.
        /// </summary>
        private List<Command> _myItems;

        #endregion

        /// <summary>
        /// Message names used with MessagingCenter. updateViewDesignMode sends the first two, with
        /// this view model as the sender.
        /// </summary>
        public const string DesignModeActionMessage = "DesignModeActionMessage";
        public const string RelayoutViewMessage = "RelayoutViewMessage";
        public const string ResetCellsMessage = "ResetCellsMessage";

        #region members
        /// <summary>
        /// The Menu passed to Init. It is null when Init got anything else, and the design methods
        /// read its names, its limits and its return task.
        /// </summary>
        protected Menu menu { get; set; }
        /// <summary>
        /// Maps each tile command to its design record for the current session. It is rebuilt by
        /// createDesignRecords and set to null by disposeDesignRecords.
        /// </summary>
        protected Dictionary<Command, PageRecord> designTilesCurrentItems;
        protected Dictionary<Command, PageRecord> designMenuCurrentCommands;
        #endregion

        #region Constructors
        /// <summary>
        /// Class constructor
        /// </summary>
        public MenuViewModel() : base()
		{
		}

		#endregion
		/// <summary>
		/// Runs on first load and again after design edits, so each step has to tolerate a repeat:
		/// the handler is re-attached once, and Items is replaced rather than appended to.
		/// </summary>
		public override void Init(object args)
		{
			base.Init(args);
            // Init runs again when design mode ends, so the handler is taken off before it is added.
            App.RecordChanged -= OnSynchronized;
            App.RecordChanged += OnSynchronized;
            menu = args as Menu;
			if (menu != null)
			{
				// Only submenus get a back button.
				HasBackButton = !menu.IsMainMenu;
				HasFavoriteMenu = menu.HasFavoriteMenu;
				RebuildItems();
				
				// When the menu has a reference, the title is passed through SubstituteParams
				// before it is shown.
				Title = menu.reference != null ? menu.reference.SubstituteParams(menu.Title) : menu.Title;
				
			}
			else
			{
				// A non-Menu argument still leaves Items as an empty list, so the bindings and
				// later Items calls have a list to work on.
				Items = new List<Command>();
			}
            InitToolbarItems();
		}

        /// <summary>
        /// Copies menu.Commands into a new list, so design edits to Items do not touch the menu's
        /// own collection until it is reset.
        /// </summary>
        internal void RebuildItems()
        {
            if (menu != null)
                Items = new List<Command>(menu.Commands);
        }

		protected override void InitToolbarItems()
		{
			base.InitToolbarItems();
			// The sync button is added only when a sync command exists and a connection is active.
			if (syncCommand != null && Connection.ActiveConnection != null)
				ToolbarItems.Add(syncCommand);
		}

		#region Bindable properties
		/// <summary>
		/// Collection of grid items
		/// </summary>
		public List<Command> Items
		{
			get { return _myItems; }
			set { SetProperty(ref _myItems, value); }
		}

		public override ICommand ItemTappedCmd
		{
			get
			{
				// Each tap runs the tapped Command with a null argument and awaits it inside the
				// async lambda.
				return _itemTappedCommand ??
						(_itemTappedCommand = new Command<Command>(async (Command c) =>
						{
							await c.Execute(null);
						}));
			}
		}

		
		public string ParentCommandName
		{
			get { return menu?.ParentCommandName; }
		}

		public string Name { get { return menu?.Name; } }

        /// <summary>
        /// Checks run in priority order: an invalid connection gives Invalid, then any errors give
        /// Error, then pending changes give Pending, then changes being processed give Processing.
        /// For example, a connection that has both errors and pending changes reports Error.
        /// </summary>
        public override Models.Status RecordStatus
        {
            get
            {
                if (!Connection.IsActiveAndValid) return Status.Invalid;
                if ((Connection.ActiveConnection.AllErrors?.Count ?? 0) > 0)
                {
                    return Status.Error;
                }
                else if (Connection.ActiveConnection.ChangesPending())
                {
                    return Status.Pending;
                }
                else if ((Connection.ActiveConnection.AllProcessingChanges?.Count ?? 0) > 0)
                {
                    return Status.Processing;
                }
                return Status.OK;
            }
        }

        #endregion

        /// <summary>
        /// Runs the base sync handling first, then the same refresh used for RecordChanged events.
        /// </summary>
        internal override void Synchronize(Object sender, SynchronizedEventArgs e)
        {
            base.Synchronize(sender, e);
            OnSynchronized(sender, e);
        }
        private void OnSynchronized(Object sender, EventArgs e)
        {
            // Record changes raised while the catalog is updating are ignored.
            if (e is RecordChangedEventArgs ev && ev.UpdatingCatalog)
                return;
            // When OnSyncShouldDie returns true, the view model detaches through OnDisappearing
            // and skips the refresh.
            if (OnSyncShouldDie(e))
            {
                OnDisappearing();
                return;
            }

            ReinitRecordCommands();
            // Raising the change for RecordStatus makes bound views read the status again after
            // the sync.
            OnPropertyChanged(nameof(RecordStatus));
        }
        public override void OnAppearing()
        {
            base.OnAppearing();
            // Menus that only exist for design mode open straight into it. The 200 ms delay on the
            // main thread lets the page appear before design mode starts.
            if (DesignModeOnly)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(200);
                    startDesignModeCommand.Execute(null);
                });
            }
            
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            // Settings menus hold their own subscription, which is released here along with the
            // RecordChanged handler.
            if (menu is SyncSettings s) s.Unsubscribe();
            App.RecordChanged -= OnSynchronized;
        }

        public override bool DesignModeOnly => menu?.DesignModeOnly ?? false;
        protected override bool DesignModeReadOnly => menu?.IgnoreDesignMode ?? false;

        /// <summary>
        /// A negative DesignMaxItems means there is no limit. With a limit of 12, a count of 12
        /// passes and 13 exceeds it.
        /// </summary>
        public bool DesignMaxItemsExceed(int currentItems)
        {
            if (menu == null || menu.DesignMaxItems < 0) return false;
            return currentItems > menu.DesignMaxItems;
        }

        internal override ICommand startDesignModeCommand
        {
            get
            {
                if (_startDesignModeCommand == null)
                {
                    _startDesignModeCommand = new Xamarin.Forms.Command(
                         () =>
                         {
                             // Returns early so a second start does not recreate records that
                             // already exist.
                             if (DesignModeEnabled) return;
                             DesignModeEnabled = true;
                             // Makes sure nonVisbleItems is an empty list rather than null before
                             // the records are built. addHiddenItems still loads the hidden
                             // commands, because it treats an empty list as not loaded.
                             addEmptyItems();
                             createDesignRecords();
                             updateViewDesignMode(true, false);
                         });
                }

                return _startDesignModeCommand;
            }
        }

        /// <summary>
        /// All tile records share one management page. Its SysCommand key is the reference page
        /// name, or else the menu name, for design-only menus, and the parent command name
        /// otherwise. Any exception is logged and design mode is switched off again.
        /// </summary>
        protected override void createDesignRecords()
        {
            try
            {
                if (Items == null) return;
                PageRecord managementRec = new PageRecord(new Page("SysCommand"));
                managementRec.PK.PendingValue = DesignModeOnly ?  menu.reference?.PageName ?? menu.Name : menu.ParentCommandName;
                managementRec.Refresh(false);
                var managementPage = new Page(SysCmdFromEnt, CommandType.Modify, null, managementRec);
                resetDesignLists();
                addHiddenItems();
                // Only commands that have an icon get a record. This includes the hidden commands
                // appended by addHiddenItems.
                foreach (Command cmd in Items.Where((c) => (c?.MenuItemIcon) != null))
                {
                    designTilesCurrentItems[cmd] = createDesignRecord(managementPage, cmd);
                }
            }
            catch (Exception ex)
            {
                Logger.AddErrorToLog(ex);
                DesignModeEnabled = false;
            }
        }

        /// <summary>
        /// Builds a record for a single newly added link and fills in its pending link type, name,
        /// owning menu name and order. getRecordField is given two candidate column names for each
        /// value.
        /// </summary>
        private PageRecord createDesignRecord(CommandLink cmd)
        {
            if (cmd == null)
                return null;
            PageRecord managementRec = new PageRecord(new Page("SysCommand"));
            string str = DesignModeOnly ? menu.reference?.PageName ?? menu.Name : menu.ParentCommandName;
            managementRec.PK.PendingValue = str;
            managementRec.Refresh(false);
            var managementPage = new Page(SysCmdFromEnt, CommandType.Modify, null, managementRec);
            PageRecord rec = createDesignRecord(managementPage, cmd);
            var fld = getRecordField(rec, CommandLinkTypeColumnName, LinkTypeColumnName);
            if (fld != null)
                fld.SetPendingValue(cmd.LinkType.ToStringLinkType());
            fld = getRecordField(rec,CommandNameColumnName, EntityNameColumnName);
            if (fld != null)
                fld.SetPendingValue(cmd.Name);
            fld = rec.Fields.FirstOrDefault((f) => { return EntityNameColumnName.Equals(f.ColumnName); });
            if (fld != null)
                fld.SetPendingValue(menu.Name);
            fld = getRecordField(rec,"ShowOrder", DesignOrdColumnName);
            // The order is written as a long, which matches the long type that updateOrderValue
            // expects when it compares orders.
            if (fld != null && cmd is CommandLink link)
                fld.SetPendingValue((long)link.LinkOrder);
            return rec;
        }
        protected PageRecord createDesignRecord(Page sysPageItems, Command cmd)
        {
            // The FK holds the command name. Refresh(false) then loads the record for the composed
            // key.
            var record = (new PageRecord(sysPageItems) { FK = { PendingValue = cmd.Name } });
            // The key has the form "command:menu:type", e.g. "Orders:Main:0" when 0 is the link
            // type's value. Commands that are not CommandLink use the Simple type.
            record.PK.PendingValue = ($"{cmd.Name}:{menu.Name}:{(cmd is CommandLink link ? (int)link.LinkType : (int)CommandLinkType.Simple)}");
            record.Refresh(false);
            return record;
        }

        /// <summary>
        /// Only the tile map is emptied on each rebuild. The deleted list and the newly added map
        /// are created only when they are missing, so they keep their entries for the whole
        /// session.
        /// </summary>
        protected void resetDesignLists()
        {
            if (designTilesCurrentItems == null)
                designTilesCurrentItems = new Dictionary<Command, PageRecord>();
            else
                designTilesCurrentItems.Clear();
            if (designDeletedItems == null)
                designDeletedItems = new List<PageRecord>();
            if (designNewAddedCommands == null)
                designNewAddedCommands = new Dictionary<Command, PageRecord>();
        }

        protected void addHiddenItems()
        {
            if (String.IsNullOrEmpty(menu?.Name) || Items == null) return;
            // Hidden commands are loaded from the server only once per design session, and appended
            // to Items so they get design records and show as hidden. The flag is switched on just
            // for that query.
            if (nonVisbleItems == null || nonVisbleItems.Count <= 0)
            {
                Command.RetrieveNotVisibleCommandsDesignMode = true;
                nonVisbleItems = CommandLink.RetrieveEntityCommands(menu.Name).ToList();
                Command.RetrieveNotVisibleCommandsDesignMode = false;
                addEmptyItems();
                addNonVisibleToItems();
            }
        }
        /// <summary>
        /// Creates a record for a link added during design, so later reorder and visibility edits
        /// can find it.
        /// </summary>
        protected void addDesignItemRecord(CommandLink cmd)
        {
            if (cmd == null)
                return;
            PageRecord rec = createDesignRecord(cmd);
            if (designTilesCurrentItems != null && rec != null)
                designTilesCurrentItems[cmd] = rec;
        }

        /// <summary>
        /// Handles a drag of one tile onto another. With the hidden commands removed first, "in
        /// Items" means visible. Visible onto hidden hides the source. Hidden onto visible shows
        /// the source and moves it to the target's slot. Visible onto visible only reorders.
        /// </summary>
        internal override void DesignExchangeItems(object srcObject, object dstnObject)
        {
            if (srcObject is Command src_cmd)
            {
                if (dstnObject is Command dest_cmd)
                {
                    if (src_cmd != dest_cmd)
                    {
                        removeNonVisibleItems();
                        removeEmptyItems();
                        // Passing false keeps DesignDeleteCommand from re-appending and relaying
                        // out, because both happen at the end of this method.
                        if (Items.Contains(src_cmd) && !Items.Contains(dest_cmd))
                            DesignDeleteCommand(src_cmd, false);
                        else if (!Items.Contains(src_cmd) && Items.Contains(dest_cmd))
                        {
                            Items.Add(src_cmd);
                            if (src_cmd is CommandLink cmdLink)
                            {
                                // The shown link leaves the hidden list, so addNonVisibleToItems
                                // will not append it a second time.
                                nonVisbleItems.Remove(cmdLink);
                                changeDesignVisibility(cmdLink, true);
                            }
                            changeItemsPositions(src_cmd, dest_cmd);
                        }
                        else if (Items.Contains(src_cmd) && Items.Contains(dest_cmd))
                            changeItemsPositions(src_cmd, dest_cmd);
                        addNonVisibleToItems();
                        resetDesignItemsAfterChange(false);
                    }
                }
            }
        }
        /// <summary>
        /// With resetRecord set, the menu's items and all tile records are rebuilt from scratch. In
        /// every case a relayout message follows.
        /// </summary>
        protected override void resetDesignItemsAfterChange(bool resetRecord)
        {
            if (!DesignModeEnabled)
                return;
            if (resetRecord)
            {
                resetDesignLists();
                menu.ResetItems();
                RebuildItems();
                createDesignRecords();
            }
            updateViewDesignMode(false, true);
        }
        /// <summary>
        /// Moves source into destination's slot and shifts the tiles between them by one place.
        /// Example: Items [A,B,C,D], A onto C. C takes B's order and B takes A's order, the list
        /// becomes [B,C,A,D], and A takes C's old order. ordVal is read before the loops change the
        /// orders.
        /// </summary>
        protected void changeItemsPositions(Command source, Command destination)
        {
            if (source == null || destination == null || Items == null)
                return;
            changeCommandsVisibility(source, destination);
            int source_idx = Items.IndexOf(source);
            int destination_idx = Items.IndexOf(destination);
            if (source_idx < 0 || source_idx >= Items.Count || destination_idx < 0 || destination_idx > Items.Count || source_idx == destination_idx)
                return;
            // Both commands have to be in designTilesCurrentItems, because the indexer throws for
            // a command that has no record.
            var recToChange = designTilesCurrentItems[source];
            var recOrderSrcField = getRecordField(designTilesCurrentItems[destination], "ShowOrder", DesignOrdColumnName);
            string ordVal = (recOrderSrcField?.FieldValue ?? recOrderSrcField?.DBValue)?.ToString();
            if (string.IsNullOrEmpty(ordVal))
                ordVal = recOrderSrcField != null ? recOrderSrcField.Type.defaultValue().ToString() : string.Empty;
            if (string.IsNullOrEmpty(ordVal))
            {
                string extraInfo = recOrderSrcField != null ? "Field col name: " + recOrderSrcField.ColumnName : "Source fields is null";
                Logger.AddMessageToLog("MenuVM change items position - can't figure out source field value. " + extraInfo);
                return;
            }
            int lowerIdx = source_idx < destination_idx ? source_idx : destination_idx;
            int greaterIdx = source_idx > destination_idx ? source_idx : destination_idx;
            if (source_idx < destination_idx)
            {
                // Orders are shifted before positions, because updateOrderValue looks up records
                // through the Items indexes that updatePositions then overwrites.
                for (int i = greaterIdx; i > lowerIdx; i--)
                    updateOrderValue(i, -1);
                for (int i = lowerIdx; i < greaterIdx; i++)
                    updatePositions(i, 1);
            }
            else
            {
                for (int i = lowerIdx; i < greaterIdx; i++)
                    updateOrderValue(i, 1);
                for (int i = greaterIdx; i > lowerIdx; i--)
                    updatePositions(i, -1);
            }
            Items[destination_idx] = source;
            // Assigning a copy makes the setter raise a change for the reordered list.
            Items = new List<Command>(Items);
            var destOrdField = getRecordField(recToChange, "ShowOrder", DesignOrdColumnName);
            if(destOrdField != null)
                destOrdField.SetPendingValue(ordVal);
        }

        /// <summary>
        /// When the two show flags differ as strings, the source takes the destination's flag. A
        /// tile dropped among hidden tiles becomes hidden, and one dropped among shown tiles
        /// becomes shown.
        /// </summary>
        protected void changeCommandsVisibility(Command source, Command destination)
        {
            if (source == null || destination == null)
                return;
            PageRecord rec1, rec2;
            rec1 = designRecForCommand(source);
            rec2 = designRecForCommand(destination);
            if (rec1 != null && rec2 != null)
            {
                var showField1 = getRecordField(rec1, ToShowColumnName, ShowColumnName);
                var showField2 = getRecordField(rec2, ToShowColumnName, ShowColumnName);
                if (showField1 != null && showField2 != null)
                {
                    bool shw2 = showField2.FieldValue.ToString()?.Equals(showField1.FieldValue.ToString()) != false;
                    if (!shw2)
                        showField1.SetPendingValue(true.Equals(showField2.FieldValue));
                }
            }
        }
        /// <summary>
        /// Copies the neighbour at i + advanceBy into slot i. Indexes that fall outside either
        /// Items or the record map are skipped.
        /// </summary>
        protected void updatePositions(int i, int advanceBy)
        {
            if (designTilesCurrentItems == null || Items == null)
                return;
            if (i < 0 || i + advanceBy < 0 || i + advanceBy >= Items.Count || i + advanceBy >= designTilesCurrentItems.Count)
                return;
            Items[i] = Items[i + advanceBy];
        }
        /// <summary>
        /// Gives the record at i the order of its neighbour at i + advanceBy, but only when both
        /// orders are longs and both tiles share the same show flag. On a tie the order is stepped
        /// instead: 3 and 3 with -1 gives 2, and 1 and 1 with -1 gives 0.
        /// </summary>
        protected void updateOrderValue(int i, int advanceBy)
        {
            if (designTilesCurrentItems == null || Items == null)
                return;
            if (i < 0 || i + advanceBy < 0 || i + advanceBy >= Items.Count || i + advanceBy >= designTilesCurrentItems.Count)
                return;
            PageRecord rec1 = designTilesCurrentItems[Items[i]];
            PageRecord rec2 = designTilesCurrentItems[Items[i + advanceBy]];
            var orderField1 = getRecordField(rec1, "ShowOrder", DesignOrdColumnName);
            var orderField2 = getRecordField(rec2, "ShowOrder", DesignOrdColumnName);
            var showField1 = getRecordField(rec1, ToShowColumnName, ShowColumnName);
            var showField2 = getRecordField(rec2, ToShowColumnName, ShowColumnName);
            if (orderField1 != null && orderField1.FieldValue is long val1 && orderField2 != null && orderField2.FieldValue is long val2)
                if (showField1 != null && showField2 != null && showField1.FieldValue.Equals(showField2.FieldValue))
                {
                    if (val1 == val2)
                        val2 = advanceBy < 0 && val1 <= 1 ? 0 : val1 + advanceBy;
                    orderField1.SetPendingValue(val2);
                }
        }
        protected void updateOrderForRecord(PageRecord rec, int value)
        {
            if (rec == null)
                return;
            setFieldPendingValue(rec, "ShowOrder", value, DesignOrdColumnName);
        }
        /// <summary>
        /// The hidden commands sit at the end of Items, so the index of the first one equals the
        /// number of visible tiles. For example, [A,B,X] with X hidden gives 2.
        /// </summary>
        internal int VisibleItemsCount
        {
            get
            {
                if (Items == null) return 0;
                if (nonVisbleItems == null || nonVisbleItems.Count == 0) return Items.Count;
                Command nonVisibleItem = Items.FirstOrDefault((cmd) => { return nonVisbleItems.Contains(cmd); });
                if (nonVisibleItem == null) return Items.Count;
                return Items.IndexOf(nonVisibleItem);
            }
        }
        internal bool IsVisibleItem(Command cmd)
        {
            if (Items == null || cmd == null) return false;
            return Items.Contains(cmd) && (nonVisbleItems == null || !nonVisbleItems.Contains(cmd));
        }

        /// <summary>
        /// When warnIfChangesExist returns true, the method stops at once and design mode stays on.
        /// Hidden commands are removed first, so only visible tiles remain in Items.
        /// </summary>
        protected override async Task stopDesignEdit(bool saveChanges)
        {
            if (await warnIfChangesExist(saveChanges)) return;
            Command.RetrieveNotVisibleCommandsDesignMode = false;
            removeNonVisibleItems();
            removeEmptyItems();
            if (saveChanges)
            {
                // Hands the tile records to the base save through designCurrentItems.
                designCurrentItems = designTilesCurrentItems?.Values?.ToList();
                saveDesignModeChanges();
            }
            else if (!DesignModeOnly)
            {
                // When changes are discarded on a normal menu, it is reloaded from the Menu to
                // drop the edits.
                Items.Clear();//re-initialize page
                Init(menu);
            }
            disposeDesignRecords();
            DesignModeEnabled = false;
            updateViewDesignMode(true, true);
            if(DesignModeOnly)
            {
                disposeDesignRecords();
                // Design-only menus return to their caller. They pass the edited Items when saved
                // and null when cancelled, or navigate back when there is no return task.
                if (menu.HasReturnTask)
                    await menu.ReturnResult(saveChanges ? Items : null);
                else
                    await App.INSTANCE.NavigateBack();
            }
            else if(saveChanges)
            {
                // After a save, the menu syncs and then reloads, unless the view model was
                // disposed while the sync was awaited.
                await Sync.Synchronize(false, false);
                if (!IsDisposed)
                {
                    Items.Clear();//re-initialize page
                    Init(menu);
                }
            }
        }

        protected override void disposeDesignRecords()
        {
            if (designTilesCurrentItems?.Values != null)
            {
                foreach (PageRecord rec in designTilesCurrentItems.Values)
                {
                    rec.Dispose();
                }
            }
            if (designMenuCurrentCommands?.Values != null)
            {
                foreach (PageRecord rec in designMenuCurrentCommands.Values)
                {
                    rec.Dispose();
                }
            }
            // Clearing nonVisbleItems makes the next design session load the hidden commands from
            // the server again.
            nonVisbleItems = null;
            designTilesCurrentItems = null;
            designMenuCurrentCommands = null;
            base.disposeDesignRecords();
        }

        protected void updateViewDesignMode(bool designChanged, bool relayout)
        {
            if (designChanged)
                MessagingCenter.Send(this, DesignModeActionMessage);
            if (relayout)
                MessagingCenter.Send(this, RelayoutViewMessage);
        }

        /// <summary>
        /// After the choice dialog, only OpenMenu links are placed as visible tiles here.
        /// </summary>
        internal override async Task DesignAddCommandOfType(CommandLinkType cmdType)
        {
            removeNonVisibleItems();
            CommandLink cmdLink = await DesignChooseNewCommandOfType(cmdType);
            if (cmdType == CommandLinkType.OpenMenu)
                await addToLastVisibleItems(cmdLink, true);
        }

        internal virtual async Task DesignAddCommand()
        {
            // The limit is checked against one more than the current count, and the error message
            // shows that count.
            if (DesignMaxItemsExceed(Items.Count + 1))
            {
                await App.INSTANCE.ShowErrorAndWait($"Can't add more than max items: {Items.Count}", true);
                return;
            }

            removeNonVisibleItems();
            CommandLink cmd = await DesignChooseNewCommandOfType(null);
            // Commands picked through this path are forced to the Simple link type, and the
            // command's record is updated to match.
            updateCommandType(cmd, CommandLinkType.Simple);
            // A command whose name is already in Items shows an error and is not added.
            if (await commandExistInItems(cmd)) return;
            await addToLastVisibleItems(cmd, true);
        }
        /// <summary>
        /// Places the link last among the visible tiles, and optionally creates its record. It then
        /// re-appends the hidden commands, marks the link visible and replaces Items to notify
        /// bindings. The 300 ms delay comes before the relayout message.
        /// </summary>
        protected async Task addToLastVisibleItems(CommandLink cmd, bool addRecord = false)
        {
            if (cmd == null || Items == null) return;
            removeEmptyItems();
            updateOrderToLast(cmd);
            if(!Items.Contains(cmd))
                Items.Add(cmd);
            if (addRecord)
                addDesignItemRecord(cmd);
            if (nonVisbleItems != null && nonVisbleItems.Contains(cmd))
                nonVisbleItems.Remove(cmd);
            removeEmptyItems();
            addNonVisibleToItems();
            changeDesignVisibility(cmd, true);
            Items = new List<Command>(Items);
            await Task.Delay(300);
            updateViewDesignMode(false, true);
        }

        private void updateOrderToLast(CommandLink cmd)
        {
            // The new order is one past the last item's order, for example 7 gives 8. When the
            // last item is not a CommandLink, the order is left unchanged.
            if (Items.LastOrDefault() is CommandLink lastCmd)
            {
                cmd.LinkOrder = lastCmd.LinkOrder + 1;
                updateRecordCommandOrder(cmd, menu.Name);
            }
        }
        private void updateCommandType(CommandLink cmd, CommandLinkType type)
        {
            if (cmd != null)
            {
                cmd.LinkType = type;
                updatePropertyCommandRecord(cmd, menu.Name, CommandTypeColumnName, cmd.LinkType.ToStringLinkType());
            }
        }
        /// <summary>
        /// Adds the link as the last visible tile without creating a record for it.
        /// </summary>
        internal override void DesignAddCommand(object obj, bool notifyUpdate = true)
        {
            if (obj is CommandLink link)
                addToLastVisibleItems(link);
        }
        protected PageRecord designRecForCommand(Command cmd)
        {
            if (designTilesCurrentItems != null && designTilesCurrentItems.ContainsKey(cmd))
                return designTilesCurrentItems[cmd];
            return null;
        }
        /// <summary>
        /// Only links that have a design record can be deleted. The record goes to
        /// designDeletedItems and is marked hidden, and the link moves to the front of the hidden
        /// list rather than being dropped.
        /// </summary>
        internal override void DesignDeleteCommand(object obj, bool notifyUpdates = true)
        {
            if (obj is CommandLink link)
            {
                removeNonVisibleItems();
                PageRecord rec = designRecForCommand(link);
                if (rec != null)
                {
                    designDeletedItems.Add(rec);
                    changeDesignVisibility(link, false);
                    Items.Remove(link);
                    removeEmptyItems();

                    if (nonVisbleItems != null)
                        nonVisbleItems.Insert(0, link);
                    if (notifyUpdates)
                    {
                        addEmptyItems();
                        addNonVisibleToItems();
                        updateViewDesignMode(false, true);
                    }
                }
            }
        }

        protected async Task<bool> commandExistInItems(Command cmd)
        {
            // Matching is by Name. A null cmd or a null name never matches.
            if (Items?.Any((i) => i?.Name?.Equals(cmd?.Name) == true) == true)
            {
                await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("command_was_added_before"), true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only ensures nonVisbleItems is a list. It never adds entries to Items.
        /// </summary>
        private void addEmptyItems()
        {
            if (nonVisbleItems == null)
                nonVisbleItems = new List<CommandLink>();
        }

        protected override bool DesignChangesExist()
        {
            // Any tile record with changed fields counts as a pending change, and the base check
            // covers the rest.
            if (designTilesCurrentItems?.Values?.Any(rec => PageViewModel.fieldsChanged(rec.PageFields)) == true)
                return true;
            return base.DesignChangesExist();
        }
        protected void changeDesignVisibility(CommandLink cmd, bool visible)
        {
            changeDesignVisibility(designRecForCommand(cmd), cmd, visible);
        }

        protected void designChangeCommandType(CommandLink cmd, CommandLinkType type)
        {
            if (cmd != null)
            {
                PageRecord rec = designRecForCommand(cmd);
                if (rec != null)
                {
                    // Writes the link type as an int into the command type column of the tile's
                    // record.
                    Field typeField = rec.Fields.FirstOrDefault(f => CommandTypeColumnName.Equals(f.ColumnName));
                    if (typeField != null)
                        typeField.SetPendingValue((int)type);
                }
            }
        }
        /// <summary>
        /// Drops commands that have no icon from both lists, and removes hidden commands from
        /// Items. Null entries are kept.
        /// </summary>
        protected void removeEmptyItems()
        {
            if (Items != null)
                Items.RemoveAll(c => c != null && c.MenuItemIcon == null);
            if (nonVisbleItems != null)
            {
                nonVisbleItems.RemoveAll(c => c != null && c.MenuItemIcon == null);
                Items.RemoveAll(c => c != null && nonVisbleItems.Contains(c));
            }
        }
        protected void removeNonVisibleItems()
        {
            // Except builds a new list without the hidden commands and also drops duplicate
            // entries. The setter then raises a change.
            if (nonVisbleItems != null && Items != null)
                Items = Items.Except(nonVisbleItems).ToList();
        }
        protected void addNonVisibleToItems()
        {
            // Appends to the end of the existing list, which keeps the hidden tiles after the
            // visible ones. The setter is not involved.
            if (nonVisbleItems != null && Items != null)
                Items.AddRange(nonVisbleItems);
        }
    }
}
