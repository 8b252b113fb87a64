/*
 * Runs a menu page laid out as a grid of tiles. It pads Items with empty commands so the tile
 * count lands on a layout-friendly number, and it loads chart URLs in the background for tiles
 * that need a web view. In design mode, Items holds the visible tiles, their empty padding, then
 * the hidden commands with their own padding, and designTilesCurrentItems maps each command to its
 * PageRecord. Most design edits first strip the hidden and empty entries, change the visible list
 * and the records, then pad again, re-append the hidden commands and send a relayout message.
 * Leaving design mode either saves the records and synchronizes, or rebuilds Items from the menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using PriraLix.MobileErp.Models.DataModel;
using PriraLix.MobileErp.Models;
using System.Collections.Concurrent;

namespace PriraLix.MobileErp
{
    class TilesMenuViewModel : MenuViewModel
    {
        public override void Init(object args)
        {
            base.Init(args);
            HasFavoriteMenu = true;
            // Only lists of more than three tiles that are not already 4, 6 or 9 get padded here.
            // For example, 5 tiles become 6. A count of 12 still reaches addEmptyTiles, which adds
            // nothing because 12 is a multiple of three above nine.
            int num = Items.Count;
            if (num > 3 && num != 4 && num != 6 && num != 9)
                addEmptyTiles(num);
            // Chart loading runs after padding. The empty tiles have no chart work, so only real
            // commands start a fetch.
            LoadCharts();
        }

        internal void LoadCharts()
        {
            if (App.DisableChartsLoading)
                return;
            // Items is walked on the calling thread, and each chart URL is fetched on its own
            // thread-pool task without being awaited.
            foreach (Command cmd in Items)
            {
                if (cmd?.NeedsWebView == true)
                {
                    Task.Run(async () =>
                    {
                        var url = (await Action.ChartAction(cmd?.TargetEntityName))?.Trim();
                        // A blank or null URL is dropped. The Items.Count check skips the update
                        // once OnDisappearing has cleared the list, and the assignment itself is
                        // posted to the main thread.
                        if (!string.IsNullOrEmpty(url) && cmd != null && Items.Count > 0)
                            Device.BeginInvokeOnMainThread(() => cmd.Url = url);
                    });
                }
            }
        }

        internal override async Task LongClickMenu(string Name, string CommandName, Point pos)
        {
            if (string.IsNullOrEmpty(Name) || DesignModeEnabled)
                return;
            // The pressed tile is found by its title, not its Name. If nothing matches, cmd is
            // null and the null-conditional checks below skip the new-record options.
            var cmd = Items.FirstOrDefault(c => Name.Equals(c?.MenuItemTitle));
            var items = new List<ICommandMenuItem>();
            // Maps a command's TargetEntityName to the table name that NewRecordsList and
            // InterestedInNewRecords work with.
            var tbls = BaseTable.GetListTables();
            if (NewRecordsList.MarkNewAddedRecords && tbls?.Count > 0 
                && !string.IsNullOrEmpty(cmd?.TargetEntityName) && tbls.ContainsKey(cmd?.TargetEntityName))
            {
                string orgTblName = tbls[cmd.TargetEntityName];
                // The clear option is offered only when the table has new-record keys for this
                // command. The add/remove toggle is offered whenever the table is known.
                if (NewRecordsList.GetPksOfTable(orgTblName,cmd.Name)?.Any() == true)
                    items.Add(createClearNewRecordsCommand(orgTblName));
                var addRemoveCmd = createAddRemoveNewRecsCommand(orgTblName);
                items.Add(addRemoveCmd);
            }
            // With no options to show, an error dialog appears instead of the popup.
            if (items == null || items.Count == 0)
            {
                await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("no_content_label"),true);
                return;
            }
            // The popup is anchored at the point where the long press happened.
            PopupMenuModel model = new PopupMenuModel(items, Name) { StartCoordinates = pos };
            await model.Present();
        }

        private ICommandMenuItem createAddRemoveNewRecsCommand(string name)
        {
            // The title is chosen when the menu is built, so it reflects the table's state at the
            // moment of the long press.
            var isInterested = InterestedInNewRecords.TableIsInteresting(name);
            ICommandMenuItem cmdItem = new CommandLink()
            {
                Name = "ShowNewForTable",
                MenuItemTitle = isInterested ? Translate.getTranslation("cancel_bold_new_records") : Translate.getTranslation("bold_new_records"),
                MenuItemIcon = "",
                MenuItemCommand = new Xamarin.Forms.Command(() => InterestedInNewRecords.UpdateState(name))
            };
            return cmdItem;
        }

        private ICommandMenuItem createFavoritesCmd(string Name, string CommandName)
        {
            ICommandMenuItem cmdItem = new CommandLink()
            {
                Name = "AddToFavorites",
                MenuItemTitle = Translate.getTranslation("app_favorite"),
                MenuItemIcon = "favorites",
                MenuItemCommand = new Xamarin.Forms.Command(async () => await addToFavorites(Name,CommandName))
            };
            return cmdItem;
        }

        private async Task addToFavorites(string Name, string CommandName)
        {
            if (!ToolbarView.CanBeFavorite || string.IsNullOrEmpty(Name))
                return;
            if ((bool)(await (new PopupDialogModel(string.Format(Translate.getTranslation("add_command_to_favorites"), Name), true)).Present()))
                await ToolbarView.AddToFavorites(Name,CommandName);
        }

        public override void OnDisappearing()
        {
            // Clearing Items also makes any chart fetches still pending skip their URL update.
            Items.Clear();
            DesignModeEnabled = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// Adds up to four empty commands, stopping at the first count that tilesCorrectNumber
        /// accepts. Examples: 5 becomes 6, 7 becomes 9, 10 becomes 12, and 12 stays 12.
        /// </summary>
        void addEmptyTiles(int num)
        {
            for (int i = num; i < num + 4; i++)
            {
                if (tilesCorrectNumber(i))
                    break;
                Items.Add(BaseViewModel.CreateEmptyCommand());
            }
            // Runs even when no visible tile was added, so the hidden section is padded too.
            addEmptyToNonVisibleTiles();
        }

        void addEmptyToNonVisibleTiles()
        {
            // Returns when no hidden list has been loaded.
            if (nonVisbleItems == null)
                return;
            // The visible part counts as its own size, capped at 6; fewer than 2 visible tiles
            // count as 0. For example, 2 hidden and 9 visible give 8.
            int num = nonVisbleItems.Count +
                (Items.Count > 6? 
                    6 : 
                    Items.Count >= 2? Items.Count : 0);
            // A hidden section that is still empty receives one placeholder first. With no hidden
            // commands and 6 visible tiles, num starts at 6 (an accepted count), one empty is
            // added, and the loop then adds two more to reach 9.
            if (!nonVisbleItems.Any() && tilesCorrectNumber(num))
            {
                nonVisbleItems.Add(BaseViewModel.CreateEmptyCommand());
                num++;
            }
            for (int i = num; i < num + 4; i++)
            {
                if (tilesCorrectNumber(i))
                    break;
                nonVisbleItems.Add(BaseViewModel.CreateEmptyCommand());
            }
        }

        /// <summary>
        /// Decides whether a tile count fits the grid. For 3 or fewer, any count passes outside
        /// design mode; in design mode only 2 passes (and negatives). Above 3, only 4, 6, 9 and
        /// multiples of three greater than 9 pass.
        /// </summary>
        bool tilesCorrectNumber(int num)
        {
            return
                num <= 3 ? 
                    !DesignModeEnabled || (num != 3 && num != 1 && num != 0) : 
                        num <= 3 || num == 4 || num == 6 || num == 9 || num > 9 && num % 3 == 0;
        }

        public override void OnAppearing()
        {
            // The flag is read before base.OnAppearing runs, so the auto-open check below uses the
            // value from before that call.
            var isFrmInit = FromInitApp;
            base.OnAppearing();
            // The design-mode toolbar item is added only once. The toolbar of the current tiles
            // page is then forced to lay out again.
            if (App.IsDesignApp && !ToolbarItems.Contains(designModeCommand))
            {
                ToolbarItems.Add(designModeCommand);
                var tview = App.INSTANCE.CurrentPage as TilesMenuView;
                if (tview != null)
                    tview.Toolbar.ForceLayout();
            }
            // When the page was opened from app start and has a single tile, that tile is executed
            // straight away with its ReferenceRecord.
            if (isFrmInit && Items != null && Items.Count == 1)
            {
                Device.BeginInvokeOnMainThread(async() => 
                {
                    // Items is read again inside the posted action because the list may have
                    // changed or been cleared by the time it runs.
                    var cmd = Items?.FirstOrDefault();
                    if (cmd != null)
                        await cmd.Execute(cmd.ReferenceRecord);
                });
            }
        }

        internal override ICommand startDesignModeCommand
        {
            get
            {
                // The command is created on first access and then reused.
                if (_startDesignModeCommand == null)
                {
                    _startDesignModeCommand = new Xamarin.Forms.Command(() =>
                    {
                        if (DesignModeEnabled)
                            return;
                        DesignModeEnabled = true;
                        // Nulling the hidden list makes addHiddenItems fetch the hidden commands
                        // again during createDesignRecords.
                        nonVisbleItems = null;
                        createDesignRecords();
                        updateViewDesignMode(true, true);
                    });
                }
                return _startDesignModeCommand;
            }
        }

        /// <summary>
        /// designChanged sends DesignModeActionMessage and relayout sends RelayoutViewMessage.
        /// Callers pick which ones subscribers receive.
        /// </summary>
        private void updateViewDesignMode(bool designChanged, bool relayout)
        {
            if (designChanged)
                MessagingCenter.Send<TilesMenuViewModel>(this, DesignModeActionMessage);
            if (relayout)
                MessagingCenter.Send<TilesMenuViewModel>(this, RelayoutViewMessage);
        }

        protected override bool DesignModeReadOnly
        {
            get
            {
                // A menu is editable when this isn't the design app or the system menu page is
                // missing.
                if (!App.IsDesignApp || !BaseTable.PageExists(SysMenuName))
                    return false;
                try
                {
                    // Menus whose name starts with "Sys" are read-only without loading any record.
                    if (menu.Name.StartsWith("Sys"))
                        return true;
                    Page pageMenu = new Page(SysMenuName);
                    PageRecord recMenu = new PageRecord(pageMenu);
                    recMenu.PK.PendingValue = menu.Name;
                    recMenu.Refresh();
                    // The menu is read-only if either its own record or the page as a whole is
                    // read-only.
                    return recMenu.IsReadonly || pageMenu.IsReadOnly;
                }
                catch (Exception)
                {
                    // Any failure while loading the record counts as editable.
                    return false;
                }
            }
        }

        protected override void createDesignRecords()
        {
            createDesignRecords(Items);
        }

        void createDesignRecords(List<Command> cmds)
        {
            try
            {
                // Record creation needs both system pages. Without them, no records are made and
                // design mode stays on.
                if (cmds == null || !BaseTable.PageExists(SysMenuName) || !BaseTable.PageExists(SysCmdFromEnt))
                    return;
                Page pageMenu = new Page(SysMenuName);
                PageRecord recMenu = new PageRecord(pageMenu);

                recMenu.PK.PendingValue = menu.Name;
                recMenu.Refresh();
                // The menu item query page is built with the loaded menu record as its parent
                // record.
                Page pageMenuItems = new Page(SysCmdFromEnt, CommandType.query,
                         null, recMenu);
                // For the full item list, the design lists are reset before the hidden items are
                // added. addHiddenItems appends the hidden commands to Items, so the loop below also
                // creates records for them.
                if (cmds == Items)
                {
                    resetDesignLists();
                    addHiddenItems();
                }
                // Commands with a null MenuItemIcon get no record, so designRecForCommand returns
                // null for them and later visibility and delete calls skip them.
                foreach (var cmd in cmds.Where(c => c != null && c.MenuItemIcon != null))
                    designTilesCurrentItems[cmd] = createDesignRecord(pageMenuItems, cmd);
            }
            catch (Exception ex)
            {
                // On any failure the error is logged and design mode is switched off rather than
                // left half set up.
                Logger.AddErrorToLog(ex);
                DesignModeEnabled = false;

            }
        }

        private PageRecord createDesignRecord(Page sysPageItems, Command cmd)
        {
            PageRecord itemRec = new PageRecord(sysPageItems);
            itemRec.FK.PendingValue = cmd.Name;
            // The key format is command:menu:link type and must match how the menu item rows are
            // keyed.
            itemRec.PK.PendingValue = cmd.Name + ":" + menu.Name + ":" + (cmd is CommandLink link ? (int)link.LinkType : (int)CommandLinkType.Simple);
            // Refresh loads the row for the composite key set above.
            itemRec.Refresh();
            return itemRec;
        }

        private void addHiddenItems()
        {
            if (string.IsNullOrEmpty(menu?.Name) || Items == null)
                return;
            // The hidden commands are fetched only when the list is missing or empty, so repeated
            // calls don't append them twice.
            if (nonVisbleItems == null || nonVisbleItems.Count <= 0)
            {
                // The static flag is on only around this one retrieval and is switched off right
                // after it.
                Command.RetrieveNotVisibleCommandsDesignMode = true;
                nonVisbleItems =
                    CommandLink.RetrieveEntityCommands(menu.Name).ToList();
                Command.RetrieveNotVisibleCommandsDesignMode = false;
                // Visible tiles are padded before the hidden commands are appended, so the hidden
                // section starts after a complete visible grid.
                addEmptyTiles(Items.Count);
                addNonVisibleToItems();
            }
        }

        private void addDesignRecords(Command cmd)
        {
            // A one-item list is never Items, so this call creates the single record without
            // resetting the design lists.
            createDesignRecords(new List<Command>() { cmd });
            
            if (designNewAddedCommands == null)
                designNewAddedCommands = new Dictionary<Command, PageRecord>();
            // Falls back to getDesignRecordOfCommand when createDesignRecords made no record, for
            // example when the icon was null.
            PageRecord addedRec = designTilesCurrentItems.ContainsKey(cmd) ?
                designTilesCurrentItems[cmd] : null;
            if (addedRec == null)
                addedRec = getDesignRecordOfCommand(cmd as CommandLink);
            if (addedRec != null)
                designNewAddedCommands[cmd] = addedRec;
            // Places the new command after every existing tile. For orders 1, 2 and 5 the new
            // order is 6, reduced to MaxTilesOrderNumber if that is smaller.
            var order = Items.Max(i => (i as CommandLink)?.LinkOrder ?? 0) + 1;
            if (order > MaxTilesOrderNumber)
                order = MaxTilesOrderNumber;
            updateOrderForRecord(addedRec, order);
        }

        internal override void DesignExchangeItems(object srcObject, object dstnObject)
        {
            Command source = srcObject as Command;
            if (source == null)
                return;
            Command destination = dstnObject as Command;
            if (destination == null || source == destination)
                return;
            // After stripping, Items.Contains means the command is a visible, non-empty tile.
            removeNonVisibleItems();
            removeEmptyItems();
            // A visible tile dropped on anything outside the visible list, including an empty
            // placeholder, is hidden. A hidden tile dropped on a visible one is shown and moved
            // there. Two visible tiles are reordered. A hidden tile dropped on a hidden empty
            // placeholder is appended to the visible tiles.
            if (Items.Contains(source) && !Items.Contains(destination))
                DesignDeleteCommand(source, false);
            else if (!Items.Contains(source) && Items.Contains(destination))
            {
                Items.Add(source);
                if (source as CommandLink != null)
                    nonVisbleItems.Remove(source as CommandLink);
                changeItemsPositions(source, destination);
            }
            else if (Items.Contains(source) && Items.Contains(destination))
                changeItemsPositions(source, destination);
            else if (!Items.Contains(source) && !Items.Contains(destination) &&
                BaseViewModel.isEmptyCommand(destination))
                DesignAddCommand(source);

            // Padding and the hidden section are rebuilt here, which is why the delete above
            // passes false for notifications.
            resetDesignItemsAfterChange(false);
        }

        protected override void resetDesignItemsAfterChange(bool resetRecord)
        {
            if (!DesignModeEnabled)
                return;
            // A full reset rebuilds Items from the menu and recreates every record, dropping
            // pending design edits.
            if (resetRecord)
            {
                resetDesignLists();
                menu.ResetItems();
                RebuildItems();
                createDesignRecords();
            }
            // Pads, re-appends the hidden commands and requests a relayout. The design-mode
            // message is not sent.
            addEmptyTiles(Items.Count);
            addNonVisibleToItems();
            updateViewDesignMode(false, true);
        }

        private void changeItemsPositions(Command source, Command destination)
        {
            if (source == null || destination == null || Items == null)
                return;
            // The source first takes on the destination's visibility, so a tile moved into a slot
            // gets that slot's visible state.
            changeCommandsVisibility(source, destination);
            int indexSrc = Items.IndexOf(source);
            int indexDst = Items.IndexOf(destination);
            if (indexSrc < 0 || indexSrc >= Items.Count ||
                indexDst < 0 || indexDst > Items.Count || indexSrc == indexDst)
                return;
            PageRecord srcRec = designTilesCurrentItems[source];
            // The destination's order value is read before the loops below shift any orders.
            string orderVal = getRecordField(designTilesCurrentItems[destination], "ShowOrder",
                DesignOrdColumnName)?.FieldValue?.ToString();
            // start is the higher index and dest the lower. For a move from index 1 to 3,
            // updateOrderValue runs on 3 and 2 with -1 and updatePositions on 1 and 2 with +1. A
            // move from 3 to 1 runs updateOrderValue on 1 and 2 with +1 and updatePositions on 3
            // and 2 with -1.
            int start = indexSrc < indexDst ? indexDst : indexSrc;
            int dest = indexSrc < indexDst ? indexSrc : indexDst;
            if (indexSrc < indexDst)
            {
                for (int i = start; i > dest; i--)
                    updateOrderValue(i, -1);
                for (int i = dest; i < start; i++)
                    updatePositions(i, 1);
            }
            else
            {
                for (int i = dest; i < start; i++)
                    updateOrderValue(i, 1);
                for (int i = start; i > dest; i--)
                    updatePositions(i, -1);
            }
            // The source ends in the destination slot and takes the destination's former order
            // value.
            Items[indexDst] = source;
            var orderField = getRecordField(srcRec, "ShowOrder", DesignOrdColumnName);
            if (orderField != null)
                orderField.SetPendingValue(orderVal);
        }

        private void changeCommandsVisibility(Command source, Command destination)
        {
            if (source == null || destination == null)
                return;
            PageRecord srcRec = designRecForCommand(source);
            PageRecord dstRec = designRecForCommand(destination);
            if (srcRec == null || dstRec == null)
                return;
            var visField = getRecordField(srcRec, ToShowColumnName, ShowColumnName);
            var dstVisField = getRecordField(dstRec, ToShowColumnName, ShowColumnName);
            if (visField == null || dstVisField == null)
                return;
            // Only a boolean true in the destination field copies across as visible. Any other
            // value, null included, is written as false.
            visField.SetPendingValue(true.Equals(dstVisField.FieldValue) ? true : false);
        }

        protected override async Task stopDesignEdit(bool saveChanges)
        {
            // Proceeds only when warnIfChangesExist returns false.
            if (!await warnIfChangesExist(saveChanges))
            {
                Command.RetrieveNotVisibleCommandsDesignMode = false;
                removeNonVisibleItems();
                removeEmptyItems();
                if (saveChanges)
                {
                    // The records being saved are the tile records collected during this design
                    // session.
                    designCurrentItems = designTilesCurrentItems?.Values?.ToList();
                    saveDesignModeChanges();
                }
                else
                {
                    // Discarding rebuilds Items from the menu, so unsaved moves and hides are
                    // lost.
                    Items.Clear();
                    Init(menu);
                }
                disposeDesignRecords();
                // Padding still runs with design mode on. A single tile therefore grows to 2, and
                // 3 grows to 4.
                addEmptyTiles(Items.Count);
                DesignModeEnabled = false;
                if (saveChanges)
                {
                    // After syncing, the page may have been disposed during the await, so it stops
                    // before touching menu state.
                    await Sync.Synchronize(false, false);
                    if (IsDisposed)
                        return;
                    if (menu.reference != null)
                        menu.reference.Refresh();
                    menu.ResetItems();
                    // Init runs again after ResetItems, so the saved layout is reloaded, padded
                    // and given fresh chart loads.
                    Init(menu);
                    updateViewDesignMode(true, true);
                }

                else
                    updateViewDesignMode(true, true);
            }
        }

        internal override async Task DesignAddCommand()
        {
            removeNonVisibleItems();
            var cmd = await DesignChooseNewCommandOfType(null);
            if (cmd == null)
                return;
            // A command already on the page is not added a second time.
            if (await commandExistInItems(cmd))
                return;
            addToLastVisibleItems(cmd, true);
        }

        /// <summary>
        /// Moves or adds a command to the end of the visible tiles and gives it the order after the
        /// last visible tile.
        /// </summary>
        private void addToLastVisibleItems(CommandLink cmd,bool addRecord = false)
        {
            if (cmd == null || Items == null)
                return;
            removeEmptyItems();
            // A default icon also keeps the command from being skipped by the icon filter in
            // createDesignRecords.
            if (string.IsNullOrEmpty(cmd.MenuItemIcon))
                cmd.MenuItemIcon = "listMode";
            // The command is removed first so it ends up last, not at its old position.
            if (Items.Contains(cmd))
                Items.Remove(cmd);
            var lastCmd = Items.LastOrDefault();
            // The base order comes from the last tile's LinkOrder, or else from its record's
            // ShowOrder value, or else 1. With no tiles at all, the base is 1 and the new order is
            // 2. A last LinkOrder of 4 gives 5.
            object orderObj = lastCmd as CommandLink == null?(lastCmd != null && designTilesCurrentItems.ContainsKey(lastCmd)?
                getRecordField(designTilesCurrentItems[lastCmd],"ShowOrder", DesignOrdColumnName)?.FieldValue : 1) :
                    (lastCmd as CommandLink).LinkOrder;
            // Numeric values are incremented in their own type. Any other value, such as a string
            // or null, resets the order to 1.
            if (orderObj is double)
                orderObj = (double)orderObj + 1;
            else if (orderObj is int)
                orderObj = (int)orderObj + 1;
            else if (orderObj is long)
                orderObj = (long)orderObj + 1;
            else if (orderObj is float)
                orderObj = (float)orderObj + 1;
            else
                orderObj = 1;
            // The order is truncated to an int for LinkOrder, while the untruncated value is
            // written to ShowOrder below.
            int order =
                orderObj is double? (int)(double)orderObj : 
                    (orderObj is int? (int)orderObj:
                        (orderObj is long? (int)(long)orderObj: 
                            (orderObj is float? (int)(float)orderObj : 1)));
            if (!Items.Contains(cmd))
                Items.Add(cmd);
            if (nonVisbleItems != null && nonVisbleItems.Contains(cmd))
                nonVisbleItems.Remove(cmd);
            removeEmptyItems();
            // A new record is made only for commands chosen through the add dialog. Drag-added
            // commands already have one.
            if (addRecord)
                addDesignRecords(cmd);
            addEmptyTiles(Items.Count);
            addNonVisibleToItems();
            changeDesignVisibility(cmd, true);
            updateViewDesignMode(true, true);
            // LinkOrder and ShowOrder are set last, after every rebuild and record step in this
            // method, so these values are the final ones.
            cmd.LinkOrder = order;
            if (designTilesCurrentItems.ContainsKey(cmd))
            {
                var itemRec = designTilesCurrentItems[cmd];
                var orderField = getRecordField(itemRec, "ShowOrder", DesignOrdColumnName);
                if (orderField != null)
                    orderField.SetPendingValue(orderObj.ToString());
            }
        }

        internal override void DesignAddCommand(object obj, bool notifyUpdate = true)
        {
            // notifyUpdate is not used, and objects that aren't a CommandLink are ignored.
            if (obj is CommandLink)
                addToLastVisibleItems(obj as CommandLink);
        }

        private PageRecord designRecForCommand(Command cmd)
        {
            if (designTilesCurrentItems == null || !designTilesCurrentItems.ContainsKey(cmd))
                return null;
            return designTilesCurrentItems[cmd];
        }

        internal override void DesignDeleteCommand(object obj, bool notifyUpdates = true)
        {
            var cl = obj as CommandLink;
            if (cl != null)
            {
                removeNonVisibleItems();
                // A command without a design record can't be hidden, so nothing changes for it.
                var rec = designRecForCommand(cl);
                if (rec == null)
                    return;
                // The record is kept in the deleted list and its show flag is cleared. The command
                // moves to the front of the hidden list.
                designDeletedItems.Add(rec);
                changeDesignVisibility(cl, false);
                Items.Remove(cl);
                removeEmptyItems();
                nonVisbleItems?.Insert(0, cl);
                // With notifyUpdates false, the caller must pad, re-append the hidden commands and
                // relayout itself.
                if (notifyUpdates)
                {
                    addEmptyTiles(Items.Count);
                    addNonVisibleToItems();
                    updateViewDesignMode(false,true);
                }
            }
        }

        protected override bool DesignChangesExist()
        {
            // Any changed field in a tile record counts as a change. Otherwise the base class
            // decides.
            if (designTilesCurrentItems?.Values?.Any(
                rec => PageViewModel.fieldsChanged(rec.PageFields)) == true)
                return true;
            return base.DesignChangesExist();
        }

        private void changeDesignVisibility(CommandLink cmd,bool visible)
        {
            if (cmd == null)
                return;
            var rec = designRecForCommand(cmd);
            if (rec == null)
                return;
            var showField = getRecordField(rec, ToShowColumnName, ShowColumnName);
            if (showField == null)
                return;
            // Visibility is written as 1 or 0.
            showField.SetPendingValue(visible? 1 : 0);
        }

        private void removeEmptyItems()
        {
            Items?.RemoveAll(
                c => c != null && BaseViewModel.isEmptyCommand(c));
            if (nonVisbleItems != null)
            {
                nonVisbleItems.RemoveAll(
                    c => c != null && BaseViewModel.isEmptyCommand(c));
                // Also removes hidden commands from Items, so after this call Items holds only the
                // visible, non-empty tiles.
                Items.RemoveAll(c => c != null && nonVisbleItems.Contains(c));
            }
        }

        private void removeNonVisibleItems()
        {
            // Except returns distinct elements, so duplicates in Items collapse too. Items is
            // replaced with a new list rather than changed in place.
            if (nonVisbleItems != null && Items != null)
                Items = Items.Except(nonVisbleItems).ToList();
        }

        private void addNonVisibleToItems()
        {
            // Appends the hidden commands at the end. Callers strip them first, so the hidden
            // section isn't doubled.
            if (nonVisbleItems != null && Items != null)
                Items.AddRange(nonVisbleItems);
        }
    }
}
