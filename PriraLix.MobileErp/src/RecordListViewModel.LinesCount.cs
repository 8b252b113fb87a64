/*
 * Keeps a record list screen in step with its data and layout. It downloads a signature report for
 * each chosen record, stores it as a local file and records its path in the Templates table. It
 * shows and auto-hides the scroll buttons, and applies search text, either opening an exact match
 * or filtering. It picks the command a tap runs and tells whether changed tables touch the list or
 * its parent records. It builds the lines-count bar, with sums and a row position, and wraps it to
 * the screen width, remembering the breaks so later rebuilds can reuse them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;
using ActionRequest = PriraLix.MobileErp.Models.ActionRequest;
using ActionInputField = PriraLix.MobileErp.Models.ActionInputField;

namespace PriraLix.MobileErp
{
    public partial class RecordListViewModel: BaseViewModel, IScanHandle
    {
        /// <summary>
        /// Works on the current RecordListViewModel rather than an instance. It skips records that
        /// already have a non-empty file in Templates, runs a report-only signature action for the
        /// rest and downloads its result. It saves the path, rebuilds the list and reports how many
        /// records succeeded.
        /// </summary>
        private static async Task prepareSignatures(Record a)
        {
            var vm = App.INSTANCE.CurrentViewModel as RecordListViewModel;
            // With multiple selection on this keeps the selected items; with it off it keeps the
            // items not marked as selected.
            var items = vm.Items?.Where(rec => rec.MultiSelected == vm.MultipleSelection)?.ToList();
            var cmds = vm.RecList.OriginalCommands.Where(c => c.IsSignatureTemplate);
            // Returns before any loading popup is shown when the list has no signature-template
            // commands.
            if (cmds == null || cmds.Count() <= 0) return;
            var count = items.Count;
            var current = 0;
            var errors = 0;
            var popup = DependencyService.Get<IPopupMenu>();
            var fileMan = DependencyService.Get<IFileManagement>();
            try
            {
                foreach (var r in items)
                {
                    current++;
                    // Progress title takes the 1-based position and the total, e.g. the third of
                    // 10 records gives the arguments 3 and 10.
                    var loadingTitle = string.Format(Translate.getTranslation("download_files_label"), current, count);
                    PopupMenu.SetLoadingTitle(loadingTitle);
                    popup.ShowLoading(loadingTitle);
                    // The first command in OriginalCommands order that is valid for this record is
                    // used.
                    var c = cmds.FirstOrDefault(cmd => cmd.IsValidForRecord(r));
                    // The first column of the first row is read as the path already stored for
                    // this record's key and table.
                    var records = Connection.ActiveConnection.ExecuteQuery("select Path from Templates where ID = ? and TableName = ?",
                        r.PK, r.TableName, typeof(string));
                     
                    if(records!=null && records.Count()>0)
                    {
                        var path = records.ElementAt(0)[0] as string;
                        if (!string.IsNullOrEmpty(path) && fileMan.GetFileSize(path) > 0)
                        {
                            // A record already holding a non-empty file is not downloaded again
                            // and still counts toward the success total.
                            continue; //file is valid - skipp it
                        }
                    }
                    if (c != null)
                    {
                        var request = new ActionRequest {TableName = r.TableName, ActionName = c.TargetEntityName, PrimaryKey = r.PK.ToString(), ReportOnly = true, HasParameter = true};
                        // Sends fields that are shown with a value or that carry an
                        // ActionParamValue; the value sent is always ActionParamValue.
                        request.InputFields = r.ListFields?.Where(f => f != null && ( (f.ToShow && f.Value != null) || !string.IsNullOrEmpty(f.ActionParamValue))).Select(f => new ActionInputField() {Name = f.ColumnName, Value = f.ActionParamValue})?.ToList();
                        var report = (await WebServiceClient.INSTANCE.ExecuteAction(request, true,
                            false,
                            false))?.Message;
                        // Target name is a random file name with its dot removed, plus the
                        // extension taken from the report URI; it is built even when the report is
                        // empty.
                        var path = System.IO.Path.Combine(fileMan.FilesPath,
                            System.IO.Path.GetRandomFileName().Replace(".", string.Empty) +
                            WebServiceClient.getUriExtension(report));
                        if (!string.IsNullOrEmpty(report) &&
                            !string.IsNullOrEmpty(path)) //check - we have path for copy file
                        {
                            var saved = await DependencyService.Get<IHttpClient>() .DownloadFile(report,path);
                            // When the download landed somewhere other than the target path, the
                            // file is copied to the target and the other copy removed.
                            if (!string.IsNullOrEmpty(saved) && !saved.Equals(path))
                            {
                                fileMan.CopyFile(saved,path);
                                fileMan.DeleteFile(saved);
                            }
                        }
                        // The path is stored only when the file has content; an empty or failed
                        // download stores nothing and is not counted as an error.
                        if (fileMan.GetFileSize(path) > 0)
                        {
                            Connection.ActiveConnection.ExecuteNonQuery("insert or replace into Templates(Id,TableName,Path) values(?,?,?)",
                                r.PK, r.TableName, path);
                        }
                    }
                    else
                    {
                        // Only records with no valid signature command count as errors.
                        errors++;
                    }
                }
                // The list and its items are rebuilt once, after all records are handled;
                // rebuildItems gets true when the search text is empty.
                vm?.RecList.RebuildAll(null, true, vm?.IsSearchVisible??false);
                vm?.rebuildItems(string.IsNullOrEmpty(vm?.SearchText));
                DependencyService.Get<IPopupMenu>().HideLoading();
                // Success count is the total minus errors, e.g. 10 records with 2 lacking a
                // command gives 8, then the errors suffix with 2.
                var msg = string.Format(Translate.getTranslation("download_finished_with_success_label"), count - errors);
                if (errors > 0)
                    msg += " " + string.Format(Translate.getTranslation("finished_with_errors"), errors);
                await App.INSTANCE.ShowErrorAndWait(msg);
            }
            catch (Exception e)
            {
                // Any exception ends the loop; later records are skipped and no summary message is
                // shown.
                DependencyService.Get<IPopupMenu>().HideLoading();
                Logger.AddErrorToLog(e);
            }
        }
        #region Show/hide list scroll buttons
        public string ScrollToTopIcon => "doubleArrowUp";
        public string ScrollToBottomIcon => "doubleArrowDown";

        public bool IsScrollToTopVisible
        {
            get => _isScrollToTopVisible;
            set => SetProperty(ref _isScrollToTopVisible, value);
        }

        public bool IsScrollToBottomVisible
        {
            get => _isScrollToBottomVisible;
            private set => SetProperty(ref _isScrollToBottomVisible, value);
        }

        /// <summary>
        /// Grows by one on each accepted scroll event; each auto-hide task receives the value
        /// current when it started.
        /// </summary>
        private int scrollCallsCounter { get; set; } = 0;
        /// <summary>
        /// Scroll buttons are allowed only when the display setting is on and the list has at least
        /// 30 items.
        /// </summary>
        public bool ScrollButtonsShouldBeVisible => DisplaySettings.DisplayListScroll && Items != null && Items.Count >= 30;

        /// <summary>
        /// Any open popup is closed first. Both buttons are shown together and an auto-hide task is
        /// started, or both are hidden when they are not allowed.
        /// </summary>
        public void ListScrollEvent()
        {
            App.INSTANCE.RemovePopup();
            if (!ScrollButtonsShouldBeVisible)
            {
                IsScrollToBottomVisible = IsScrollToTopVisible = false;
                return;
            }
            IsScrollToBottomVisible = IsScrollToTopVisible  = true ;
            scrollCallsCounter++;
            autoDisableScrollButtons(scrollCallsCounter);
        }
        /// <summary>
        /// Runs on a background task and always ends by hiding both buttons on the main thread
        /// unless they were already hidden. If a newer scroll event has already raised the counter,
        /// the wait loop is skipped and the buttons hide at once. Otherwise it waits 150 ms a
        /// single time, since shouldReturn ends the loop after one pass.
        /// </summary>
        private void autoDisableScrollButtons(int counter)
        {
            Task.Run(async () =>
            {
                if (checkIfScrollNotVisible())
                    return;
                var shouldReturn = false;
                while (!shouldReturn && counter == scrollCallsCounter)
                {
                    await Task.Delay(150);
                    if (checkIfScrollNotVisible())
                        return;
                    shouldReturn = true;
                }
                Device.BeginInvokeOnMainThread(
                    () => IsScrollToBottomVisible = IsScrollToTopVisible = false);
            });
        }
        
        /// <summary>
        /// Hides both buttons after a 150 ms wait, returning early if either is already hidden
        /// before or after the wait.
        /// </summary>
        internal async void DisableScrollListButtons()
        {
            if (checkIfScrollNotVisible())
                return;
            await Task.Delay(150);
            if (checkIfScrollNotVisible())
                return;
            Device.BeginInvokeOnMainThread(() => IsScrollToBottomVisible = IsScrollToTopVisible = false);
        }
        /// <summary>
        /// Returns false only when both buttons are visible; if just one is visible it is hidden
        /// too, so the pair never stays half shown.
        /// </summary>
        private bool checkIfScrollNotVisible()
        {
            if (!IsScrollToBottomVisible || !IsScrollToTopVisible)
            {
                if (IsScrollToBottomVisible)
                    IsScrollToBottomVisible = false;
                if (IsScrollToTopVisible)
                    IsScrollToTopVisible = false;
                return true;
            }
            return false;
        }
        #endregion

        public List<ListRecord> Items 
        {
            get => _myItems;
            set => SetProperty(ref _myItems, value);
        }

        public override string SearchText
        {
            get => _searchText;
            set
            {
                // Null becomes empty, and the TrimChars are cut from both ends before comparing.
                var v = (value ?? string.Empty).Trim(Translate.TrimChars);
                // The value is stored and searched only when it differs from the stored text or
                // nothing is stored yet.
                if (_searchText != null && _searchText.Equals(v) == false || _searchText == null)
                {
                    SetProperty(ref _searchText, v);
                    if (!ignoreSearch) executeSearch(v);
                }

                // LastSearchText keeps the last non-empty text; clearing the search leaves it
                // unchanged.
                if (string.IsNullOrEmpty(v) == false)
                    LastSearchText = v;
            }
        }

        private void executeSearch(string v)
        {
            if (v != null)
            {
                // A direct match is looked for only when dontRebuildInAutoBar is set and the text
                // is non-empty. A match is an item with a shown, searchable field whose display
                // text equals the search text exactly.
                var item = string.IsNullOrEmpty(v) || !dontRebuildInAutoBar
                    ? null
                    : Items?.FirstOrDefault(i =>
                        i.ListFields.Any(f => f.ToShow && f.IsForSearch && v.Equals(f.DisplayText)));
                if (dontRebuildInAutoBar && item != null)
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var pk = item?.PK?.Value?.ToString();
                        var lastEdited = pk;
                        LastVisibleItem = pk;
                        LastEditedItem = lastEdited;
                        SearchText = string.Empty;
                        TapCommandForRecord(item)?.Execute(item);
                    });
                else
                    search(string.IsNullOrEmpty(v));
            }
            else
                RecList.SearchTextForHighlight = null;
        }
        internal string LastSearchText { get; set; }
        
        /// <summary>
        /// Once any non-empty value has been seen, every call starts a 1.5 s timer. The keyboard is
        /// hidden only if the search text still equals that value. E.g. typing "ab" then "abc"
        /// within 1.5 s: the "ab" timer finds "abc" and does nothing, and the "abc" timer hides it.
        /// </summary>
        private void hideHeyboardTimer(string value)
        {
            firstSearchTextChanged = firstSearchTextChanged || !string.IsNullOrEmpty(value);
            if(firstSearchTextChanged) 
                Task.Run(async () =>
                {
                    await Task.Delay(1500);
                    if (!string.IsNullOrEmpty(SearchText) && (SearchText?.Equals(value) ?? false))
                    {
                        DependencyService.Get<ISystemMethods>().HideKeyboard();
                    }
                });
        }

        /// <summary>
        /// A null record is logged and gets the general ItemTappedCmd instead of a record-specific
        /// command.
        /// </summary>
        public ICommand TapCommandForRecord(Record rec)
        {
            if (rec == null)
            {
                Logger.AddMessageToLog("RecordlistVM: calling TapCommandForRecord with null record");
                return ItemTappedCmd;
            }
            return getItemTappedCommand(rec);
        }

        /// <summary>
        /// Returns null without a RecList and LookupCmd for lookup lists. Category lists always get
        /// their CategoryTapCommand. Other lists take the ListItemDblClick command with the lowest
        /// LinkOrder, limited to commands valid for the record when one is given. With no match it
        /// returns an empty command, so the tap does nothing.
        /// </summary>
        private ICommand getItemTappedCommand(Record rec = null)
        {
            if (RecList == null)
            {
                return null;
            }
            if (RecList.ListType == ListType.LookUp || RecList.ListType == ListType.LookUpMultiSelection)
            {
                return LookupCmd;
            }
            IEnumerable<CommandLink> cmd = RecList.OriginalCommands?.Where(c => c.LinkType == CommandLinkType.ListItemDblClick)
                ?.OrderBy(c => c.LinkOrder);
            if (rec != null)
                cmd = cmd?.Where(c => c.IsValidForRecord(rec));
            var cmdLink = cmd?.FirstOrDefault();
            var catList = RecList as CategoriesRecordList;
            return catList != null ? catList.CategoryTapCommand : 
                (cmdLink == null ? new Xamarin.Forms.Command(() => { }) : cmdLink.ExecCmd(rec));
        }

        public bool UserTapAvailable => RecList == null || RecList.MyCmdType != CommandType.SoftKeyboard;
        /// <summary>
        /// Adds one deeplink command per category name to the view model's own path list. An arrow
        /// icon, pointing left in RTL and right otherwise, is set whenever that list already holds
        /// an entry, so the first entry of an empty list gets none.
        /// </summary>
        protected void initPathViewCommands()
        {
            if (RecList == null || RecList.CategoriesPathList == null || RecList.CategoriesPathList.Count == 0) return;
            foreach (var cat in RecList.CategoriesPathList)
            {
                var cmd = new CommandLink()
                {
                    Name = cat, MenuItemTitle = cat, CmdType = CommandType.WriteDeeplink
                };
                if (CategoriesPathList.Count > 0)
                    cmd.MenuItemIcon = Translate.RTL ? "leftPathArrow" : "rightPathArrow";
                CategoriesPathList.Add(cmd);
            }
        }

        public List<string> CategoryItems
        {
            get => _categoryItems;
            set => SetProperty(ref _categoryItems, value);
        }

        /// <summary>
        /// Returns null for an empty name, a missing dictionary or an unknown attribute.
        /// </summary>
        internal List<string> GetSelectedForAttribute(string attributeName)
        {
            if (string.IsNullOrEmpty(attributeName))
                return null;
            if(selectedAttributes == null || !selectedAttributes.ContainsKey(attributeName))
                return null;
            return selectedAttributes[attributeName];
        }

        /// <summary>
        /// Lists only attributes with a non-empty name and at least one selected value.
        /// </summary>
        public List<KeyValuePair<string, List<string>>> AllSelected => selectedAttributes?.Where(c =>
            !string.IsNullOrEmpty(c.Key) && c.Value != null && c.Value.Count > 0).ToList();

        /// <summary>
        /// Replaces any list already stored for the name; when the dictionary is null the call is
        /// only logged.
        /// </summary>
        internal void SetSelectedForAttribute(string attributeName, List<string> values)
        {
            if (selectedAttributes == null)
            {
                Logger.AddMessageToLog("SelectedAttributes is null in SetSelectedForAttribute");
                return;
            }
            selectedAttributes[attributeName] = values;
        }

        private bool firstSearchDisplay { get; set; } = false;

        private bool listHasNoItems => Items == null || Items.Count == 0; 

        /// <summary>
        /// Falls back to space and asterisk when no dividers are set or the set is empty, and keeps
        /// that default.
        /// </summary>
        public static char[] SearchDividers
        {
            get
            {
                if (searchDividers == null || searchDividers.Count() == 0) searchDividers = new char[] {' ', '*'};
                return searchDividers;
            }
        }

        private string copyRights { get; set; }
        private string warningMessage { get; set; }

        public bool HasPicture => RecList?.Columns?.Any(c => c?.IsPicture ?? false)??false; 

        private bool relatedChangeFound(IEnumerable<Change> changes)
        {
            return relatedChangeFound(changes.Select(ch => ch.TableName).Distinct());
        }

        /// <summary>
        /// Extends the changed tables with their FatherName ancestors until no new name appears.
        /// E.g. a change in C, whose father is B, whose father is A, yields {C, B, A}. It then
        /// returns true if that set holds the list's table or the table of any record up its
        /// ParentRecord chain.
        /// </summary>
        private bool relatedChangeFound(IEnumerable<string> tables)
        {
            if (tables == null) return false;
            var dif = tables.Select(tn => BaseTable.GetTable(tn).FatherName).Except(tables);
            while (dif.Count() > 0)
            {
                tables = tables.Union(dif);
                dif = tables.Select(tn => BaseTable.GetTable(tn).FatherName).Except(tables);
            }
            if (tables.Any(tn => tn != null && tn.Equals(RecList?.TableName)))
                return true;
            var parent = RecList?.ParentRecord;
            while (parent != null)
            {
                if (tables.Any(tn => tn != null && tn.Equals(parent?.TableName)))
                    return true;
                parent = parent.ParentRecord;
            }
            return false;
        }
        internal int GetMaxRowNumber()
        {
            if (RecList == null || RecList.Columns == null || RecList.Columns.Count == 0)
                return 0;

            if (IsGalleryMode)
                return CountLinesForGallery();

            return RecList.Columns?.Where(x => x.ToShow && 
                                               x.Col > 0 && x.Line > 0 && x.Type != ColType.Picture && !x.IsUrl)
                .DistinctBy(x => x.Line)?.Count() ?? 0;
        }

        public int CountLinesForGallery()
        {
            if (RecList == null || RecList.Columns == null || RecList.Columns.Count == 0)
                return 0;

            return RecList.Columns
                ?.Where(x => x.ToShow && x.Col > 0 && x.Line > 0 && x.Type != ColType.Picture && !x.IsUrl)
                ?.GroupBy(x => x.Line)?.Count() ?? 0;
        }

        private string dbsearchFirstAppearanceMessage => Translate.getTranslation("dbsearch_first_text");
        protected bool dbSearchFirstAppear => RecList != null && RecList.ListDBSearch && dbSearchFirstAppearance;

        /// <summary>
        /// While a DB-search list is showing for the first time, only its prompt text is returned.
        /// </summary>
        protected virtual string getLinesCountTitle(ListRecord currentItem = null)
        {
            if (dbSearchFirstAppear)
                return dbsearchFirstAppearanceMessage;
            if(RecList == null || RecList.Columns == null || Items == null)
            {
                return string.Empty;
            }

            // Multiple selection counts selected items, several cells per row counts visible
            // non-deleted items, and otherwise all non-null non-deleted items are counted.
            var linesCount = 
                        MultipleSelection?Items.Count(lr=>lr.MultiSelected)
                        :CellsInRow > 1 ? Items.Count(lr=>lr?.IsVisible == true && !lr.IsDeleted)
                        :Items.Count(lr => lr !=null && !lr.IsDeleted);
            var notFound = linesCount == 0 && RecList.ListDBSearch;
            // With IncludeCountLines off the count text is empty, but sums are still appended. A
            // DB-search list with no lines shows a wrong-barcode or no-items message instead of
            // the count.
            var result = !IncludeCountLines ? string.Empty : notFound ?
                IsBarcodeActionSearch? Translate.getTranslation("wrong_barcode_error"): Translate.getTranslation("no_items_found")
                : string.Format(Translate.getTranslation("total_count"), Translate.getTranslation("lines"), linesCount);
            // The bar turns red only for that empty DB-search case and is assigned only when the
            // color changes.
            var color = linesCount == 0 && RecList.ListDBSearch ? Color.FromHex("b8020e") : Theme.ToolbarTitleColor;
            if (LinesCountTextColor != color)
                LinesCountTextColor = color;
            // With no counted lines no sums are appended.
            if (linesCount == 0) return result;
            var sumCols = RecList.SummarizeColumns();
             
            foreach (var sumCol in sumCols)
            {
                // The column's index in Columns is also used to pick the field from each item's
                // Fields.
                var i = RecList.Columns.IndexOf(sumCol);
                var value = string.Empty;
                // Numeric and Ordinal values are summed as long and shown as Numeric; Float and
                // Money are summed as double and shown as Money. Other types add their title with
                // an empty value. Only non-deleted items whose selection mark matches
                // MultipleSelection are summed.
                if (sumCol != null && sumCol.Type == ColType.Numeric ||  sumCol != null && sumCol.Type == ColType.Ordinal)
                {
                    var v = Items.Where(r => r.MultiSelected == MultipleSelection && !r.IsDeleted).Select(r => r?.Fields[i])?.Select(f=>(long)f?.DBValue)?.Sum();
                    value = ColTypeExtensions.ToString(ColType.Numeric, (long?)v, sumCol.Decimal, Translate.NumberFormat,
                                false, true) + getUnitsForCol(sumCol);
                } 
                else if(sumCol != null && sumCol.Type == ColType.Float || sumCol != null && sumCol.Type == ColType.Money)
                {
                    var v = Items.Where(r =>r.MultiSelected == MultipleSelection && !r.IsDeleted).Select(r => r?.Fields[i])?.Select(f => (double) f?.DBValue)?.Sum();
                    value = ColTypeExtensions.ToString(ColType.Money, (double?)v, sumCol.Decimal, Translate.NumberFormat,
                               false, true) + getUnitsForCol(sumCol);
                }
                result += lineAddText(sumCol?.Title, value, !string.IsNullOrEmpty(result));
            }

            // Catalog list view models keep the text on one unbroken line.
            if (!(this is CatalogListViewModel))
                result = breakLines(result);
            // Appends the item's 1-based position, e.g. the third item shows 3, prefixed with a
            // right-to-left mark in RTL.
            if (currentItem != null && Items.Contains(currentItem))
            {
                var i = Items.IndexOf(currentItem);
                if (i >= 0 && i < Items.Count)
                    result += summurizeSeparator + (Translate.RTL ? "\u200F": string.Empty) +
                              string.Format(Translate.getTranslation("line_number"), i + 1);
            }
            return result;
        }

        /// <summary>
        /// The unit is the first later-ordered, summarized, non-numeric column in the same line and
        /// cell. Its text comes from the first item only, so all items are taken to share one unit.
        /// </summary>
        private string getUnitsForCol(ListColumn sumCol)
        {
            if (Items == null || Items.Count <= 0 || RecList?.Columns == null || RecList.Columns.Count <= 0 || sumCol == null)
                return string.Empty;

            var unitCol = RecList.Columns?.FirstOrDefault(c =>
                c.Line == sumCol.Line && c.Col == sumCol.Col && c.Type != ColType.Numeric &&
                c.Type != ColType.Float && c.Type != ColType.Money &&
                c.OrderInLine > sumCol.OrderInLine && c.Summarize);
            var unitFieldInd = unitCol != null ? RecList.Columns.IndexOf(unitCol) : -1;
            return unitCol != null && Items[0].Fields?.Count > unitFieldInd? " " + Items[0].Fields[unitFieldInd].DisplayText : string.Empty;
        }

        /// <summary>
        /// LinesCountTitle is assigned only when the rebuilt text differs.
        /// </summary>
        internal void RecalculateLineBreak(ListRecord lr = null)
        {
            var res = getLinesCountTitle(lr);
            if (LinesCountTitle == null || LinesCountTitle.Equals(res) == false)
                LinesCountTitle = res;
        }
        
        /// <summary>
        /// Off the main thread, once a break layout exists, the text is rebuilt from it without
        /// measuring. Text narrower than the screen is returned unchanged. Otherwise breakLineOrder
        /// is reset to one slot per pair, and lines are filled one at a time until 3 or fewer
        /// characters remain.
        /// </summary>
        protected string breakLines(string originalString)
        {
            var curr = originalString;
            var result = string.Empty;
            var sysMethods = DependencyService.Get<ISystemMethods>();
            var font = Theme.DefaultFontFamily;
            var lineNum = 1;
            var pairNum = 0;
            var fontSize = LinesCountBar.FontSize;
            if (breakLineOrder != null && breakLineOrder.Length > 0 && !App.IsMainThread)
            {
                return getCountLinesPreviousOrder(curr);
            }
            if (sysMethods.MeasureString(curr, font, fontSize) >= sysMethods.ScreenWidth)
            {
                breakLineOrder = new int[splitLinesCount(curr).Length];
                while (!string.IsNullOrEmpty(curr) && curr.Length > 3)
                {
                    var line = makeOneLineString(curr, font, fontSize, lineNum, ref pairNum);
                    curr = substringMainString(curr, line);
                    result = result + line;
                    lineNum++;
                }

                return result;
            }

            return originalString;
        }


        /// <summary>
        /// Replays a stored layout. Each pair after the first starts a new line when its recorded
        /// line number is above the current line, and is joined with the separator otherwise. E.g.
        /// order [1,1,2] with pairs a, b, c gives a, separator, b, then a break and c.
        /// </summary>
        private string getCountLinesPreviousOrder(string str)
        {
            var result = string.Empty;
            var pairNum = 0;
            var lineNum = 1;
            foreach (var line in splitLinesCount(str))
            {
                if (!string.IsNullOrEmpty(result) && pairNum < breakLineOrder.Length)
                {
                    if (breakLineOrder[pairNum] > lineNum)
                    {
                        result += ("\n" + line);
                        lineNum++;
                        pairNum++;
                        continue;
                    }
                }
                result += ((string.IsNullOrEmpty(result) ? string.Empty : summurizeSeparator) + line);
                pairNum++;
            }
            return result;
        }

        /// <summary>
        /// Adds pairs to the line while the measured width stays below the screen width, always
        /// keeping at least one pair even if it is too wide. Each pair's line number is recorded in
        /// breakLineOrder before measuring. The overflowing pair gets this line's number, but
        /// pairNumber is not advanced, so the next line overwrites it. The returned line ends with
        /// a line break.
        /// </summary>
        private string makeOneLineString(string str, string font, double fontSize, int lineNumber,
            ref int pairNumber)
        {
            var sysMethods = DependencyService.Get<ISystemMethods>();
            var oneLine = string.Empty;
            var forMeasure = string.Empty;
            var width = sysMethods.ScreenWidth;
            foreach (var pair in splitLinesCount(str))
            {
                if (pairNumber < breakLineOrder.Length)
                    breakLineOrder[pairNumber] = lineNumber;
                forMeasure += ((string.IsNullOrEmpty(forMeasure) ? string.Empty : summurizeSeparator) + pair);
                var m = replaceToBigValues(forMeasure);
                if (!string.IsNullOrEmpty(oneLine) && sysMethods.MeasureString(m, font, fontSize) >= width)
                    break;
                oneLine = forMeasure + "\n";
                pairNumber++;
            }

            return oneLine;
        }

    }
}
