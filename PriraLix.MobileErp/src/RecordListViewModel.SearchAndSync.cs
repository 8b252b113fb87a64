/*
 * Extends the record-list view model with in-memory search filtering, long-press multi-selection,
 * database search, handling of synchronization results, a day-paged calendar mode and gallery
 * layout settings. Search terms are turned into a regular expression, with optional digit group
 * separators for numeric terms, and records are filtered by it. setItemsAfterRebuild then replaces
 * Items and runs afterItemsRebuild, which recalculates line breaks and continues list auto-tap.
 * Search passes re-check SearchText between costly steps and drop their result when the text has
 * changed meanwhile. Calendar and gallery choices are stored in Preference under keys that combine
 * the list name with the active connection name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    using PriraLix.MobileErp.Models;

    using System.Text.RegularExpressions;

    public partial class RecordListViewModel : BaseViewModel, IScanHandle
    {
        /// <summary>
        /// Broadcasts SendUpdateAndSortListName through MessagingCenter with an empty string as
        /// sender. Because it is static, it needs no view model instance; each instance
        /// unsubscribes from this message in OnDisappearing.
        /// </summary>
        internal static void UpdateStatusesAndRebuild()
        {
            MessagingCenter.Send<object>(string.Empty, SendUpdateAndSortListName);
        }

        /// <summary>
        /// Clears temporary sort marks and the cached filter result before rebuilding, so stale
        /// state is not reused. It then refreshes the new-records list, rebuilds RecList with the
        /// current search visibility, and copies the result into Items through rebuildItems.
        /// </summary>
        internal void UpdateNewRecordsAndRebuild()
        {
            if (RecList == null)
            {
                return;
            }
            resetAllSortStatus();
            ResetLastFilteredItems();
            RecList?.UpdateNewAddedRecordsList();
            RecList?.RebuildAll(null, true, IsSearchVisible);
            rebuildItems();
        }

        /// <summary>
        /// Sets every record in RecList.Items back to Status.Default for temporary sorting; a null
        /// list or item collection is a no-op.
        /// </summary>
        void resetAllSortStatus()
        {
            if (RecList?.Items != null)
            {
                foreach (ListRecord r in RecList.Items)
                {
                    r.temporarySortingStatus = Status.Default;
                }
            }
        }

        /// <summary>
        /// Re-publishes the current Items unfiltered and sets quickRebuildCalled to record that
        /// such a rebuild happened.
        /// </summary>
        internal void QuickRebuild()
        {
            quickRebuildCalled = true;
            QuickRebuild(Items);
        }

        internal void QuickRebuild(List<ListRecord> items)
        {
            // Copying into a new List gives Items a new reference even when the contents are
            // unchanged, and keeps the caller's list separate from Items.
            Items = new List<ListRecord>(items);
            afterItemsRebuild();            
        }

        /// <summary>
        /// Shared tail of the rebuild paths in this file: line breaks are recalculated first, then
        /// list auto-tap continues.
        /// </summary>
        protected void afterItemsRebuild()
        {
            RecalculateLineBreak();
            continueWithListAutoTap();            
        }

        /// <summary>
        /// Carousel mode means gallery mode with exactly one cell per row and the image on top; for
        /// example, gallery mode with CellsInRow 3 is not a carousel.
        /// </summary>
        public bool IsCarouselMode => IsGalleryMode && CellsInRow == 1 && this.GalleryImageState == GalleryViewMode.ImageUp;

        /// <summary>
        /// Filters items when every term is a number. Terms become separator-tolerant patterns, are
        /// combined into one regex, and each record is matched against it. SearchText is checked
        /// after each costly step, and the work is abandoned if it no longer equals tempSearchText.
        /// A null or empty tempSearchText never counts as changed.
        /// </summary>
        void constructItemsWithNumbers(IEnumerable<ListRecord> items, string tempSearchText, string[] terms, bool isOnlyNumbers)
        {
            if (searchTextChanged(tempSearchText))
            {
                return;
            }
            // formatSearchText rewrites the terms array in place, so the caller's array also ends
            // up holding the patterns.
            terms = formatSearchText(terms);
            if (searchTextChanged(tempSearchText))
            {
                return;
            }
            var regex = DependencyService.Get<ISystemMethods>().CreateRegex(getRegexForIsMatching(terms));

            if (searchTextChanged(tempSearchText))
            {
                return;
            }

            List<ListRecord> tempItems = new List<ListRecord>(items?.Where(r => r?.ContainsSearchText(regex, false) ?? false));
            // If the search text changed during filtering, Items keeps its old contents, but the
            // highlight pattern and afterItemsRebuild still run.
            setItemsAfterRebuild(!searchTextChanged(tempSearchText), tempItems, terms, isOnlyNumbers);
        }

        /// <summary>
        /// Offered only for ordinary record lists: not for category lists, record history,
        /// evaluation or table lists, and never in design mode. RecList must be non-null, because
        /// after the type test it is dereferenced without a check.
        /// </summary>
        public bool MultipleSelectionAvaliable => !(RecList is CategoriesRecordList)
                                                && RecList.ListType != ListType.RecordHistory
                                                && RecList.ListType != ListType.Evaluation
                                                && RecList.ListType != ListType.Tables
                                                && !DesignModeEnabled;

        public bool MultipleSelection
        {
            get
            {
                return _multipleSelection;
            }
            set
            {
                SetProperty(ref _multipleSelection, value);
            }
        }

        /// <summary>
        /// Called on long press. The first press turns selection mode on and stores the pressed
        /// record as the anchor. A later press while already selecting also marks every record
        /// between the anchor and the pressed one. Example: anchor at index 2 and press at index 6
        /// marks indexes 2 to 5 in the loop, and index 6 was already marked by the press itself.
        /// </summary>
        public void SetMultipleSelection(ListRecord longPressed)
        {
            if (!MultipleSelectionAvaliable)
            {
                return;
            }
            // Read before MultipleSelection is set to true, because the branch below depends on
            // whether the mode was already active.
            var wasMultipleSelection = MultipleSelection;
            MultipleSelection = true;
            if (longPressed != null)
            {
                longPressed.MultiSelected = true;
            }
            if (!wasMultipleSelection)
            {
                selectionStart = longPressed;
            }
            else
            {
                // A record that is not in Items gives -1, and then no range is marked.
                var index = selectionStart != null ? Items.IndexOf(selectionStart) : -1;
                var newIndex = longPressed != null ? Items.IndexOf(longPressed) : -1;
                var maxIndex = Items.Count;
                if (index >= 0 && newIndex >= 0 && index < maxIndex && newIndex < maxIndex) {
                    // The range runs from the lower index to the higher one with the upper end
                    // excluded, so it works in either direction from the anchor.
                    var currentIndex = index < newIndex ? index : newIndex;
                    var end = index < newIndex ? newIndex : index;
                    for (; currentIndex < end; currentIndex++)
                    {
                        Items[currentIndex].MultiSelected = true;
                    }
                }
            }
            RecalculateLineBreak();
        }
        
        /// <summary>
        /// Leaves selection mode when nothing is selected any more. Otherwise it only refreshes
        /// line breaks, which CancelMultipleSelection already does in the other case.
        /// </summary>
        internal void UpdateMultipleSelection()
        {
            if (!CancelMultipleSelectionIfEmpty())
            {
                RecalculateLineBreak();
            }
        }

        /// <summary>
        /// Returns true only after cancelling an active selection mode in which no item is marked.
        /// A null Items or an inactive mode returns false and changes nothing.
        /// </summary>
        internal bool CancelMultipleSelectionIfEmpty()
        {
            if (MultipleSelection && Items != null)
            {
                if (Items.Count(r => r.MultiSelected) == 0)
                {
                    CancelMultipleSelection();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing when the mode is already off. Otherwise it clears the mark on every item in
        /// Items, which must then be non-null.
        /// </summary>
        internal void CancelMultipleSelection()
        {
            if (!MultipleSelection)
            {
                return;
            }
            MultipleSelection = false;
            foreach (var item in Items)
            {
                item.MultiSelected = false;
            }
            RecalculateLineBreak();
        }

        /// <summary>
        /// Filters items for non-numeric terms. With neither LikeSearch nor ExactSearch set, each
        /// record is tested against the term array. With either option set, the list is rebuilt
        /// from items using a regex made from the terms, replacing the first result. The result is
        /// applied only when tempSearchText is non-null and still equals SearchText.
        /// </summary>
        void constructItemsNoNumbers(IEnumerable<ListRecord> items, string tempSearchText, string[] terms)
        {
            List<ListRecord> tempItems = new List<ListRecord>(items?.Where(r => r?.ContainsSearchText(terms) ?? false));
            if (LikeSearch || ExactSearch)
            {
                var regex = DependencyService.Get<ISystemMethods>().CreateRegex(getRegexForIsMatching(terms));
                tempItems = new List<ListRecord>(items?.Where(r => r?.ContainsSearchText(regex, true) ?? false));
            }

            setItemsAfterRebuild(tempSearchText != null && tempSearchText.Equals(SearchText), tempItems, terms, false);
        }

        /// <summary>
        /// Publishes a search result. A null or empty SearchText is passed through as the highlight
        /// text, so no pattern is built. Items is replaced only when toSet is true, and
        /// afterItemsRebuild always runs.
        /// </summary>
        void setItemsAfterRebuild(bool toSet, List<ListRecord> tempItems, string[] terms, bool isOnlyNumbers)
        {
            if (RecList != null)
            {
                RecList.SearchTextForHighlight = string.IsNullOrEmpty(SearchText) ? SearchText : getRegexForTextMatchMark(terms, isOnlyNumbers, ExactSearch || LikeSearch);
            }
            if (toSet)
            {
                Items = tempItems;
            }
            afterItemsRebuild();
        }

        /// <summary>
        /// True only when a non-empty snapshot differs from the current SearchText; a null or empty
        /// snapshot is treated as unchanged.
        /// </summary>
        bool searchTextChanged(string oldText)
        {
            return !string.IsNullOrEmpty(oldText) && !oldText.Equals(SearchText);
        }
        /// <summary>
        /// One term is used as it is. Two terms match in either order with likeSignForSearch
        /// between them, e.g. a and b give (a, sign, b | b, sign, a). Three or more terms become
        /// one lookahead each, so all must appear somewhere, e.g. (?=.*(a))(?=.*(b))(?=.*(c)).*.
        /// Only that case lower-cases the terms. A null array gives an empty string, and an empty
        /// array falls to the default case.
        /// </summary>
        string getRegexForIsMatching(string[] terms)
        {
            var regex = string.Empty;

            if (terms == null)
            {
                return regex;
            }
            switch (terms.Length)
            {
                case 1:
                    regex = terms[0];
                    break;
                case 2:
                    regex = "(" + terms[0] + likeSignForSearch + terms[1] + "|" + terms[1] + likeSignForSearch + terms[0] + ")";
                    break;
                default:
                    regex = "(?=.*(" + string.Join("))(?=.*(", terms).ToLower() + ")).*";
                    break;
            }
            return regex;
        }

        /// <summary>
        /// With regexExpr set, the first term is returned as a ready pattern. Otherwise the terms
        /// are joined as lower-cased alternatives, e.g. ab and c give (ab)|(c). Non-numeric terms
        /// are regex-escaped in place in the caller's array first. Numeric term lists coming from
        /// constructItemsWithNumbers already hold patterns.
        /// </summary>
        internal static string getRegexForTextMatchMark(string[] terms, bool numbersOnly, bool regexExpr = false)
        {
            if (terms == null)
            {
                return null;
            }
            if (regexExpr)
            {
                return terms?.FirstOrDefault();
            }
            if (!numbersOnly)
            {
                for (int i = 0; i < terms?.Length; i++)
                {
                    terms[i] = System.Text.RegularExpressions.Regex.Escape(terms[i]);
                }
            }
            return "(" + string.Join(")|(", terms).ToLower() + ")";
        }

        /// <summary>
        /// Each term is trimmed of leading and trailing group separators. If it then parses as a
        /// number in the current culture, it is replaced by the addSeparators pattern; otherwise
        /// the original term is kept. The array is modified in place and returned, and null stays
        /// null.
        /// </summary>
        string[] formatSearchText(string[] searches)
        {
            if (searches == null)
            {
                return null;
            }
            for (int i = 0; i < searches.Length; i++)
            {
                var tempStr = searches[i];
                string tempToCheck = tempStr.Trim(Translate.CurrentCulture.NumberFormat.NumberGroupSeparator.ToCharArray());
                if (isNumber(tempToCheck))
                {
                    tempToCheck = addSeparators(tempToCheck);
                    tempStr = tempToCheck;
                }
                searches[i] = tempStr;
            }
            return searches;
        }

        /// <summary>
        /// Returns true only when every element parses as a number; a null array gives false and an
        /// empty array gives true.
        /// </summary>
        bool containsNumbers(string[] arr)
        {
            if (arr == null)
            {
                return false;
            }
            foreach (var t in arr)
            {
                if (!isNumber(t))
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Builds a regex in which an optional group separator may follow each digit of the integer
        /// part. Example with '.' as decimal and ',' as group separator: 1234.5 becomes
        /// 1,*2,*3,*4\.5. The flag is cleared at the digit just before the decimal separator, the
        /// separator is escaped with a backslash, and nothing is appended after the last character.
        /// </summary>
        string addSeparators(string str)
        {
            string newStr = string.Empty;
            var separator = Translate.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
            var groupSeparator = Translate.CurrentCulture.NumberFormat.NumberGroupSeparator[0];
            var addAsteriks = true;
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i].Equals(separator) || (i + 1 < str.Length && str[i + 1].Equals(separator)))
                {
                    addAsteriks = false;
                }

                if (str[i].Equals(separator))
                {
                    newStr += "\\";
                }

                newStr += str[i].ToString() + ((i != (str.Length - 1)) && addAsteriks ? groupSeparator.ToString() + "*" : string.Empty);
            }
            return newStr;
        }
        
        /// <summary>
        /// NumberStyles.Any accepts signs, currency symbols, exponents and group separators in the
        /// translation culture; only success matters, and the parsed value is discarded.
        /// </summary>
        bool isNumber(string str)
        {
            return double.TryParse(str, System.Globalization.NumberStyles.Any, Translate.CurrentCulture, out double d);
        }

        /// <summary>
        /// Created once. It opens a popup menu of the toolbar commands other than search and
        /// filter, titled with the list's substituted title. If none remain, a log message is
        /// written instead.
        /// </summary>
        public override System.Windows.Input.ICommand SearchDotsCommand
        {
            get
            {
                if (_searchDotsCommand == null)
                {
                    _searchDotsCommand = new Xamarin.Forms.Command(async (p) =>
                    {
                        var popups = getCommandsFotSearchDots();
                        if (popups != null && popups.Count() > 0)
                        {
                            var cm = new PopupMenuModel(popups, RecList.SubstitutedTitle, RecList.Reference);
                            await cm.Present();
                        }
                        else
                        {
                            Logger.AddMessageToLog("Can not display dots command in search view. Commands are null or toolbar commands not contains avaliable commands execp sync and filter", false, false, false);
                        }
                    });
                }
                return _searchDotsCommand;
            }
        }

        /// <summary>
        /// Titles are compared with their translated forms, matching the titles shown in the
        /// current language. A null ToolbarItems gives null, which the command treats as no
        /// commands.
        /// </summary>
        IEnumerable<ICommandMenuItem> getCommandsFotSearchDots()
        {
            string search = Translate.getTranslation("search_icon_title");
            var filter = "filters_popup_title".translateDictKey();
            return ToolbarItems?.Where(cmd => !(search.Equals(cmd?.MenuItemTitle) || filter.Equals(cmd?.MenuItemTitle)));
        }

        /// <summary>
        /// Showing or hiding search ends multi-selection, clears the search text and hides the
        /// toolbar while search is visible. In design mode it only opens the design menu for record
        /// lists.
        /// </summary>
        protected override void displaySearchView(bool isVisible)
        {
            if (DesignModeEnabled)
            {
                DesignShowMenuOfType(CommandLinkType.RecordsList);
                return;
            }
            CancelMultipleSelection();
            SearchText = "";
            IsSearchVisible = isVisible;
            ShowToolbar = !IsSearchVisible;

            // Runs only while firstSearchDisplay is set, which OnSynchronized sets again, so every
            // record's search text is rebuilt after new data arrives.
            if (firstSearchDisplay)
            {
                firstSearchDisplay = false;
                updateItemsSearchText();
                updateItemsSearchText();
            }

            hideKeyboardIfNeed(isVisible);
        }

        /// <summary>
        /// True for auto-tap-all lists when a barcode scanner or scanning device is configured.
        /// </summary>
        bool dontRebuildInAutoBar => RecList?.MyCmdType == CommandType.AutoTapAll && AdvancedSettings.IsBarcodeScannerOrDevice;

        /// <summary>
        /// Recomputes the search text of each record in RecList; nothing happens when there is no
        /// list or item collection.
        /// </summary>
        void updateItemsSearchText()
        {            
            var items = RecList?.Items;
            if (items != null)
            {
                foreach (var li in items)
                {
                    li.UpdateSearchText();
                }                
            }
        }

        /// <summary>
        /// The flag is cleared before scheduling, so a shared file is attached only once. The
        /// attach runs on the main thread after a 100 ms delay.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();

            if (AutoAddShareFile && isFileSharingEnabled)
            {
                AutoAddShareFile = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(100);
                    await attachSharedFile();
                });
                // Search focus is requested here only on the shared-file path.
                FocusOnSearchIfNeed();
            }
        }

        /// <summary>
        /// Lists that auto-tap all records or show records on the phone pad send
        /// FocusOnSearchMessage, then may hide the keyboard.
        /// </summary>
        internal void FocusOnSearchIfNeed()
        {
            if (RecList?.MyCmdType == CommandType.AutoTapAll || RecList?.MyCmdType == CommandType.PhonePadShowRecords)
            {
                MessagingCenter.Send(this, FocusOnSearchMessage);
                hideKeyboardIfNeed(IsSearchVisible);
            }
        }

        /// <summary>
        /// Acts only for lists with HideKeyboardInAutoSearch while search is visible. The 100 ms
        /// wait runs on a worker thread, and the hide is then queued on the main thread, after a
        /// focus request sent just before.
        /// </summary>
        void hideKeyboardIfNeed(bool searchIsVisible)
        {
            if (RecList != null && RecList.HideKeyboardInAutoSearch && searchIsVisible)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(100);
                    Device.BeginInvokeOnMainThread(() => DependencyService.Get<ISystemMethods>().HideKeyboard());
                });
            }
        }

        /// <summary>
        /// Releases design records, cached filter results, calendar, lookup and filter commands,
        /// toolbar items, the record-changed handler, the record list and the messaging
        /// subscriptions. RecList and Items are null afterwards. OnSynchronized also calls this
        /// when OnSyncShouldDie is true.
        /// </summary>
        public override void OnDisappearing()
        {
            base.OnDisappearing();
            disposeDesignRecords();            
            lastFilteredItems = null;
            _plusweek = _minusweek = _minusday = _choosedate = _plusday = null;           
            App.RecordChanged -= OnRecordChanged;
            disposeRecordList();
            ListCellLabel.ResetDragDestination();
            ToolbarItems.Clear();
            _lookupCommand = null;
            _filterCommand = null;
            _choosedate = null;
            MessagingCenter.Unsubscribe<BaseViewModel>(this, SendSortEventName);
            MessagingCenter.Unsubscribe<Entity>(this, SendFilterEventName);
            MessagingCenter.Unsubscribe<object>(this, SendUpdateAndSortListName);
            MessagingCenter.Unsubscribe<object>(this, SendSharingEnabledMessage);
        }

        /// <summary>
        /// Items and the toolbar reference record are cleared before the null check, so they are
        /// reset even when RecList is already gone; that case is only logged.
        /// </summary>
        void disposeRecordList()
        {
            Items = null;
            ToolbarReferenceRecord = null;
            if (RecList == null)
            {
                Logger.AddMessageToLog(Title + " has null record reference while dispose", false, false, false);
                return;
            }
            RecList.Dispose();
            RecList = null;
        }

        /// <summary>
        /// Restores the stored text into SearchText first, because DBSearch reads SearchText.
        /// </summary>
        public async Task RunDbSearchWithLastSearchText()
        {
            SearchText = lastDBSearchSearchText;
            await DBSearch();
        }

        /// <summary>
        /// Clears the menu filter, runs the list's database search command for RecList.Reference,
        /// and stores the text for RunDbSearchWithLastSearchText. It then resets filters and cached
        /// results, rebuilds RecList with the current search terms, and refreshes Items and filters
        /// on a worker thread. When the command's link type is CloseList, the search text is
        /// cleared at the end.
        /// </summary>
        public virtual async Task DBSearch()
        {
            resetMenuFilter(false, false, true);
            var cmd = RecList.GetDbSearchCommand();
            if (cmd != null)
            {
                await cmd.Execute(RecList.Reference);
            }
            // dbSearchFirstAppearance stays set until a search with non-empty text has run.
            if (dbSearchFirstAppearance && !string.IsNullOrEmpty(this.SearchText))
            {
                dbSearchFirstAppearance = false;
            }
            lastDBSearchSearchText = SearchText;
            resetFilters();
            ResetLastFilteredItems();

            var terms = this.GetSearchTermsFromText();
            this.RecList.RebuildAll(terms, true);

            await Task.Run(() => {
                rebuildItems();
                if (string.IsNullOrEmpty(this.SearchText))
                {
                    RecalculateLineBreak();
                }
                initFilter();
                if (cmd != null && cmd.LinkType == CommandLinkType.CloseList)
                {
                    SearchText = string.Empty;
                }
            });
        }

        /// <summary>
        /// Base synchronization handling runs first, then the list-specific handling in the
        /// overridable OnSynchronized.
        /// </summary>
        internal override void Synchronize(object sender, SynchronizedEventArgs e)
        {
            base.Synchronize(sender, e);
            OnSynchronized(sender, e);
        }

        /// <summary>
        /// Drops share and filter caches and re-arms the first search display, then refreshes the
        /// parent record when its row came back in the synced data. It then either only signals
        /// related changes or rebuilds the list, commands, items and title bar icons. If the parent
        /// record no longer exists afterwards, the navigation stack is flagged invalid and this
        /// view model is marked for removal.
        /// </summary>
        protected virtual void OnSynchronized(object sender, SynchronizedEventArgs e)
        {
            if (OnSyncShouldDie(e))
            {
                OnDisappearing();
                return;
            }
            if (e?.DataSet?.Tables == null || RecList == null)
            {
                return;
            }

            _shareableList = null;
            ResetLastFilteredItems();
            firstSearchDisplay = true;
            navigationEnabled = null;

            // RefreshPK with the client changes runs before PK is read, so the lookup below uses
            // the key after those changes.
            if (RecList.ParentRecord != null)
            {
                RecList.ParentRecord.RefreshPK(e.DataSet.ClientChanges);
                Table tab = e?.DataSet?.Tables?.FirstOrDefault(tt => tt.Name.Equals(RecList.ParentRecord.TableName));
                TableColumn pkc = tab?.Columns?.FirstOrDefault(c => c != null && c.IsPK);
                var pk = RecList.ParentRecord.PK?.Value?.ToString();
                // The parent is reloaded only when a row of its table carries the same primary key
                // value, compared with Equals against the key's string form.
                if (tab != null && pkc != null && pk != null && tab.Rows.Any(rr => rr[pkc.Name].Equals(pk)))
                {
                    RecList.ParentRecord.Refresh(false);
                }
                setTitle();
            }

            // Lists without a primary key column stop here, after parent handling but before any
            // rebuild.
            var pkColumn = RecList.Columns?.FirstOrDefault(c => c != null && c.IsPK);
            if (pkColumn == null)
            {
                return;
            }

            RecList.UpdateNewAddedRecordsList();

            // The full rebuild is skipped only when no column has a query, no synced table has
            // this list's name, and no client change targets this table or a table whose father
            // name is this table. Example: changes only to an unrelated table end here with just
            // the related-change check.
            var inQuery = RecList.Columns.Any(c => !string.IsNullOrWhiteSpace(c?.ColumnQuery));
            var tableInSync = e.DataSet.Tables.FirstOrDefault(tt => !string.IsNullOrEmpty(tt?.Name) && tt.Name.Equals(RecList?.TableName));
            if (!inQuery && (tableInSync == null && !e.DataSet.ClientChanges.Any(cc => cc.TableName.Equals(RecList?.TableName) || BaseTable.GetFatherName(cc.TableName).Equals(RecList.TableName))))
            {
                // For subs and tables connected with query
                if (relatedChangeFound(e.DataSet.ClientChanges))
                {
                    MessagingCenter.Send(this, UpdateVisibleRecordsMessage);
                    OnPropertyChanged("RecordStatus");
                }
                return;
            }
            // Brings the clear-new-records command in line with the unread state before the list
            // is rebuilt.
            addRemoveClearNewRecordsCommand();

            RecList.RebuildAll(null, true, IsSearchVisible, !oldFilterEnabled);
            ReinitRecordCommands();
            rebuildItems(string.IsNullOrEmpty(SearchText));
            resetTitlebarIcons();
            MessagingCenter.Send(this, UpdateVisibleRecordsMessage);
            OnPropertyChanged("RecordStatus");
            if (RecList.ParentRecord != null && !RecList.ParentRecord.Exists())
            {
                // No record selected
                e.NavigationStackInvalid = needsToBeRemoved = true;
            }
        }

        /// <summary>
        /// Keeps at most one command named ClearNewCmdName. It is added when the list has unread
        /// new records and none is present, and removed when nothing is unread.
        /// </summary>
        void addRemoveClearNewRecordsCommand()
        {
            if (RecList == null || ToolbarItems == null)
            {
                return;
            }
            if (RecList.HasUnreadNewRecords)
            {
                if (!ToolbarItems.Any(c => c is CommandLink cl && ClearNewCmdName.Equals(cl.Name)))
                {
                    ToolbarItems.Add(createClearNewRecordsCommand(RecList?.TableName));
                }
            }
            else
            {
                if (ToolbarItems.Any(c => c is CommandLink cl && ClearNewCmdName.Equals(cl.Name)))
                { 
                    RemoveClearNewFromToolbarItems();
                }
            }
        }

        /// <summary>
        /// Refreshes search texts only while search is visible; RecList must then be non-null.
        /// </summary>
        void searchVisibleUpdateSearchText()
        {
            if (IsSearchVisible)
            {
                foreach (var li in RecList.Items)
                {
                    li.UpdateSearchText();
                }
            }
        }

        /// <summary>
        /// Applies one change to RecList.Items by primary key value. An insert or update for an
        /// unknown key creates a new record with that key and pending value, and an insert for a
        /// known key becomes an update. After the refresh, a missing row turns NA into a delete and
        /// makes an update a no-op. Non-deletes keep or add the record only if RecList.ShouldShow
        /// accepts it.
        /// </summary>
        void refreshRecord(CrudOp op, string value, string pendingValue = null)
        {
            var selItem = RecList.Items.FirstOrDefault(r => r.PK.Value.Equals(value));
            if ((op == CrudOp.Ins || op == CrudOp.Upd) && selItem == null)
            {
                selItem = new ListRecord(RecList);
                selItem.PK.Value = value;
                selItem.PK.PendingValue = pendingValue;
            }
            else if (op == CrudOp.Ins)
            {
                // It could be that table has Ins_Upd trigger. In that case, since record with pk already exist, it should be upd
                op = CrudOp.Upd;
            }
            if (selItem == null)
            {
                return;
            }
            // Refresh reports whether the row still exists in the table; its result drives the op
            // changes below.
            var isInTable = selItem.Refresh(false);
            if (!isInTable && op == CrudOp.NA)
            {
                op = CrudOp.Del;
            }
            if (!isInTable && op == CrudOp.Upd)
            {
                return;
            }
            selItem.UpdateSearchText();
            if (op == CrudOp.Del)
            {
                RecList.Items.Remove(selItem);
            }
            else
            {
                if (RecList.ShouldShow(selItem))
                {
                    if (op == CrudOp.Ins)
                    {
                        RecList.Items.Add(selItem);
                    }
                    else if (op == CrudOp.Upd)
                    {
                        // Sometimes primary key of a record being updated might get changed...
                        if (!RecList.Items.Any(r => r.PK.Value.Equals(value)))
                        {
                            RecList.Items.Add(selItem);
                        }
                    }
                }
                else
                {
                    // A record created for an insert was never added to the list, so only existing
                    // records need removing.
                    if (op != CrudOp.Ins)
                    {
                        RecList.Items.Remove(selItem);
                    }
                }
            }
        }
        #region Calendar view
        public bool IsCalendarMode
        {
            get
            {
                return _isCalendarMode;
            }
            set
            {
                SetProperty(ref _isCalendarMode, value);
            }
        }

        /// <summary>
        /// Every assignment updates the title and rebuilds Items, even when the date is unchanged;
        /// the setter raises no property change itself.
        /// </summary>
        public DateTime CalendarPivotDate
        {
            get
            {
                return _calendarPivotDate;
            }
            set
            {
                _calendarPivotDate = value;
                setTitle();
                rebuildItems(string.IsNullOrEmpty(SearchText));
            }
        }

        /// <summary>
        /// Flips calendar mode and its toolbar icon. Entering it moves to today through
        /// CalendarPivotDate, whose setter rebuilds. Leaving it resets the title, cached filter
        /// results and Items. The choice is stored per list name and active connection name.
        /// </summary>
        void ToggleCalendarMode()
        {
            if (DesignModeEnabled)
            {
                DesignShowMenuOfType(CommandLinkType.RecordsList);
                return;
            }
            this.IsCalendarMode = !this.IsCalendarMode;
            if (calendarCmd != null)
            {
                calendarCmd.MenuItemIcon = this.IsCalendarMode ? "calendarActive" : calendarIconName;
            }
            if (this.IsCalendarMode)
            {
                CalendarPivotDate = DateTime.Today;
            }
            else
            {
                setTitle();
                ResetLastFilteredItems();
                rebuildItems(string.IsNullOrEmpty(SearchText));
            }
            Preference.UpdateState(RecList.Name + (Connection.ActiveConnection != null ? Connection.ActiveConnection.Name : string.Empty), IsCalendarMode);
        }

        /// <summary>
        /// Created on first use and reused; OnDisappearing clears the field, so a new command is
        /// made next time, as with the other day-step commands.
        /// </summary>
        public ICommand MinusWeekCommand
        {
            get
            {
                return _minusweek ?? (_minusweek = new Xamarin.Forms.Command(() =>
                {
                    addDaysToCalendar(-7);
                }));
            }
        }

        public ICommand MinusDayCommand
        {
            get
            {
                return _minusday ?? (_minusday = new Xamarin.Forms.Command(() =>
                {
                    addDaysToCalendar(-1);
                }));
            }
        }

        public ICommand PlusDayCommand
        {
            get
            {
                return _plusday ?? (_plusday = new Xamarin.Forms.Command(() =>
                {
                    addDaysToCalendar(1);
                }));
            }
        }

        public ICommand PlusWeekCommand
        {
            get
            {
                return _plusweek ?? (_plusweek = new Xamarin.Forms.Command(() =>
                {
                    addDaysToCalendar(7);
                }));
            }
        }

        /// <summary>
        /// Moves the pivot by whole days, e.g. seven forward for PlusWeekCommand, and triggers the
        /// setter's rebuild.
        /// </summary>
        void addDaysToCalendar(int days)
        {
            CalendarPivotDate = CalendarPivotDate.AddDays(days);
        }

        /// <summary>
        /// The picker starts at today; a cancelled popup or a non-DateTime result leaves the pivot
        /// unchanged.
        /// </summary>
        public ICommand ChooseDateCommand
        {
            get
            {
                return _choosedate ?? (_choosedate = new Xamarin.Forms.Command(async () =>
                {
                    PopupDatetimeModel pdm = new PopupDatetimeModel(ColType.Date, DateTime.Today, "choosedate".translateDictKey(), false, 1);
                    var ret = await pdm.Present();
                    if (ret != null && ret is DateTime)
                    {
                        CalendarPivotDate = (DateTime)ret;
                    }
                }));
            }
        }
        #endregion

        #region gallery

        /// <summary>
        /// Tablets and UWP allow up to 9 cells per row, other devices up to 3.
        /// </summary>
        int galleryMaxCellsNumber => (Device.Idiom == TargetIdiom.Tablet ||  Device.RuntimePlatform == "UWP") ? 9 : 3;

        /// <summary>
        /// Lists without pictures always use 1. Otherwise the stored value is used when it lies
        /// between 1 and the device maximum, and any missing, unparsable or out-of-range value
        /// falls back to 1; e.g. a stored 6 on a phone becomes 1.
        /// </summary>
        void initGalleryState()
        {
            if (!HasPicture)
            {
                CellsInRow = 1;
                return;
            }
            var numString = Preference.GetValue(this.listGalleryCellsNumberState, null, galleryStateCellsNumberKey);
            int num = -1;
            int.TryParse(numString, out num);
            num = (num <= galleryMaxCellsNumber && num > 0) ? num : 1;
            CellsInRow = num;
        }

        string listGalleryCellsNumberState => getListStateString(galleryStateCellsNumberKey);

        string listGalleryViewModeState => getListStateString(galleryViewModeKey);

        /// <summary>
        /// The key is the given prefix plus the list name plus the active connection name, so each
        /// list keeps its own setting per connection.
        /// </summary>
        string getListStateString(string s)
        {
            return s + RecList.Name + (Connection.ActiveConnection != null ? Connection.ActiveConnection.Name : string.Empty);
        }

        /// <summary>
        /// Reads never return less than 1, even before any value has been set.
        /// </summary>
        public int CellsInRow
        {
            get
            {
                return _cellsInRow > 0 ? _cellsInRow : 1;
            }
            private set
            {
                this.SetProperty(ref _cellsInRow, value);
            }
        }

        public override bool IsGalleryMode => RecList?.IsGalleryMode ?? false;

        /// <summary>
        /// Loaded on first read: lists without pictures get NoImage, and the others get the stored
        /// mode. Setting it also switches RecList's gallery flag and raises IsGalleryMode, which
        /// reads that flag.
        /// </summary>
        public GalleryViewMode GalleryImageState
        {
            get
            {
                if (!_galleryImageState.HasValue)
                {
                    if (!HasPicture)
                    {
                        _galleryImageState = GalleryViewMode.NoImage;
                    }
                    else
                    {
                        var stateString = Preference.GetValue(listGalleryViewModeState, null, galleryViewModeKey);
                        var state = GalleryViewMode.NoImage;
                        Enum.TryParse(stateString, out state);
                        _galleryImageState = state;
                    }
                }
                return _galleryImageState.Value;
            }
            set
            {
                if (RecList != null)
                {
                    RecList.IsGalleryMode = value != GalleryViewMode.NoImage;
                }
                this.SetProperty(ref _galleryImageState, value);
                OnPropertyChanged("IsGalleryMode");
            }
        }

        /// <summary>
        /// Opens the gallery layout options at the top right. In design mode the design menu is
        /// shown instead, and when app settings restrict either gallery preference, an error
        /// message replaces the menu.
        /// </summary>
        protected override async void toggleGalleryMode()
        {
            if (RecList == null)
            {
                return;
            }
            if (DesignModeEnabled)
            {
                DesignShowMenuOfType(CommandLinkType.RecordsList);
                return;
            }
            if (AppSettings.HasAppSettings)
            {
                if (AppSettings.IsRestricted(galleryStateCellsNumberKey) || AppSettings.IsRestricted(galleryViewModeKey))
                {
                    await App.INSTANCE.ShowErrorAndWait(AppSettings.RestrictedMessage);
                    return;
                }
            }
            await showIconsOptions(createGalleryItems(), galleryOptionsTitle, PopupPosition.TopRight);
        }
        #endregion
    }
}
