/*
 * Drives the table (multi-column) layout of a record list. SwitchTableMode resets the columns,
 * optionally rebuilds the items, sets the title flags, swaps toolbar buttons, saves the mode and
 * only then sets IsTableMode. The on/off choice and the column widths are kept in Preference
 * storage under keys built from the list name. TableModeSizes merges the stored widths with
 * per-field overrides from RecList.TableModeSizes. The file also holds design-mode swipe-command
 * ordering, a tab-separated text export, scan input handling and small record and change
 * predicates.
 */
using PriraLix.MobileErp.Models;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace PriraLix.MobileErp
{
    public partial class RecordListViewModel : BaseViewModel, IScanHandle
    {
        /// <summary>
        /// Flipped by the expand command's action and cleared by HideSplitters.
        /// </summary>
        public bool HeaderExpandable
        {
            get { return _headerExpandable; }
            protected set { SetProperty(ref _headerExpandable, value); }
        }

        #region expand table's columns support
        /// <summary>
        /// Built lazily from the first item's TableViewFields and cached through SetProperty. While
        /// the cache is non-null it is returned unchanged. With no items the result is null and
        /// nothing useful is cached.
        /// </summary>
        public List<Field> TableItemsNames
        {
            get
            {
                if (_tableItemsNames != null)
                {
                    return _tableItemsNames;
                }

                var names = Items?.FirstOrDefault()?.TableViewFields()?.ToList();
                // Only PageField and ListField entries with ToShow false are dropped; every other
                // field type is kept. For example, A (shown), B (ListField, hidden) and C (other
                // type) leave A and C.
                names?.RemoveAll(f =>
                {
                    if (f is PageField field && !field.ToShow)
                        return true;
                    if (f is ListField lf && !lf.ToShow)
                        return true;

                    return false;
                });
                SetProperty(ref _tableItemsNames, names);
                return names;
            }
        }
        #endregion
        #region multilines funcionality
        internal void SwitchTableMode()
        {
            // Toggling always rebuilds the items.
            SwitchTableMode(!IsTableMode, true);
        }
        internal void SwitchTableMode(bool state, bool rebuild = true)
        {
            // For catalog lists the edit columns regain visibility from HideInTableMode before the
            // columns are reset, whether the mode is being turned on or off.
            if (this is CatalogListViewModel)
            {
                foreach (var pc in RecList.CatalogEditColumns)
                    pc.ToShow = !pc.HideInTableMode;
            }

            RecList.ResetColumnsForTableMode(state);
            if (rebuild)
            {
                QuickRebuild(RecList.Items);
            }

            // Gets RecList.Items; enableTitles falls back to Items only when that argument is
            // null.
            enableTitles(state, RecList.Items);
            updateCommands(state);
            updateTableModePreference(state);
            // Set last, so anything listening for the property change sees the toolbar, titles and
            // saved preference already updated.
            IsTableMode = state;
        }

        /// <summary>
        /// In table mode, adds the expand button once and removes the Gallery link. Otherwise,
        /// removes the expand button and re-adds the gallery icon only when HasPicture is set and
        /// no Gallery link is present.
        /// </summary>
        private void updateCommands(bool state)
        {
            if (state)
            {
                if (!ToolbarItems.Contains(titleExpandButton))
                {
                    ToolbarItems.Add(titleExpandButton);
                }

                var galleryButton = ToolbarItems.FirstOrDefault(c => c is CommandLink cl && "Gallery".Equals(cl.Name));
                if (galleryButton != null && ToolbarItems.Contains(galleryButton))
                    ToolbarItems.Remove(galleryButton);
            }
            else
            {
                if (!state && ToolbarItems.Contains(titleExpandButton))
                    ToolbarItems.Remove(titleExpandButton);

                var galleryButton = ToolbarItems.FirstOrDefault(c => c is CommandLink cl && "Gallery".Equals(cl.Name));
                if (HasPicture && (galleryButton == null || !ToolbarItems.Contains(galleryButton)))
                {
                    addGalleryIconToToolbar();
                }
            }
        }

        /// <summary>
        /// Prepares the column titles first, then copies isTableMode into IgnoreTitles on every
        /// list field and every catalog edit field of each record.
        /// </summary>
        private void enableTitles(bool isTableMode, List<ListRecord> newItems)
        {
            RecList?.ColumnsPrepareTitles(DesignModeEnabled, isTableMode);

            foreach (var item in newItems ?? Items)
            {
                foreach (var lf in item.ListFields)
                    lf.IgnoreTitles = isTableMode;
                if (item.CatalogEditFields != null)
                {
                    foreach (var pf in item.CatalogEditFields)
                        pf.IgnoreTitles = isTableMode;
                }
            }
        }
        public bool IsTableMode
        {
            get { return _isTableMode; }
            internal set
            {
                SetProperty(ref _isTableMode, value);
            }
        }
        /// <summary>
        /// The prefix comes first and the list name second, so each list keeps its own mode. With
        /// no RecList the key is just the prefix.
        /// </summary>
        private string tableModeSettingsKey { get { return TableModeStringTitle + (RecList?.Name); } }
        protected bool getTableModePreference()
        {
            return Preference.GetState(tableModeSettingsKey);
        }

        private void updateTableModePreference(bool state)
        {
            Preference.UpdateState(tableModeSettingsKey, state);
        }

        /// <summary>
        /// Static and list-independent. Clears the saved modes and sizes of every list at once,
        /// using a LIKE prefix pattern for mode keys and a suffix pattern for size keys.
        /// </summary>
        public static void RemoveTableModePreferences()
        {
            Database.ExecuteNonQuery("delete from Preference where Key LIKE 'TableModeStringTitle%'");
            Database.ExecuteNonQuery("delete from Preference where Key LIKE '%TableSizesStringState'");
        }

        /// <summary>
        /// Name first, suffix second: the reverse of tableModeSettingsKey.
        /// </summary>
        private string stateName { get { return RecList?.Name + TableSizesStringState; } }
        /// <summary>
        /// Parses the stored tab-separated widths, so "120\t80.5" gives [120, 80.5]. A missing or
        /// empty value gives null. Any unparsable entry logs its position and returns null rather
        /// than a partial array. Parsing here and joining in StoreSizes both use the current
        /// culture.
        /// </summary>
        internal double[] TakeSizesFromDB()
        {
            var val = Preference.GetValue(stateName);
            if (string.IsNullOrEmpty(val))
                return null;

            var vals = val.Split("\t".ToCharArray());
            double[] res = new double[vals.Length];
            for (int i = 0; i < vals.Length; i++)
            {
                if (double.TryParse(vals[i], out double r))
                    res[i] = r;
                else
                {
                    Logger.AddMessageToLog(string.Format("TableMod: TakeSizesFromDB get illeaagal value in position {0}", i));
                    return null;
                }
            }

            return res;
        }
        internal void StoreSizes(double[] columnWidth, double extraWidth)
        {
            // Null or empty input stores nothing and leaves the previous value in place.
            if (columnWidth == null || columnWidth.Length == 0)
                return;

            // extraWidth is added to every column, so [100, 50] with 10 is saved as "110\t60".
            var sizes = columnWidth.Select(s => s + extraWidth).ToArray();
            string val = string.Join("\t", sizes);
            Preference.UpdateValue(stateName, val);
        }
        internal void StoreSizes(Xamarin.Forms.Rectangle[] cellSizes, double extraWidth)
        {
            if (cellSizes == null)
                return;

            // Only the rectangle widths matter; positions and heights are dropped.
            var sizes = cellSizes.Select(r => r.Width).ToArray();
            StoreSizes(sizes, extraWidth);
        }
        /// <summary>
        /// Starts from the stored widths and returns null or empty input unchanged, so manual sizes
        /// apply only once something has been stored. Shown Columns, then CatalogEditColumns, share
        /// one index, and each position with a configured size is overwritten. Stored [100, 80,
        /// 60], shown A and B, catalog C and overrides {B: 120} give [100, 120, 60].
        /// </summary>
        internal double[] TableModeSizes()
        {
            double[] res = TakeSizesFromDB();
            if (res == null || res.Count() == 0)
                return res;

            if (RecList.TableModeSizes != null)
            {
                //overwrite with manual definitions
                int i = 0;
                if (RecList.Columns != null)
                {
                    // The index counts only IsFieldShown columns, so stored widths are matched to
                    // shown columns in this order. Positions past the stored length are skipped.
                    foreach (var c in RecList.Columns.Where(c => c.IsFieldShown))
                    {
                        if (i < res.Length && FieldHasTableModeSize(c.Name))
                        {
                            res[i] = FieldTableModeSize(c.Name);
                        }
                        i++;
                    }
                }

                if (RecList.CatalogEditColumns != null)
                {
                    foreach (var c in RecList.CatalogEditColumns)
                    {
                        if (i < res.Length && FieldHasTableModeSize(c.Name))
                        {
                            res[i] = FieldTableModeSize(c.Name);
                        }
                        i++;
                    }
                }
            }

            return res;
        }
        internal bool FieldHasTableModeSize(string name)
        {
            return (RecList?.TableModeSizes?.ContainsKey(name) ?? false);
        }
        /// <summary>
        /// Returns -1 when the field has no configured size.
        /// </summary>
        internal double FieldTableModeSize(string name)
        {
            if (FieldHasTableModeSize(name))
                return RecList.TableModeSizes[name];

            return -1d;
        }
        protected CommandLink createExpandCommand()
        {
            // The command only flips HeaderExpandable. It is shown in edit mode and is not
            // primary.
            return new CommandLink()
            {
                Name = "Expand",
                Icon = "horizontalExpand",
                MenuItemTitle = Translate.getTranslation("expand_table_columns"),
                MenuItemCommand = new Xamarin.Forms.Command(() =>
                {
                    HeaderExpandable = !HeaderExpandable;
                }),
                MenuItemCommandParameter = null,
                CmdType = CommandType.DoseNothingSuccess,
                ShowInEditMode = true,
                IsPrimary = false
            };
        }

        #endregion
        public void HideSplitters()
        {
            if (HeaderExpandable)
                HeaderExpandable = false;
        }
        #region begin search 

        /// <summary>
        /// Needs an exact, case-sensitive match between SearchText and the DisplayText of a
        /// visible, searchable field; partial text does not match.
        /// </summary>
        bool matchesSearchText(ListRecord i)
        {
            return i.ListFields.Any(f => f.ToShow && f.IsForSearch && SearchText.Equals(f.DisplayText));
        }

        #endregion search 

        #region design
        /// <summary>
        /// Uses r when it is a ListRecord, otherwise the first item, as the sample record. Offers
        /// commands not yet on either of its swipes, deduplicated by name and sorted by LinkOrder.
        /// </summary>
        internal override List<CommandLink> DesignAvailableScrollCommands(Record r = null)
        {
            var l = (r is ListRecord lr) ? lr : Items?.FirstOrDefault();
            var left = l?.LeftSwipeItems;
            var right = l?.RightSwipeItems;
            return RecList?.Commands?.Where(c => availableDesignSwipe(c, left, right))?.DistinctBy(c => c.Name)?.Cast<CommandLink>()?.OrderBy(c => c.LinkOrder)?.ToList();
        }

        /// <summary>
        /// True only for per-item commands whose name is on neither side; a null side counts as
        /// empty.
        /// </summary>
        private bool availableDesignSwipe(CommandLink c, List<object> left, List<object> right)
        {
            if (c == null)
                return false;
            if (c.IsPerItem() && ((left == null || !left.Any(i => i is CommandLink cl && cl.Name.Equals(c.Name))) && (right == null || !right.Any(i => i is CommandLink cl && cl.Name.Equals(c.Name)))))
                return true;

            return false;
        }

        #region new design mode
        /// <summary>
        /// Moves srcCmd into dstCmd's slot, shifts the rest of that swipe and saves the orders
        /// through updateRecordCommandOrder. With changeRecOnly the orders are saved unchanged.
        /// </summary>
        private void designChangeCommandsOrder(CommandLink srcCmd, CommandLink dstCmd, bool changeRecOnly = false)
        {
            if (srcCmd == null)
                return;

            if (!changeRecOnly)
            {
                if (srcCmd != dstCmd)
                {
                    // Takes dst's order when it is above 1, else src's own positive order, else 1.
                    // With src at 5 and dst at 2, src becomes 2.
                    int nOrder = dstCmd != null && dstCmd.LinkOrder > 1 ? dstCmd.LinkOrder : (srcCmd.LinkOrder > 0 ? srcCmd.LinkOrder : 1);
                    srcCmd.LinkOrder = nOrder;
                }

                bool isLeft = srcCmd.LinkType.IsLeftSwipe();
                // When dst has the same order and SwipeOnSameLine holds, the two share the slot
                // and nothing is shifted.
                bool bSameLine = dstCmd != null && srcCmd != dstCmd && dstCmd.LinkOrder == srcCmd.LinkOrder && srcCmd.LinkType.SwipeOnSameLine(dstCmd.LinkType);

                var p = RecList?.Items?.FirstOrDefault();
                // Uses the first record's swipe items on src's side. Without them it falls back to
                // RecList.Commands on that side, excluding src and dst.
                var commandsInCurrentSwipe = (isLeft ? p?.LeftSwipeItems : p?.RightSwipeItems)?.Cast<CommandLink>();
                if (commandsInCurrentSwipe == null)
                    commandsInCurrentSwipe = RecList.Commands.Where(c => c != srcCmd && c != dstCmd && (isLeft ? c.LinkType.IsLeftSwipe() : c.LinkType.IsRightSwipe())).ToList();

                if (!bSameLine && commandsInCurrentSwipe != null)
                {
                    foreach (var ccc in commandsInCurrentSwipe)
                    {
                        // Each command at or after dst's order, or every one when there is no dst,
                        // moves down one and is saved immediately.
                        if ((dstCmd == null || ccc.LinkOrder >= dstCmd.LinkOrder) && ccc != srcCmd)
                        {
                            ccc.LinkOrder++;
                            updateRecordCommandOrder(ccc, RecList.Name);
                        }
                    }
                }

                if (dstCmd != null && !bSameLine && srcCmd != dstCmd)
                {
                    // dst moves one step behind src.
                    dstCmd.LinkOrder++;
                }
            }

            updateRecordCommandOrder(srcCmd, RecList.Name);
            if (dstCmd != null && srcCmd != dstCmd)
                updateRecordCommandOrder(dstCmd, RecList.Name);
        }

        #endregion new design mode

        #endregion design

        #region export list
        /// <summary>
        /// Reads the current view model, not r. Columns come from the current command's Items (by
        /// Order, only types shown in lists) or else from visible list columns sorted by Col,
        /// OrderInLine and Line. The header uses the first item's titles, then each item gives one
        /// row of DisplayText. The text is written as UTF-16 to a temp .txt file, opened on UWP and
        /// shared elsewhere.
        /// </summary>
        private static async Task exportListValuesToTextFile(Record r)
        {
            var vm = App.INSTANCE.CurrentViewModel as RecordListViewModel;
            // With nothing to export, a translated error is shown and awaited, and no file is
            // written.
            if (vm == null || vm.Items == null || vm.Items.Count == 0 || vm.RecList == null || vm.RecList.Columns == null)
            {
                await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("no_content_label"), true);
                return;
            }

            string txt = string.Empty;
            List<string> cols = null;
            if (App.INSTANCE.CurrentCommand.Items?.Count > 0)
            {
                cols = App.INSTANCE.CurrentCommand.Items.OrderBy(c => c.Order).Where(c => c.ItemType.ColumnShownInList()).Select(c => c.ToCol).ToList();
            }
            else
            {
                cols = vm.RecList.Columns.Where(c => c.ToShow).OrderBy(c => c.Col).ThenBy(c => c.OrderInLine).ThenBy(c => c.Line).Select(c => c.Name).ToList();
            }

            // Fields outside cols are skipped and the rest are sorted by their index in cols,
            // which keeps header and rows in the same column order.
            foreach (var title in vm.Items.FirstOrDefault().ListFields.Where(f => cols.Contains(f.ColumnName)).OrderBy(f => cols.IndexOf(f.ColumnName)).Select(f => f.Title))
            {
                txt += (string.IsNullOrEmpty(txt) ? string.Empty : "\t") + title;
            }
            txt += "\n";
            foreach (var item in vm.Items)
            {
                txt += string.Join("\t", item.ListFields.Where(f => cols.Contains(f.ColumnName)).OrderBy(f => cols.IndexOf(f.ColumnName)).Select(f => f.DisplayText));
                txt += "\n";
            }
            txt.Substring(0, txt.Length - 1);

            IFileManagement fileManagement = DependencyService.Get<IFileManagement>();
            string txtFileName = fileManagement.TempFileName() + ".txt";

            System.IO.File.WriteAllText(txtFileName, txt, System.Text.Encoding.Unicode);

            if (Device.RuntimePlatform == Device.UWP)
                await fileManagement.OpenFile(txtFileName, "Excel");
            else
                await fileManagement.Share(txtFileName, Translate.getTranslation("share_title"));
        }

        #endregion export list
        #region handle signature

        protected async void finishSignature(ListRecord r)
        {
            // Sends the FieldValue of the first field flagged IsReturnValue, or null if there is
            // none, to RecList.ReturnResult.
            var val = r?.ListFields?.FirstOrDefault(ff => ff != null && ff.IsReturnValue);
            if (RecList != null)
                await RecList.ReturnResult(val?.FieldValue);
        }
        bool isGeoPositionSelected(ListRecord r)
        {
            // With multiple selection on, the record must also be selected; otherwise a
            // GeoPosition is enough.
            if (r != null && r.GeoPosition != null && r.GeoPosition != null && (MultipleSelection ? r.MultiSelected : true))
                return true;

            return false;
        }
        #endregion handle signature

        #region multi selection

        /// <summary>
        /// True when the record's MultiSelected equals the MultipleSelection flag and it is not
        /// deleted. With multiple selection off, unselected records pass.
        /// </summary>
        bool isMultiSelectedActive(ListRecord r)
        {
            return r.MultiSelected == MultipleSelection && !r.IsDeleted;
        }

        #endregion multi selection

        #region pop-up filter

        /// <summary>
        /// Same rule as isMultiSelectedActive, used by the pop-up filter.
        /// </summary>
        bool isFilterSelectedActive(ListRecord r)
        {
            return r.MultiSelected == MultipleSelection && !r.IsDeleted;
        }
        #endregion pop-up filter

        #region scan over here

        /// <summary>
        /// A null element reports a no-input error, while empty text is ignored silently.
        /// Entry.Text is set on the main thread, marshalled when needed, so a bound PageField may
        /// receive the value before the UI shows it.
        /// </summary>
        public void ExecuteScan(Entry element, string text)
        {
            if (element == null || string.IsNullOrEmpty(text))
            {
                if (element == null)
                    App.ShowNoInputError();
                return;
            }

            if (App.IsMainThread)
                element.Text = text;
            else
                Device.BeginInvokeOnMainThread(() =>
                {
                    element.Text = text;
                });
            if (element is PageEntry pe && pe.BindingContext is PageField pf)
            {
                var val = text;
                pf.SetValue(val);
            }

            NotificationsViewModel.MakeNotification(true);
        }
        /// <summary>
        /// Does nothing; scanning keeps no state here.
        /// </summary>
        public void Reset()
        {
        }
        #endregion scan over here

        /// <summary>
        /// Compares against the parent record's table name.
        /// </summary>
        bool isParentRecordTable(PriraLix.MobileErp.Models.Table tt)
        {
            return tt.Name.Equals(RecList.ParentRecord.TableName);
        }
        bool isRecListTable(PriraLix.MobileErp.Models.Table tt)
        {
            // False for a null table or an empty name.
            return !string.IsNullOrEmpty(tt?.Name) && tt.Name.Equals(RecList?.TableName);
        }
        bool isRecListChange(PriraLix.MobileErp.Models.Change cc)
        {
            // A change matches when its table is the list's table or its father table is, as
            // resolved by BaseTable.GetFatherName.
            return cc.TableName.Equals(RecList?.TableName) || BaseTable.GetFatherName(cc.TableName).Equals(RecList.TableName);
        }
    }
}
