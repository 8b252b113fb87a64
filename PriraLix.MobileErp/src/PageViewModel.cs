/*
 * Drives one record page. Init takes a Page, builds Items from the record's shown fields, and
 * chooses the OK/Cancel bar, the toolbars and the start edit mode. Taps and barcode scans become
 * field values. In auto-line modes, FindNextFocus then moves through the empty fields and drains a
 * static queue of scanned strings that every instance shares. Every way out of edit mode goes
 * through stopEdit, which validates, saves, syncs and then navigates back or calls Init again on
 * the next, previous or new record. Record-changed and sync events refresh the page or mark it for
 * removal. In the designer app, fields and toolbar commands are reordered and shown or hidden by
 * editing per-field and per-command design records.
 */
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
namespace PriraLix.MobileErp
{
    public class PageViewModel : BaseViewModel, IScanHandle
    {

        #region constants

        /// <summary>
        /// Starts empty and can only be replaced from inside this class.
        /// </summary>
        internal List<Change> DesignModeChanges { get; private set; } = new List<Change>();

        /// <summary>
        /// MessagingCenter message name sent by sendUpdateItems; its bool payload is true when
        /// stopEdit has just called Init again on a new record.
        /// </summary>
        public const string UpdateItemsMessage = "UpdateItemsMessage";
        /// <summary>
        /// MessagingCenter message a Record sends with a TriggerActions value;
        /// triggerActionMessageSubscription turns it into a stopEdit call when the sender equals
        /// this page's record.
        /// </summary>
        public const string TriggerActionEventName = "TriggerActionEventName";

        /// <summary>
        /// Polling limit for AwaitPageFieldAsyncTask: the loop breaks only once the counter exceeds
        /// 240, so it waits at most 241 periods of PageFieldAwaitTime, about 60.25 seconds.
        /// </summary>
        internal const int MaxPageFieldAwaitCount = 240;
        /// <summary>
        /// Milliseconds between polls. It is used by AwaitPageFieldAsyncTask, by
        /// ensureTrigersFinish and by the navigation wait in tryToFocus.
        /// </summary>
        internal const int PageFieldAwaitTime = 250;

        #endregion constants

        #region properties
        private bool _isEditMode;
        /// <summary>
        /// True while the record is being edited. startEdit and the page's StartInEditMode set it;
        /// the Ok/Cancel and back-navigation paths of stopEdit clear it. Taps and the focus logic
        /// act only while it is true.
        /// </summary>
        public bool IsEditMode
        {
            get
            {
                return _isEditMode;
            }

            protected set
            {
                SetProperty(ref _isEditMode, value);
            }
        }
        private OkCancelMode _okCancelMode;
        /// <summary>
        /// Chosen in Init from the page's ButtonMode or its command type; initReplacementButtons
        /// may switch it to CustomMode.
        /// </summary>
        public OkCancelMode OkCancelMode
        {
            get
            {
                return _okCancelMode;
            }

            set
            {
                SetProperty(ref _okCancelMode, value);
            }
        }


        private ICommand _itemTappedCommand;

        /// <summary>
        /// Read only as a stop condition in continueWithScannedStrings; when true, queued scans are
        /// not drained.
        /// </summary>
        private bool continueScan = false;
        private ICommand _errorTappedCommand;
        private ICommand _editOkCommand;
        private ICommand _editNextCommand;
        private ICommand _editPrevCommand;
        private ICommand _editNewCommand;
        private ICommand _editCancelCommand;
        private ICommand _nextOrNewCommand;
        /// <summary>
        /// Backing field for TitleDotsCommand. While it is null, the property builds a new command
        /// on every get.
        /// </summary>
        public Xamarin.Forms.Command titleDotsCommand;

        /// <summary>
        /// Re-entrancy guard for stopEdit. It also blocks queued scans from being drained and new
        /// scans from starting a drain while an exit is under way.
        /// </summary>
        private bool isStopping;

        /// <summary>
        /// FIFO queue of scanned texts. It is static, so every PageViewModel shares it: ExecuteScan
        /// appends, enterTextToCurrentFocus removes from the front, and Reset clears it for all
        /// pages.
        /// </summary>
        private static List<string> scannedStrings = new List<string>();

        /// <summary>
        /// Null when there is no page or record.
        /// </summary>
        public string ErrorMessage => myRec?.ErrorMessage;


        #endregion properties

        #region parameters
        public Page myPage { get; set; }
        /// <summary>
        /// Derived from myPage, so it stays null until Init assigns a page.
        /// </summary>
        protected PageRecord myRec => myPage?.Rec;
        /// <summary>
        /// Set in Init from the command type's IsAutoFocus. It turns on automatic advance to the
        /// next empty field and the filling of fields from queued scans.
        /// </summary>
        public bool IsAutoLine { get; private set; }
        /// <summary>
        /// Copied from the page in Init. When true, FindNextFocus only focuses the next empty field
        /// and does not open its picker or lookup through fieldTapped.
        /// </summary>
        public bool NoAutoChoose { get; private set; }

        #endregion parameters

        #region Constructors

        public PageViewModel()
        {
            HasTitleOnToolbar = false;
        }

        /// <summary>
        /// Makes tryToFocus do its initial focus at most once per instance.
        /// </summary>
        bool firstTimeFocus = true;

        #endregion Constructors

        #region overriten

        public override void OnAppearing()
        {
            base.OnAppearing();
            tryToFocus();
        }
        /// <summary>
        /// Runs only on the first appearance in edit mode. It waits while navigation is still in
        /// progress, at most 5 × 250 ms = 1.25 s, then lets FindNextFocus(null) pick the first
        /// field.
        /// </summary>
        private void tryToFocus()
        {
            if (!firstTimeFocus || !IsEditMode) return;
            firstTimeFocus = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                int maxAttempts = 5;
                while ((App.INSTANCE != null) && (App.INSTANCE.NavigationInProgress) && (maxAttempts > 0))
                {
                    await Task.Delay(PageFieldAwaitTime);
                    maxAttempts--;
                }
                await FindNextFocus(null);
            });
        }
        #endregion overriten

        #region ~commands

        /// <summary>
        /// Built lazily; disposeCurrent sets it to null, so it is rebuilt when it is next read.
        /// </summary>
        public override ICommand ItemTappedCmd => _itemTappedCommand ?? (_itemTappedCommand = new Command<Field>(async (field) => await fieldTapped(field)));

        /// <summary>
        /// Gets a new value according to the kind of field, checked in this order: an auto-barcode
        /// field without a hardware scanner uses a camera scan, a lookup field runs its lookup
        /// command, a date field opens a picker, a bool field toggles, and a popup field opens a
        /// text entry. Any other field leaves newVal null and runs no triggers. In auto-line mode
        /// focus then moves on.
        /// </summary>
        private async Task fieldTapped(Field field)
        {
            // Field taps are ignored while the layout designer is active.
            if (DesignModeEnabled)
                return;

            // Tapping outside edit mode, or tapping a read-only field, only blinks the edit button
            // as a hint.
            if (!IsEditMode || !(field is PageField pf) || pf.IsReadonly)
            {
                blinkEditButton();
                return;
            }

            // Items can be replaced by Init or reinitItems while a view still shows older fields;
            // such a tap is logged and dropped.
            if (Items != null && !Items.Contains(pf))
            {
                Logger.AddMessageToLog($"PVM: fieldTapped: pagefield {pf.Title};{pf.DisplayText} is not in current Items fo VM. This probably means that items still not updated", false);
                return;
            }

            bool runTriggers = false;
            object newVal = null;
            // The soft keyboard is closed before any picker, scanner or popup opens.
            DependencyService.Get<ISystemMethods>().HideKeyboard();
            // runTriggers becomes true even when the scan returned nothing, so in that case
            // RunTriggers is called with a null value.
            if (pf.IsAutoBarcode && !AdvancedSettings.IsBarcodeScannerOrDevice)
            {
                string barcode = await Peripherals.BarcodeScan();
                if (!string.IsNullOrEmpty(barcode))
                {
                    App.INSTANCE.LastInputType = InputType.BarcodeScan;
                    newVal = Field.ValueFromString(barcode, pf.Type);
                }

                runTriggers = true;
            }
            else if (!string.IsNullOrEmpty(pf.LookupCmd))
            {
                // The lookup command sets the value itself, so no triggers run here.
                await ExecuteTap(pf);
                runTriggers = false;
            }
            else if (pf.Type.IsDate())
            {
                newVal = await pf.executeDateCmd();
                App.INSTANCE.LastInputType = InputType.Choose;
                runTriggers = newVal != null;
            }
            else if (pf.Type == ColType.Bool)
            {
                // A null value or empty text counts as false. For example, a null field toggles to
                // true.
                bool currVal = pf.FieldValue != null && !string.IsNullOrEmpty(pf.ToString()) && (bool)pf.FieldValue;
                newVal = !currVal;
                runTriggers = true;
            }
            else if (pf.EditViaPopup)
            {

                // The popup starts from the pending value when one exists, otherwise from the
                // displayed text.
                var entry = await new PopupEntryDialogModel(pf.Title,
                        pf.PendingValue != null ? pf.PendingValue.ToString() : pf.DisplayText, true, false, null)
                {
                    BindingContext = pf
                }
                    .Present();
                App.INSTANCE.LastInputType = InputType.UserInput;
                if (entry != null)
                {
                    // An empty entry becomes the type's default value. Text for a non-string type
                    // is parsed into that type; string fields keep the entry as typed.
                    if (string.Empty.Equals(entry))
                        entry = pf.Type.defaultValue();
                    else if (entry is string entryString && (pf.Type != ColType.String))
                        entry = Field.ValueFromString(entryString, pf.Type);

                    newVal = entry;
                    runTriggers = true;
                }

            }

            // After the triggers, the field's display is refreshed and the title is rebuilt, since
            // the record title can depend on field values.
            if (runTriggers)
            {
                await pf.RunTriggers(newVal);

                pf.OnTextUpdated();

                Title = myPage?.RecordTitle;
            }

            // Not awaited, so the tap handler returns while focus moves on to the next empty
            // field.
            if (IsAutoLine)
            {
                FindNextFocus(field as PageField);
            }
        }

        /// <summary>
        /// Looks the button up by the icon names "edit" and "noedit", the two that
        /// reinitEditCommand assigns.
        /// </summary>
        private void blinkEditButton()
        {
            var pageView = App.INSTANCE.CurrentPage as PageView;
            if (pageView?.Toolbar?.Buttons != null)
            {
                var editButton = pageView.Toolbar.Buttons.Find(b => b.IconName.Equals("edit") || b.IconName.Equals("noedit"));
                editButton?.Blink();
            }
        }

        /// <summary>
        /// On Text pages the lookup runs against the page's reference record instead of its own
        /// record. The title is refreshed only when the lookup returns true.
        /// </summary>
        internal async Task ExecuteTap(PageField f)
        {

            if (f is null)
                return;

            if (await f.executeLookupCmd(myPage != null && myPage.PageType == PageType.Text ? myPage.myReference : myRec))
            {
                Title = myPage?.RecordTitle;
            }
        }

        /// <summary>
        /// Moves focus after a field is done, or starts it when currentField is null. Outside
        /// auto-line mode, and when the first editable field is not barcode-driven, it can only
        /// focus the first item. Otherwise it waits for field tasks, finds the next editable empty
        /// field, scrolls to it, focuses or taps it, and feeds it the next queued scan. When no
        /// such field remains on a next-or-new page with changes, it fires NextOrNewCommand.
        /// </summary>
        public async Task FindNextFocus(PageField currentField)
        {
            if (IsEditMode)
            {
                // First editable item, looked up only when starting from the top.
                PageField first = ((currentField == null) && (Items?.Count > 0)) ? Items.FirstOrDefault(f => (f != null) && f.IsEditable) : null;
                // When that first editable field takes barcodes, the fast path below runs even
                // without auto-line.
                bool skip = (first != null) && (first.IsAutoBarcode || first.IsBarcodeOnlyCommand);
                if (!IsAutoLine && !skip)
                {
                    // Uses Items[0] and not the first editable field; the checks below decide
                    // whether it actually gets focus.
                    var f = ((currentField == null) && (Items?.Count > 0)) ? Items[0] : null;
                    if (f != null && (myPage?.MyCmdType == CommandType.ShowSinglePage || myPage?.MyCmdType == CommandType.NewRecord))
                    {
                        if (f.IsEditable && f.ToShow && f.IsMandatory && (string.IsNullOrEmpty(f.LookupCmd)))
                            f.SetFocus();
                    }
                    return;
                }
                //here - we branch .. either self barcode scanning or fast lines

                //wait for completion of all text inputs
                bool textInsertedSuccessfully = await AwaitPageFieldAsyncTask();
                // A trigger error on the field just left keeps focus on that field.
                if (!textInsertedSuccessfully && currentField != null)
                {
                    currentField.SetFocus();
                    return;
                }

                // Despite its name, this ends up true only when the loop found an empty field to
                // move to.
                bool allPreviousFieldsAreFull = false;
                // The search starts after the current field. If currentField is not in Items,
                // IndexOf gives -1 and the search restarts at 0. For example, leaving the field at
                // index 2 searches from index 3.
                int currentIndex = currentField == null ? 0 : Items.IndexOf(currentField) + 1;
                for (int i = currentIndex; i < Items.Count; i++)
                {
                    var field = Items.ElementAt(i);
                    if (field == null || (field is PageField pageField && pageField.Disposed))
                        continue;

                    // Empty means null, empty text, or exactly the text of the type's default
                    // value. A field still holding its default therefore counts as empty and is
                    // revisited.
                    bool isEmpty = field.FieldValue == null ||
                                   string.IsNullOrEmpty(field.FieldValue.ToString()) ||
                                   field.FieldValue.ToString().Equals(field.Type.defaultValue().ToString());
                    // The assignment inside the condition records whether a target field was
                    // found; the loop breaks right after one is found.
                    if ((allPreviousFieldsAreFull = ((!field.IsReadonly) && isEmpty) && !field.IsSwitch))
                    {
                        await scrollPageToFieldCenter(field);
                        // Plain text entries and keyboard-tap fields only get focus. Pickers,
                        // lookups, toggles and camera-barcode fields are opened through
                        // fieldTapped unless NoAutoChoose is set.
                        if (field.IsAutoBarcode && AdvancedSettings.IsBarcodeScannerOrDevice)// setting the focus on the field will activate the barcode scanner
                        {
                            field.SetFocus();
                        }
                        else if (!NoAutoChoose && !field.IsTapKeyboard && !(field.IsEditable && !field.IsAutoBarcode))
                            await fieldTapped(field);
                        else
                            field.SetFocus();

                        // Once the target is chosen, the next queued scan, if any, is written into
                        // it, which continues the fill loop.
                        continueWithScannedStrings(field);

                        break;
                    }
                }


                //move from NEW operation to NEXTORNEW command when last field of NEW is left with value,
                // this means that one pressed on 'forward' button of keyboard while the last field had value
                if (myPage?.MyCmdType.NextOrNew() == true && !allPreviousFieldsAreFull && wereChanges())
                    NextOrNewCommand.Execute(null);
            }
        }

        /// <summary>
        /// Entry point for scanner input. The text is trimmed, a trailing device character is
        /// removed, and it is cut to the entry's MaxLength. In auto-line mode the text is queued
        /// and only the scan that finds the queue empty starts draining it. Otherwise the text goes
        /// straight into the field bound to the entry.
        /// </summary>
        public void ExecuteScan(Entry element, string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            // Read before any queueing, so that later steps see whether a field task was already
            // running when the scan arrived.
            bool anyInEditField = anyFieldInProgress;

            // A scan with no target entry is rejected unless this is an auto-line edit with a
            // field task running, so the queue can fill the fields in order.
            if (element == null) // may happen and we still want to fill since layout is known to be correct!
            {
                //but if this cannot work - then not edit and new line - alert
                if (!IsEditMode || !IsAutoLine || !anyInEditField)
                {
                    App.ShowNoInputError();
                    return;
                }
                //else - we let it pass to be FIFO filled as the only fields available
            }

            // Null when there is no element or its binding context is not a PageField.
            PageField element_bindingContext = ((element as BindableObject)?.BindingContext) as PageField;


            // With MaxLength 4, "ABCDE" becomes "ABCD". A null element gives 0, which means no
            // cut.
            string trimmedString = removeExtraText(text, element?.MaxLength ?? 0);

            //advanced version:
            if (IsAutoLine)
            {
                // A non-empty queue means a drain is already running; this scan only waits its
                // turn.
                bool isNextCachedString = scannedStrings.Count > 0; //scanned before (if zebra FIFO is server to second string and so on!)
                scannedStrings.Add(trimmedString);
                if (!isNextCachedString) //first is also in FIFO with itself, always
                {
                    // A null element also ends here, because Init builds Items without nulls. The
                    // text stays queued for a later drain.
                    if (Items != null && !Items.Contains(element_bindingContext))
                    {
                        Logger.AddMessageToLog($"PVM: ExecuteScan: pagefield {element_bindingContext?.Title}:{element_bindingContext?.DisplayText} is not in current Items fo VM, scan text: {trimmedString}. This probably means that items still not updated, text is still added to wait list", false);
                        return;
                    }
                    // No drain starts while a field task runs or stopEdit is under way; the text
                    // waits in the queue.
                    if (!anyInEditField && !isStopping)
                    {
                        continueWithScannedStrings(element_bindingContext);
                    }
                }
            }
            else // no auto-line - only the single current page text-field has its text updated on each scan (as is the case with quantity fields!)
            {
                // Fire-and-forget: the value is set without waiting.
                _ = enterTextToCurrentFocus(element_bindingContext, trimmedString);
            }

            if (element != null)
                element.IgnoreKeyboard = false;

            NotificationsViewModel.MakeNotification(true);
        }

        /// <summary>
        /// When text is given, it is used directly and the queue is untouched. When text is null,
        /// the front of the queue is taken and removed, even if that string is empty. Returns true
        /// only when a non-empty value was written to the field.
        /// </summary>
        private async Task<bool> enterTextToCurrentFocus(PageField pf, string text = null)
        {
            if (pf == null) return false;

            string currentString = text ?? scannedStrings.FirstOrDefault();
            App.INSTANCE?.AddDebugMessage($"PVM: enterTextToCurrentFocus, pf: {pf.Title}, text: {currentString}");
            if (text == null && scannedStrings.Count > 0)
                scannedStrings.RemoveAt(0);

            if (pf != null && !string.IsNullOrEmpty(currentString))
            {
                await pf.SetValue(currentString);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the static queue, so pending scans of every PageViewModel are dropped.
        /// </summary>
        public void Reset()
        {
            scannedStrings.Clear();
        }

        /// <summary>
        /// One step of the scan-fill loop. It writes the front of the queue into pf, and
        /// FindNextFocus(pf) then picks the next empty field and calls back here. Queued scans
        /// therefore fill consecutive empty fields until the queue is empty or a stop condition
        /// holds.
        /// </summary>
        private async void continueWithScannedStrings(PageField pf)
        {
            if (continueScan || (pf == null) || !IsAutoLine || (scannedStrings.Count == 0) ||
                anyFieldInProgress || isStopping)
            {
                App.INSTANCE?.AddDebugMessage($"PVM: continueWithScannedStrings stop, continueScan: {continueScan}, pf == null: {pf == null}, !IsAutoLine: {!IsAutoLine}, scannedStrings.Count == 0: {scannedStrings.Count == 0}, anyFieldInProgress: {anyFieldInProgress}, isStopping: {isStopping}");
                return;
            }

            if (await enterTextToCurrentFocus(pf))
            {
                await FindNextFocus(pf);
            }
        }
        /// <summary>
        /// One trailing character is removed when the text ends with the configured device
        /// character. The text is cut only when a positive maxLength is reached or exceeded.
        /// </summary>
        private string removeExtraText(string text, int maxLength)
        {
            string res = text?.Trim();
            string barcodeChar = Preference.GetValue(AdvancedSettings.BarcodeDeviceChar);
            if (res != null && !string.IsNullOrEmpty(barcodeChar) && res.EndsWith(barcodeChar))
                res = res.Substring(0, res.Length - 1);
            if (res != null && maxLength > 0 && res.Length >= maxLength)
                res = res.Substring(0, maxLength);
            return res;
        }

        /// <summary>
        /// Does nothing when the current page is not a PageView.
        /// </summary>
        private async Task scrollPageToFieldCenter(PageField field)
        {
            var pageView = App.INSTANCE?.CurrentPage as PageView;
            if (pageView == null)
                return;

            await pageView.ScrollFieldToCenter(field);
        }

        /// <summary>
        /// Outside edit mode, tapping the error runs the "ChangeLog" command.
        /// </summary>
        public virtual ICommand ErrorTappedCmd => _errorTappedCommand ?? (
            _errorTappedCommand = new Xamarin.Forms.Command(async () =>
            {
                if (!IsEditMode) //in edit mode tapping the red error field does nothing - the user may be tapping mistakenly
                    //and get him out of edtor with no reason these days!!
                    await new Command("ChangeLog").Execute(null);
            }
            ));

        /// <summary>
        /// Each edit button ends in stopEdit with its own action. The commands are cached;
        /// disposeCurrent sets all of them except NextOrNewCommand to null.
        /// </summary>
        public virtual ICommand EditOkCommand => _editOkCommand ?? (
            _editOkCommand = new Xamarin.Forms.Command(async () => await stopEdit(ActionButtons.Ok)));

        public virtual ICommand EditNextCommand => _editNextCommand ?? (
            _editNextCommand = new Xamarin.Forms.Command(async () => await stopEdit(ActionButtons.Next)));

        public virtual ICommand EditPrevCommand => _editPrevCommand ?? (
            _editPrevCommand = new Xamarin.Forms.Command(async () => await stopEdit(ActionButtons.Prev)));

        public virtual ICommand EditNewCommand => _editNewCommand ?? (
            _editNewCommand = new Xamarin.Forms.Command(async () => await stopEdit(ActionButtons.New)));

        public virtual ICommand EditCancelCommand => _editCancelCommand ?? (
            _editCancelCommand = new Xamarin.Forms.Command(async () => await stopEdit(ActionButtons.Cancel)));

        public virtual ICommand NextOrNewCommand => _nextOrNewCommand ?? (
            _nextOrNewCommand = new Xamarin.Forms.Command(async () => await stopEdit(ActionButtons.NextOrNew)));

        /// <summary>
        /// Standard and Edit links marked ShowInEditMode, ordered by LinkOrder. The designer app
        /// also adds the edit-mode design command when the toolbar holds the design command. A new
        /// list is built on every get.
        /// </summary>
        public IEnumerable<CommandLink> EditModeCommands
        {
            get
            {
                var cmds = myPage?.Commands != null
                    ? myPage.Commands.Where(c => (c != null) && ((c.LinkType == CommandLinkType.Standart) || (c.LinkType == CommandLinkType.Edit))
                        && c.ShowInEditMode).OrderBy(c => c.LinkOrder).ToList()
                    : new List<CommandLink>();
                if (App.IsDesignApp && ToolbarItems.Contains(designModeCommand))
                    cmds.Add(designModeCommandEditMode);
                return cmds;
            }
        }

        /*ON PAGE, 3 dots*/
        public Xamarin.Forms.Command TitleDotsCommand => titleDotsCommand ?? new Xamarin.Forms.Command(async () => await new PopupMenuModel(EditModeCommands, null, App.INSTANCE.CurrentViewModel == null ? null : App.INSTANCE.CurrentViewModel.ToolbarReferenceRecord).Present());

        /// <summary>
        /// Rebuilds the command list on each read; the menu is available only in edit mode.
        /// </summary>
        public bool EditTitleMenuAvaliable
        {
            get
            {
                var cmds = EditModeCommands;
                return IsEditMode && (cmds != null) && cmds.Count() > 0;
            }
        }

        public bool AutoSync => myPage.AutoSync;

        /*MAKE SUBMIT ON PAGE*/
        protected bool SendEventOnExit;

        #region lazy_view_support
        /// <summary>
        /// Clears the floating-button cache so it is rebuilt with the edit-mode filter.
        /// </summary>
        void startEdit()
        {
            IsEditMode = true;
            _floatingButtonCommands = null;
        }

        /// <summary>
        /// When changes exist, the user is asked to save them. A refusal leads to stopEdit(Cancel),
        /// which, with the changes still pending, asks its own discard question.
        /// </summary>
        public async Task ExitEditMode()
        {
            if (!IsEditMode)
                return;

            var saveChanges = wereChanges();
            if (saveChanges)
                saveChanges = await App.INSTANCE.ShowWarningAndWait(Translate.getTranslation("edit_mode_save_changes"), "warning_title", true, OkCancelMode.None, null, false, true);
            await stopEdit(saveChanges ? ActionButtons.Ok : ActionButtons.Cancel);
        }

        #endregion

        #region FAB
        private IEnumerable<CommandLink> _floatingButtonCommands;
        /// <summary>
        /// Cached list of up to 7 floating-button commands. In edit mode only ShowInEditMode ones
        /// are kept; on a read-only page, commands not valid for the record are dropped. Commands
        /// without an icon get "file_unknown".
        /// </summary>
        public override IEnumerable<CommandLink> FloatingButtonCommands
        {
            get
            {
                if (_floatingButtonCommands == null)
                {
                    // Without commands an empty list is returned and nothing is cached.
                    if (myPage?.Commands == null)
                        return new List<CommandLink>();

                    //get the first commands according to the number available on the design
                    _floatingButtonCommands = myPage.Commands.Where(c => c.LinkType == CommandLinkType.FloatingButton && !isReadOnly(c) && ((IsEditMode && c.ShowInEditMode) || !IsEditMode)).Take(7);
                    // The cache holds a LINQ query, so every enumeration re-runs the filter
                    // against the current state.
                    foreach(var cmd in _floatingButtonCommands)
                    {
                        if (string.IsNullOrEmpty(cmd.Icon))
                            cmd.Icon = "file_unknown";
                    }
                }

                return _floatingButtonCommands;
            }
        }

        /// <summary>
        /// On an editable page nothing is filtered out; on a read-only page a command is hidden
        /// when it is not valid for the record.
        /// </summary>
        private bool isReadOnly(CommandLink cmd)
        {
            if (notReadOnly())
                return false;

            return cmd is object && !(cmd.IsValidForRecord(myRec));
        }
        #endregion

        #endregion  ~commands

        #region ~sync events

        /// <summary>
        /// Always unsubscribes first, so repeated Init calls leave at most one handler. The trigger
        /// action is passed on to stopEdit, which then skips its discard dialog.
        /// </summary>
        private void triggerActionMessageSubscription(bool subscribing)
        {
            MessagingCenter.Unsubscribe<Record, TriggerActions>(this, TriggerActionEventName);

            if (subscribing)
                MessagingCenter.Subscribe<Record, TriggerActions>(this, TriggerActionEventName, async (sender, t) =>
                {
                    if (sender?.Equals(myRec) ?? false)
                    {
                        // Save and SaveAndBack map to Ok, SaveAndNext to Next, SaveAndNew to New;
                        // every other value maps to Cancel.
                        var action = (t == TriggerActions.Save || t == TriggerActions.SaveAndBack)
                            ? ActionButtons.Ok
                            : t == TriggerActions.SaveAndNext ? ActionButtons.Next
                            : t == TriggerActions.SaveAndNew ? ActionButtons.New
                            : ActionButtons.Cancel;
                        await stopEdit(action, t);
                    }
                }
                );
        }
        #endregion // ~sync events

        #region ~updates to UI

        /// <summary>
        /// Polls until no field task runs or the limit is reached, then reports whether the
        /// triggers finished without error. The error flag is cleared as it is read, so a second
        /// call returns true unless a new error occurs. Without fields or a record it returns true.
        /// </summary>
        internal async Task<bool> AwaitPageFieldAsyncTask()
        {
            if (Fields == null) return true;
            if (myRec == null) return true;

            int periods = 0;
            var inProgress = anyFieldInProgress;
            while (inProgress)
            {
                if (periods > MaxPageFieldAwaitCount) break; //so app wouldn't block in somekind of a loop
                await Task.Delay(PageFieldAwaitTime);
                inProgress = anyFieldInProgress;
                ++periods;
            }
            // The record can be gone once the wait ends; that also counts as success.
            if (myRec == null) return true;

            var res = !myRec.RunTriggersHadError;
            myRec.RunTriggersHadError = false;

            return res;
        }

        /// <summary>
        /// True while any page field, shown or hidden, has an async task running.
        /// </summary>
        private bool anyFieldInProgress => Fields?.Any(pf => pf?.TaskInProgress == true) ?? false;

        /// <summary>
        /// True only for a new record whose every pending change is empty or the type default,
        /// while no non-key field already holds a value. For example, a new line where quantity was
        /// typed and then cleared back to its default returns true, and stopEdit refuses to save
        /// it.
        /// </summary>
        protected bool changedRecordToEmpty()
        {
            if (!myRec.IsNewRecord) return false;

            // A non-key field that already has a value and no pending change means the record is
            // not empty.
            if (Fields?.Any(pf => pf != null && !pf.IsFK && !pf.IsPK && pf.Value != null && pf.PendingValue == null) == true)
                return false;

            var changedFields = Fields?.Where(pf => pf.PendingValue != null && !pf.PendingValue.Equals(pf.Value) && !pf.IsFK && !pf.IsPK);
            if (!changedFields.Any()) return false;

            var changedToValues = changedFields.Where(pf =>
            {
                var text = pf.PendingValue.ToString();
                return (text != null) && !string.IsNullOrEmpty(text) && !text.Equals(pf.Type.defaultValue().ToString());
            });

            return !changedToValues.Any();
        }

        /// <summary>
        /// Checks Items in display order; the error names the first mandatory field that is empty.
        /// </summary>
        protected async Task<bool> checkMandatoryFields()
        {
            var pageField = Items.FirstOrDefault(f => f != null && f.IsMandatory && f.IsEmpty);

            if (pageField != null)
            {
                await App.INSTANCE.ShowErrorAndWait(
                    string.Format(TranslateExtensions.translateDictKey("mandatory_field_missing"), pageField.Title), false);

                return false;
            }
            else return true;
        }

        internal bool IsStopping => isStopping;

        /// <summary>
        /// True when the previous view model is a list whose parent record is the same as this
        /// record's parent. Only then do Next and Prev move within that list.
        /// </summary>
        private bool hasListAsParent()
        {
            var prevVM = App.INSTANCE.PrevViewModel as RecordListViewModel;
            var listParent = prevVM?.RecList?.ParentRecord;

            return (listParent != null) && myRec != null && myRec.ParentRecord == prevVM.RecList.ParentRecord;
        }

        /// <summary>
        /// Central exit path for every edit action. Returns false and stays in edit mode when a
        /// guard fails: already stopping, popup open, trigger error, missing mandatory field, empty
        /// new record, no next/previous record, or the user declines. The finally block clears
        /// isStopping when this call set it, and IgnoreOnBindingContextChanged, including after an
        /// exception.
        /// </summary>
        protected virtual async Task<bool> stopEdit(ActionButtons action, TriggerActions triggerAction = TriggerActions.None,
            bool ignoreNeedBack = false)
        {
            // Captured before action can be rewritten to Cancel or New; it steers SendEventOnExit
            // and the flags passed to saveChanges.
            bool isNextOrNew = action == ActionButtons.NextOrNew;
            // Lets the finally block clear only a guard that this call set, so a rejected nested
            // call cannot release the first call's guard.
            bool ownsStopping = false;
            try
            {
                // In the designer, Ok saves the design changes and any other action discards them.
                if (DesignModeEnabled)
                {
                    await stopDesignEdit(action == ActionButtons.Ok);
                    return true;
                }

                // The previous layout mode is restored only when this view model calls Init again
                // on a new record; every other path leaves it false.
                bool uiState = UseFastLayouts;
                UseFastLayouts = false;

                if (isStopping)
                {
                    Logger.AddMessageToLog($"PVM: record: {myRec.Description} stopEdit(): isStopping = true, cancel stopEdit", false);
                    return false;
                }

                isStopping = true;
                ownsStopping = true;
                // Only logged; the exit goes on even while field tasks still run.
                bool anyInEditField = anyFieldInProgress; //while still in focus
                if (anyInEditField)
                {
                    string message = string.Join(", ", Fields?.Where(pf => pf != null && pf.TaskInProgress)?.Select(f => f.Title));
                    Logger.AddMessageToLog($"PVM: stopEdit while one or more of fields still TaskInProgress. Record: {myRec.Description} stopEdit action: {action}. Fields that still runs: {message}", false);
                }

                bool doCancel = action == ActionButtons.Cancel;
                if (!doCancel)
                {
                    //do not remove the popup menu if it was programatically invoked
                    if ((App.INSTANCE?.popupPage != null) || !await AwaitPageFieldAsyncTask())
                    {
                        // An open popup or a trigger error keeps the page in edit mode, and false
                        // is returned.
                        Logger.AddMessageToLog($"PVM: record: {myRec.Description} stopEdit(): App.INSTANCE?.popupPage != null: {App.INSTANCE?.popupPage != null}, myRec.RunTriggersHadError {myRec.RunTriggersHadError}, cancel stopEdit", false);
                        isStopping = doCancel = false;
                        return doCancel;
                    }
                }

                bool didSave = false;
                bool isSavingChanges = !(action == ActionButtons.Cancel);
                bool recordWasChanged = wereChanges();

                if (recordWasChanged)
                {
                    // For Ok, NextOrNew and New (outside Text pages and configuration dialogs), a
                    // record over the unsynced-changes limit is turned into a Cancel, so the
                    // changes go through the discard path.
                    if ((action == ActionButtons.Ok || action == ActionButtons.NextOrNew
                        || action == ActionButtons.New) && !(myPage?.PageType == PageType.Text || myPage?.MyCmdType == CommandType.StartConfigurationDialog))
                    {
                        if (!await CheckMaxNonSyncChanges())
                        {
                            isSavingChanges = false;
                            action = ActionButtons.Cancel;
                        }
                    }
                }

                // A new record with no PK value and no changes has nothing to save.
                if ((isSavingChanges && !recordWasChanged) && myRec?.PK?.Value == null)
                    isSavingChanges = false;

                // Gives triggers the current action name through a lazily read system constant;
                // the Ok/Cancel branch later sets it to null.
                Record.SystemConstants["currentpageaction"] = () => action.ToString();

                // A failing page trigger keeps edit mode. The wait lets field tasks settle and
                // also clears their error flag.
                if (isSavingChanges && recordWasChanged && !await runPageTrigger(myPage, myRec))
                {
                    await AwaitPageFieldAsyncTask();
                    isStopping = false;
                    return false;
                }

                // The mandatory and empty-record checks apply only when real changes are being
                // saved.
                bool abortForAnyReason = isSavingChanges && recordWasChanged;
                if (abortForAnyReason && !await checkMandatoryFields())
                {
                    isStopping = false;
                    return false;
                }
                if (abortForAnyReason && changedRecordToEmpty())
                {
                    await App.INSTANCE.ShowErrorAndWait(TranslateExtensions.translateDictKey("page_all_fields_empty"), false);
                    isStopping = false;
                    return false;
                }

                Record nextRec = null;
                // Next, Prev and NextOrNew look for the neighbouring record in the parent list, if
                // there is one.
                if ((action == ActionButtons.Next || action == ActionButtons.Prev || action == ActionButtons.NextOrNew)) //search for next in the list
                {
                    //search for next in list
                    var prevVM = App.INSTANCE.PrevViewModel as RecordListViewModel;
                    if (hasListAsParent())
                    {
                        var list = prevVM.RecList;
                        int indx = -1;
                        if ((list != null) && (list.Items != null))
                        {
                            // A record without a PK value, such as a new line, is matched to the
                            // last list item; any other record is matched by PK DBValue.
                            var curr = (myRec?.PK?.Value == null) ? list.Items.LastOrDefault() : list.Items.FirstOrDefault(r => (r != null) && (r.PK?.DBValue?.Equals(myRec?.PK?.DBValue) == true));
                            if (curr != null)
                            {
                                indx = list.Items.IndexOf(curr);
                            }
                            if (indx >= 0)
                            {
                                // From index 3, Next and NextOrNew give 4 and Prev gives 2. A
                                // record without a PK keeps its index, so Prev from a new line
                                // opens the last item. In a 5-item list, Next from index 4 gives
                                // 5, which is out of range.
                                indx = (action == ActionButtons.Next || action == ActionButtons.NextOrNew) ? ++indx : (myRec.PK.Value == null) ? indx : --indx;
                            }
                            if ((indx >= 0) && (indx < list.Items.Count))
                            {
                                nextRec = list.Items.ElementAt(indx) as Record;
                            }
                        }
                    }
                    // With no neighbour, NextOrNew on barcode-search or full-scan pages becomes
                    // New, while other NextOrNew actions go on with no record. Next and Prev show
                    // an error and stay in edit mode.
                    if (nextRec == null)
                    {
                        if (action == ActionButtons.NextOrNew)
                        {
                            if (myPage?.MyCmdType == CommandType.SearchByBarcode || myPage?.MyCmdType == CommandType.StartWithFullScan)
                                action = ActionButtons.New;
                        }
                        else
                        {
                            await App.INSTANCE.ShowErrorAndWait(TranslateExtensions.translateDictKey(action == ActionButtons.Next ? "next_on_last_record" : "prev_on_first_record"), false);
                            isStopping = false;
                            return false;
                        }
                    }
                }

                // Text pages hand the record back through ReturnValue, only when saving with
                // changes, instead of saving it here.
                if (!ignoreNeedBack && myPage?.PageType == PageType.Text)
                {
                    myPage.ReturnValue = isSavingChanges && wereChanges() ? myRec : null;
                }
                else
                {
                    // Checked again because the triggers run above may have changed pending
                    // values.
                    recordWasChanged = wereChanges();

                    // Only Ok and Cancel sort the list and change the send status; Next, Prev and
                    // New save without doing so.
                    bool saveAfterChange = action == ActionButtons.Ok || action == ActionButtons.Cancel;
                    bool changeSendStatus = saveAfterChange;
                    // Not saving while changes exist calls for a discard decision. A user exit
                    // asks the cancel-changes question, while a trigger-driven exit counts as
                    // approved.
                    if (!isSavingChanges && recordWasChanged)
                    {
                        object save = false;
                        if (triggerAction == TriggerActions.None)
                            save = await new ManualButtonsPopupDialogModel(TranslateExtensions.translateDictKey("cancel_changes_question"), true, OkCancelMode.OkCancelYesNo).Present();
                        else
                            save = true;

                        // A dismissed dialog (null) or a refusal (false) keeps edit mode.
                        if (save == null)
                        {
                            isStopping = false;
                            return false;// still in edit mode/menu was displayed
                        }

                        if ((save is bool) && !(bool)save)
                        {
                            isStopping = false;
                            return false;
                        }
                        else //save was approved (its a modal!)
                        {
                            // Approval discards the edits. Each pending value is cleared, and the
                            // file named by each URL field's pending value is deleted.
                            if ((save is bool savechanges) && savechanges && Fields != null)
                            {
                                foreach (var pageField in Fields)
                                {
                                    if (pageField != null)
                                    {
                                        if (pageField.IsUrl)
                                        {
                                            DependencyService.Get<IFileManagement>().DeleteFile(pageField?.PendingValue as string);
                                        }
                                        pageField.PendingValue = null;
                                        pageField.OnTextUpdated();
                                    }
                                }
                                Title = myPage?.RecordTitle;
                            }
                        }
                    }
                    else if (recordWasChanged)
                    {
                        // The Ok/Cancel branch reads this to raise a record-update event when no
                        // sync runs. NextOrNew saves without notifications and with record-change
                        // events ignored.
                        SendEventOnExit = isNextOrNew;
                        saveChanges(changeSendStatus, !isNextOrNew, isNextOrNew);
                        didSave = true;

                        // The page action runs only after a save, and only when the table reports
                        // an action for this page.
                        if (BaseTable.PageHasAction(myPage?.Name))
                        {
                            await runPageAction(myPage, myRec);
                        }
                    }

                    if (action != ActionButtons.Cancel)
                    {
                        sendSortEvent(changeSendStatus);
                    }
                }

                // Read now because nextCmd and NavigateBack below may dispose the page.
                var nextCmd = myPage?.NextCmd;
                var myPageType = myPage?.PageType;
                var myMyCmdType = myPage?.MyCmdType;
                bool? isEditModeOnly = myPage?.EditModeOnly;

                // Ok and Cancel finish the edit here: optional sync, the next command, and
                // possibly a return to the previous page.
                if (action == ActionButtons.Ok || action == ActionButtons.Cancel)
                {
                    bool doAutoSync = false;
                    // Here autoSync means going back after finishing. That happens on
                    // edit-mode-only pages, on pages started in edit mode when nothing is saved,
                    // or when a trigger asked to go back, unless ignoreNeedBack is set or the next
                    // command is SelectNextOrNew.
                    bool autoSync = !ignoreNeedBack && (myPage?.NextCmd?.CmdType != CommandType.SelectNextOrNew) &&
                        ((myPage?.EditModeOnly == true) || ((myPage?.StartInEditMode == true) && !isSavingChanges)
                        || triggerAction == TriggerActions.CancelAndBack || triggerAction == TriggerActions.SaveAndBack);
                    if (myPage?.AutoSync == true)
                    {
                        // Auto-sync pages sync only after an actual save. On lines pages, Ok also
                        // syncs and goes back when other lines of the same parent on this page
                        // have pending changes.
                        doAutoSync = isSavingChanges && didSave;
                        if (!doAutoSync && action == ActionButtons.Ok && (myPage?.MyCmdType.IsLines() == true) && otherLinesChanged())
                        {
                            doAutoSync = true;
                            autoSync = true;
                        }
                    }

                    this?.Reset(); //static resets are the death of oop!!!!!
                    Record.SystemConstants["currentpageaction"] = null;

                    if (myPageType != PageType.Text && doAutoSync)
                    {
                        await Sync.Synchronize (false);
                        // The sync may mark this view model for removal or dispose it; going back
                        // is then skipped.
                        if (autoSync && (needsToBeRemoved || IsDisposed))
                        {
                            autoSync = false;
                        }
                    }
                    else if (SendEventOnExit)
                    {
                        App.OnRecordChanged(new RecordChangedEventArgs(myRec, CrudOp.Update));
                    }

                    bool DoAutoSyncOnSave = false;

                    if (myPageType != PageType.Text && myMyCmdType != CommandType.StartConfigurationDialog)
                    {
                        // A pending AutoSyncOnSave is carried out after edit mode ends, but only
                        // for pages that are not edit-mode-only and are not going back.
                        DoAutoSyncOnSave = !autoSync && isEditModeOnly == false && AutoSyncOnSave;
                        // The next command runs only after a save. If it moved to another view
                        // model, going back is skipped.
                        if (nextCmd != null && isSavingChanges)
                        {
                            await nextCmd.Execute(myRec);
                            if (App.INSTANCE.CurrentViewModel != this)
                                autoSync = false;
                        }

                        if (autoSync)
                        {
                            // A DesignPage caller learns through ReturnValue whether Ok actually
                            // saved.
                            if (myPage is DesignPage)
                                myPage.ReturnValue = (action == ActionButtons.Ok && didSave);

                            await App.INSTANCE.NavigateBack();
                        }

                    }

                    // Leaving edit mode comes before the deferred sync, which clears its flag
                    // first.
                    IsEditMode = false;
                    if (DoAutoSyncOnSave)
                    {
                        AutoSyncOnSave = false;
                        await Sync.Synchronize (false);
                    }
                }
                else
                {
                    // New with no neighbour in the list uses the page's reference record for the
                    // new page.
                    if (action == ActionButtons.New && nextRec == null)
                        nextRec = myPage?.myReference;

                    // With nowhere to move, or with a sync on save pending, the page goes back.
                    // For New, the next command then runs with no record.
                    if (nextRec == null || AutoSyncOnSave)
                    {
                        await App.INSTANCE.NavigateBack();
                        IsEditMode = false;
                        if (AutoSyncOnSave)
                            AutoSyncOnSave = false;
                        else if (action == ActionButtons.New && nextCmd != null)
                            await nextCmd.Execute(null);
                    }
                    else
                    {
                        // The constraints default to this page's own. For New inside the parent
                        // list, the first new-type command of that list supplies them when it has
                        // items.
                        IEnumerable<CommandItem> constraints = myPage?.myConstraints;
                        if (action == ActionButtons.New)
                        {
                            var prevVM = App.INSTANCE.PrevViewModel as RecordListViewModel;
                            if (prevVM != null && prevVM.RecList != null && prevVM.RecList.ParentRecord != null && myRec != null && myRec.ParentRecord == prevVM.RecList.ParentRecord)
                            {
                                var newCmd = prevVM.RecList.Commands?.FirstOrDefault(c => c != null && (c.CmdType == CommandType.NewRecord || c.CmdType == CommandType.SearchByBarcode || c.CmdType == CommandType.StartWithFullScan));
                                if (newCmd != null && newCmd.Items != null && newCmd.Items.Count > 0)
                                {
                                    addNewConstraintsToDebugMessage(newCmd.Items, newCmd.Name);
                                    constraints = newCmd.Items;
                                }
                            }
                        }

                        // Next and Prev keep the fast-line variant on auto-line pages and use
                        // ShowRecord otherwise. New becomes SearchByBarcode on auto-line pages
                        // (full-scan pages stay StartWithFullScan) or NewRecord otherwise.
                        CommandType nextType;
                        if (action != ActionButtons.New)
                        {
                            if (!IsAutoLine)
                                nextType = CommandType.ShowRecord;
                            else if (myPage?.MyCmdType == CommandType.FastLinesByScan)
                                nextType = CommandType.FastLinesByScan;
                            else
                                nextType = myPage?.MyCmdType == CommandType.FastLinesByQuantity ? CommandType.FastLinesByQuantity : CommandType.FastLines;
                        }
                        else
                        {
                            if (IsAutoLine && myPage?.MyCmdType != CommandType.StartWithFullScan)
                                nextType = CommandType.SearchByBarcode;
                            else
                                nextType = myPage?.MyCmdType == CommandType.StartWithFullScan ? CommandType.StartWithFullScan : CommandType.NewRecord;
                        }

                        // The next page copies this page's local variables, read-only handling,
                        // edit-mode-only flag, auto-choose flag and button mode.
                        var nextPage = new Page(myPage?.Name, nextType, constraints, nextRec, PageType.List, false, myPage.LocalVars);
                        Logger.AddMessageToLog($"PVM: next page created, isStopping: {isStopping}", false);
                        nextPage.SetValidForReadonly = myPage?.SetValidForReadonly ?? false;
                        nextPage.EditModeOnly = myPage?.EditModeOnly ?? false;
                        nextPage.NoAutoChoose = myPage?.NoAutoChoose ?? false;
                        if (myPage != null)
                            nextPage.ButtonMode = myPage.ButtonMode;

                        // Waits for the new page's field triggers. The loading popup appears from
                        // the second poll onward, that is after the first 250 ms, and is hidden
                        // right after.
                        await ensureTrigersFinish(nextPage);
                        DependencyService.Get<IPopupMenu>().HideLoading();

                        // Both calls end in disposeCurrent; OnDisappearing also runs the base
                        // handler first.
                        if (nextRec != null)
                            disposeCurrent();
                        else
                            OnDisappearing();

                        SendEventOnExit = true;
                        UseFastLayouts = uiState;
                        // The flag is raised only for the duration of Init, so views can ignore
                        // the binding-context change; the finally block clears it as well.
                        IgnoreOnBindingContextChanged = true;
                        Init(nextPage);
                        IgnoreOnBindingContextChanged = false;
                        RaiseNotifications(true);
                        sendUpdateItems(true);

                        // Outside auto-line mode, a New record gets its first focus after a 1 s
                        // delay on the main thread. Otherwise the guard is released first, because
                        // queued scans are not drained while stopping.
                        if (!IsAutoLine && action == ActionButtons.New)
                        {
                            Task.Run(async () =>
                            {
                                await Task.Delay(1000);
                                Device.BeginInvokeOnMainThread(async () => await FindNextFocus(null));
                            });
                        }
                        else
                        {
                            isStopping = false;
                            _ = FindNextFocus(null);
                        }
                    }
                }

                DependencyService.Get<ISystemMethods>().HideKeyboard();
                // The floating buttons depend on edit mode, so they are rebuilt on next read.
                _floatingButtonCommands = null;
                isStopping = false;
                return true;//successful edit of record!
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false; the finally block still releases
                // the guard.
                Logger.AddErrorToLog(ex);
                return false;
            }
            finally
            {
                if (ownsStopping)
                    isStopping = false;
                IgnoreOnBindingContextChanged = false;
            }
        }

        /// <summary>
        /// True only while stopEdit calls Init on the next record; views can read it to skip their
        /// own binding-context handling.
        /// </summary>
        internal bool IgnoreOnBindingContextChanged { get; private set; }
        /// <summary>
        /// Set in Init for auto-line pages on Android unless the page sets IgnoreFastLayouts;
        /// stopEdit turns it off while it runs.
        /// </summary>
        internal bool UseFastLayouts { get; private set; }

        /// <summary>
        /// True when the connection holds pending changes for this table, this page, and a parent
        /// key equal to this record's parent PK.
        /// </summary>
        private bool otherLinesChanged()
        {
            var prevVm = App.INSTANCE.PrevViewModel;
            return Connection.ActiveConnection?.AllPendingChanges?.Any(c => c.TableName.Equals(myRec?.TableName) && (c.FatherKey.Equals(myRec?.ParentRecord?.PK?.Value)) && (c.PageName?.Equals(myPage?.Name) ?? false)) == true;
        }

        #region Designer

        /// <summary>
        /// warnIfChangesExist can stop the exit. Saving writes the design changes, disposes the
        /// design records, syncs, and rebuilds the page unless this view model was disposed
        /// meanwhile. Cancelling rebuilds the page both before and after the drag menu and design
        /// records are cleared.
        /// </summary>
        protected override async Task stopDesignEdit(bool saveChanges)
        {
            if (await warnIfChangesExist(saveChanges))
                return;

            PageView.ResetDragCells();
            DesignModeEnabled = false;
            EndPageToolbarDesign();
            if (saveChanges)
            {
                saveDesignModeChanges();
            }
            else
            {
                await updateAfterChange(saveChanges);
            }

            ContentPage.DesignRemoveDragMenu(); // here so popup won't be created before we are sure no error is invoked!
            nonVisbleItems.Clear();

            // Ends the design records' life before the sync, so nothing from them is written after
            // the designer closes.
            disposeDesignRecords(); //this makes sure we don't save anything to database unintentionally after the 'stopEdit' is complete!!!
            if (saveChanges)
            {
                await Sync.Synchronize(false);
                if (!disposed)
                    await updateAfterChange(saveChanges);
            }
            else
            {
                await updateAfterChange(saveChanges);
            }
        }

        /// <summary>
        /// After a save, columns, record and schema are rebuilt from the new definition. After a
        /// cancel, commands are re-inited and Items are cut back to shown fields. Both then call
        /// Init and copy each field's visibility into its design-mode flag.
        /// </summary>
        private async Task updateAfterChange(bool save)
        {
            if (save)
            {
                myPage.MakeColumns(myPage.fieldFormat); //rebuild columns
                myPage.RefreshRecord();
                BaseTable.resetSchema();
                await myPage.FinishPageBuilding(true, myPage.myConstraints, myPage.myReference);
            } 
            else
            {
                myPage.InitCommands(myRec, true);
                RefreshToolbarCommands();
                await myPage.FinishPageBuilding(true, myPage.myConstraints, myPage.myReference);
                reinitItems(false, true);
            }
            Init(myPage);
            foreach (var pf in Items)
                pf.ToShowInDesignMode = pf.ToShow;

            sendUpdateItems();
        }
        #endregion
        /// <summary>
        /// Polls every 250 ms while any field of the next page's record has a task running; unlike
        /// AwaitPageFieldAsyncTask, this loop has no period limit.
        /// </summary>
        private async Task ensureTrigersFinish(Page nextPage)
        {
            if (nextPage?.Rec is PageRecord record)
            {
                var fields = record.PageFields;
                bool busy = fields?.Any(pf => pf != null && pf.TaskInProgress) == true;

                int waitingTime = 0;
                while (busy)
                {
                    waitingTime += PageFieldAwaitTime;
                    if (waitingTime > PageFieldAwaitTime)
                    {
                        DependencyService.Get<IPopupMenu>().ShowLoading(Translate.getTranslation("please_wait_label"));
                    }
                    await Task.Delay(PageFieldAwaitTime);
                    busy = fields?.Any(pf => pf != null && pf.TaskInProgress) == true;
                }
            }
        }

        /// <summary>
        /// Returns true when the page has no trigger text. Otherwise it runs the
        /// semicolon-separated triggers with Insert, Delete or Update as the operation, chosen by
        /// the record's state. For example, "a;b" runs "a" and "b".
        /// </summary>
        public static async Task<bool> runPageTrigger(Page page, PageRecord rec)
        {
            if (page == null || string.IsNullOrEmpty(page.TriggerText))
                return true;

            bool isNew = rec.IsNewRecord;
            var operation = isNew ? TableField.Operations.Insert
                : rec.IsDeleted ? TableField.Operations.Delete : TableField.Operations.Update;

            return await rec.runTriggers(page.TriggerText.Trim().Split(';'), operation);
        }

        /// <summary>
        /// Same split and operation choice as runPageTrigger, but for the page's action text;
        /// stopEdit runs it only after a save.
        /// </summary>
        public static async Task<bool> runPageAction(Page page, PageRecord rec)
        {
            if ((page == null) || string.IsNullOrEmpty(page.ActionText))
                return true;

            var op = rec.IsNewRecord ? TableField.Operations.Insert :
                    rec.IsDeleted ? TableField.Operations.Delete : TableField.Operations.Update;

            return await rec.runTriggers(page.ActionText.Trim().Split(';'), op);
        }

        /// <summary>
        /// Exceptions thrown by subscribers of the sort message are swallowed.
        /// </summary>
        private void sendSortEvent(bool sendEvent)
        {
            try
            {
                if (sendEvent)
                    MessagingCenter.Send<BaseViewModel>(this, "ListSortRecords");
            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// Refreshes the error and status bindings; unless doNotUpdate is set, it also asks the
        /// views to reload their items.
        /// </summary>
        protected virtual void RaiseNotifications(bool doNotUpdate = false)
        {
            OnPropertyChanged("ErrorMessage");
            OnPropertyChanged("RecordStatus");
            if (!doNotUpdate)
                sendUpdateItems();
        }

        /// <summary>
        /// A failure while sending is logged, not thrown.
        /// </summary>
        private void sendUpdateItems(bool stopEdit = false)
        {
            try
            {
                MessagingCenter.Send<BaseViewModel, bool>(this, UpdateItemsMessage, stopEdit);
            }
            catch (Exception ex)
            {
                Logger.AddErrorToLog(ex);
            }
        }

        /// <summary>
        /// Passes fixed false values for the record's two middle save flags; with notifications on,
        /// it also refreshes the bindings (without reloading items) and the title.
        /// </summary>
        private void saveChanges(bool sortAfterChanges = true, bool raiseNotifications = true, bool ignoreRecordsChanges = false)
        {
            myRec?.SaveChanges(sortAfterChanges, false, false, ignoreRecordsChanges);

            if (raiseNotifications)
            {
                RaiseNotifications(true);
                Title = myPage?.RecordTitle;
            }
        }

        #endregion // ~updates to UI

        #region ~sync response

        internal override void Synchronize(object sender, SynchronizedEventArgs e)
        {
            base.Synchronize(sender, e);
            OnSynchronized(sender, e);
        }
        /// <summary>
        /// A page that should not survive the sync is disposed. A report-only sync leaves an edited
        /// page alone. Otherwise the record PK is remapped from the client changes, the designer
        /// rebuilds the page if its definition changed, and a record that can no longer be reloaded
        /// marks the navigation stack invalid. Last, the edit button is refreshed and notifications
        /// are raised if this record was among the client changes.
        /// </summary>
        private void OnSynchronized(object sender, SynchronizedEventArgs e)
        {
            if (OnSyncShouldDie(e))
            {
                OnDisappearing();
                return;
            }
            if ((e.ReportOnly && IsEditMode))
                return;

            //remapping record's primary key that returned by the server.

            var table = e?.DataSet?.Tables?.FirstOrDefault(tt => tt.Name.Equals(myRec?.TableName));
            // Only when the synced data includes this record's table with a PK column is the
            // record's PK refreshed from the client changes.
            var pk = table?.Columns.FirstOrDefault(c => c.IsPK);
            if (pk != null)
            {
                myRec?.RefreshPK(e.DataSet.ClientChanges);
                var newPk = table.Rows?.Any(r => r[pk.Name].Equals(myRec?.PK?.Value?.ToString()));
            }
            // recreate Tablerow columns if needed
            if (App.IsDesignApp && (e.DataSet?.Tables?.Where(t => t?.Name?.StartsWith("SysPage") == true)?.Any(t => t?.Rows?.Any(r => r?.RawData?.Any(c => c?.Contains(myPage?.Name) ?? false) ?? false) ?? false) == true))
            {
                myPage.MakeColumns(myPage.fieldFormat); //rebuild columns
                myPage.RefreshRecord();
                // The rebuild is run on the thread pool and its Result is awaited synchronously,
                // so this handler blocks until the page is rebuilt.
                bool successful = Task.Run(async () =>
                {
                    return await myPage.FinishPageBuilding(true, myPage.myConstraints, myPage.myReference);
                }).Result;
                RefreshToolbarCommands();
                reinitItems(false, true);
                Init(myPage); // must rebuild vm to have all commands and format
            }

            // Text pages are kept even when the reload fails; other pages are flagged for removal.
            if (myPage.Columns != null && !refreshRecord() && myPage.PageType != PageType.Text)
            {
                e.NavigationStackInvalid = needsToBeRemoved = true;
            }

            reinitEditCommand();

            if (Connection.FindChange(e.DataSet.ClientChanges, myRec?.TableName, null, myRec?.PK?.DBValue?.ToString(), true) != null)
            {
                RaiseNotifications(false);
            }
        }
        /// <summary>
        /// Checks in order: refresh the reference record when another copy of it changed or its
        /// list has query columns; if another copy of this record changed, delete means removal and
        /// anything else means reload; reload if the page has query columns; notify if the change
        /// is to a child record; call RefreshTextPage when an unsaved record's FK matches the
        /// changed record's FK.
        /// </summary>
        private void OnRecordChanged(object sender, RecordChangedEventArgs e)
        {
            if (e.UpdatingCatalog || (myRec == null)) return;

            bool refreshReference = false;
            if ((e != null) && e.Record?.TableName?.Equals(myRec?.ReferenceRecord?.TableName) == true)
            {
                if ((e.Record?.PK?.Value != null) && (e != null) && e.Record?.PK?.Value?.Equals(myRec?.ReferenceRecord?.PK?.Value) == true)
                {
                    // Refreshes only when the changed record is not equal to the held reference
                    // record.
                    refreshReference = (myRec?.ReferenceRecord?.Equals(e?.Record)) == false;
                }
            }

            if (refreshReference || (myRec?.ReferenceRecord is ListRecord && ((myRec.ReferenceRecord as ListRecord)?.Parent?.Columns?.Any(c => !string.IsNullOrWhiteSpace(c.ColumnQuery)) == true)))
            {
                myRec.ReferenceRecord.Refresh();
            }

            if ((e != null) && e.Record?.TableName?.Equals(myRec?.TableName) == true)
            {
                if ((e.Record?.PK?.Value != null) && (e != null) && e.Record?.PK?.Value?.Equals(myRec?.PK?.Value) == true)
                {
                    if ((myRec?.Equals(e?.Record)) == false)
                    {
                        if (e != null && e.Op == CrudOp.Delete)
                        {
                            // A deletion elsewhere marks this page for removal; the invalid pages
                            // are then removed on the main thread.
                            needsToBeRemoved = true;
                            Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await App.INSTANCE.RemoveInvalidPages();
                                });
                        }
                        else
                        {
                            refreshRecord();
                        }
                        return;
                    }
                }
            }
            // update of X required!
            if (myPage?.Columns?.Any(c => !string.IsNullOrWhiteSpace(c?.ColumnQuery)) == true)
            {
                refreshRecord();
                return;
            }

            if (myRec?.IsChildRecord(e?.Record) ?? false) // let page record handle this event
            {
                RaiseNotifications(false);
                return;
            }

            // update text field when current record is changed
            if ((e != null) && e.Record?.TableName?.Equals(myRec?.TableName) == true)
            {
                if ((e.Record?.PK?.Value != null) && (myRec?.PK?.Value == null))
                {
                    if ((myRec?.FK?.FieldValue != null) && (e != null) && e.Record?.FK?.FieldValue?.Equals(myRec?.FK?.FieldValue) == true)
                    {
                        RefreshTextPage();
                    }
                }
            }
        }

        /// <summary>
        /// Empty hook; derived view models override it to reload text pages.
        /// </summary>
        protected virtual void RefreshTextPage()
        {
        }

        /// <summary>
        /// Clears every pending value first, so unsaved edits are dropped, then reloads the record
        /// and rebinds fields, title, icons, commands and notifications. Returns false when page,
        /// record or fields are missing, the reload fails, or an exception is thrown.
        /// </summary>
        private bool refreshRecord()
        {
            try
            {
                bool successful = true;

                var fields = Fields;
                if (fields == null || myPage == null || myRec == null)
                {
                    return false;
                }

                foreach (var field in fields)
                {
                    field.PendingValue = null;
                }

                if (!myPage.RefreshRecord())
                    successful = false;

                foreach (var field in fields)
                {
                    field.OnTextUpdated();
                }

                Title = myPage?.RecordTitle; // re-binding title to the fields

                PageIcons = myRec?.IconList;
                ReinitRecordCommands();
                RaiseNotifications(false);
                // Setting true and then false sends two property changes, so views bound to
                // RefreshLabels redraw their labels.
                RefreshLabels = true;
                RefreshLabels = false;

                reinitEditCommand();
                return successful;
            }
            catch (Exception ex)
            {
                Logger.AddErrorToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// ToolbarItems is cleared first because InitToolbarItems fills it only when it is empty.
        /// </summary>
        protected override void ReinitRecordCommands()
        {
            myPage.InitCommands(myRec, false);
            _floatingButtonCommands = null;
            ToolbarItems.Clear();
            InitToolbarItems();
            initPageToolbar();
        }
        #endregion //~sync response response

        #region ~toolbar command handling

        private bool wereChanges()
        {
            return fieldsChanged(myRec?.PageFields);
        }

        /// <summary>
        /// A field counts as changed when its pending value differs from its stored value. A PK
        /// counts only once it has a stored value, and a field with no stored value needs a pending
        /// value that is neither empty nor the type default. For example, stored 5 and pending 6 is
        /// a change, while an empty field whose pending text equals its type default is not.
        /// </summary>
        internal static bool fieldsChanged(IEnumerable<PageField> fields)
        {
            if (fields == null) return false;

            return fields?.Any(pf => pf.PendingValue != null && !pf.PendingValue.Equals(pf.Value) && (!pf.IsPK || pf.Value != null)
                        && ((pf.Value != null || !string.IsNullOrEmpty(pf.PendingValue.ToString()))
                            && (pf.Value != null || !pf.PendingValue.ToString().Equals(pf.Type.defaultValue().ToString())))) == true;
        }

        private CommandLink _editCommand;
        /// <summary>
        /// Created once; reinitEditCommand later updates its icon and command.
        /// </summary>
        private CommandLink editCommand
        {
            get
            {
                if (_editCommand == null)
                {
                    _editCommand = new CommandLink()
                    {
                        Name = EditCommandName,
                        MenuItemTitle = TranslateExtensions.translateDictKey("edit_text_button"),
                        MenuItemCommand = editAction,
                        MenuItemIcon = "edit",
                        LinkType = CommandLinkType.Edit,
                        CmdType = CommandType.Edit,
                        IsPrimary = true,
                        LinkOrder = 0,
                    };
                }
                return _editCommand;
            }
        }

        public void StartEditCommand() => editAction.Execute(null);

        internal const string EditCommandName = "Edit";

        private ICommand _editAction;
        /// <summary>
        /// Acts on the app's current view model, which is not necessarily this instance. In order:
        /// design mode shows the edit-command menu, a processing record shows a toast, an editable
        /// page enters edit mode, and otherwise the page's read-only reason is shown when it has
        /// one.
        /// </summary>
        private ICommand editAction
        {
            get
            {
                if (_editAction == null)
                    _editAction = new Xamarin.Forms.Command(() =>
                    {
                        var vm = App.INSTANCE.CurrentViewModel as PageViewModel;
                        if (vm?.DesignModeEnabled == true)
                            DesignShowMenuOfType(CommandLinkType.Edit);
                        else if (vm?.IsProcessingStatus == true)
                            DependencyService.Get<IToastManager>().ShowToast(ProcessingUserMessage);
                        else if (vm?.notReadOnly() == true)
                            vm?.startEdit();
                        else if (!string.IsNullOrEmpty(vm?.myPage?.ReadonlyReason))
                            DependencyService.Get<IToastManager>().ShowToast(vm?.myPage?.ReadonlyReason);
                    }
                    );

                return _editAction;
            }
        }

        private ICommand _noEditAction;

        private ICommand noEditAction
        {
            get
            {
                if (_noEditAction == null)
                {
                    _noEditAction = new Xamarin.Forms.Command(() =>
                       {
                           return; //don't do anything
                       }
                       );
                }

                return _noEditAction;
            }
        }

        internal override bool IsProcessingStatus => (myRec != null) && myRec.IsProcessingStatus;

        /// <summary>
        /// Editable means a page that is not read-only, at least one non-read-only item, and a
        /// record that is either not read-only or allowed through SetValidForReadonly.
        /// </summary>
        private bool notReadOnly()
        {
            return
            (myPage != null) && !myPage.IsReadOnly
            && (Items != null) &&
            Items.Any(pf => !pf.IsReadonly) && (myRec != null) && (!myRec.IsReadonly || myPage.SetValidForReadonly);
        }

        /// <summary>
        /// The edit command is added first, then the base items, then the sync command for list
        /// pages.
        /// </summary>
        public virtual void addSpecialCommands()
        {
            reinitEditCommand();
            ToolbarItems.Add(editCommand);
            base.InitToolbarItems();
            if (myPage.PageType == PageType.List)
                ToolbarItems.Add(syncCommand);
        }

        /// <summary>
        /// The icon switches to "noedit" when the page is read-only or the record is processing;
        /// blinkEditButton looks for both names.
        /// </summary>
        private void reinitEditCommand()
        {
            bool enableEdit = notReadOnly() && !IsProcessingStatus;
            var edit = editCommand;
            edit.MenuItemIcon = enableEdit ? "edit" : "noedit";
            edit.MenuItemCommand = editAction;
        }

        internal bool HideOkCancelBar { get; set; }

        internal OkCancelBarCustomInfo OkCancelBarInfo { get; set; }

        /// <summary>
        /// Must run before most members, since it sets myPage and through it myRec. Without a
        /// record it logs and returns, keeping the earlier state. The order is: fields and image,
        /// title, button mode, toolbars, replacement buttons (which may change the mode), gallery,
        /// edit mode, then subscriptions.
        /// </summary>
        public override void Init(object args)
        {
            base.Init(args);
            myPage = args as Page;

            if (myPage == null || myRec == null)
            {
                Logger.AddMessageToLog("Page model is null, something went wrong", false);
                return;
            }
            IsAutoLine = (myPage.MyCmdType).IsAutoFocus();
            UseFastLayouts = IsAutoLine && (Device.RuntimePlatform == Device.Android) && !myPage.IgnoreFastLayouts;
            NoAutoChoose = myPage.NoAutoChoose;

            // Items holds only shown fields of a known type that are not pictures and not null;
            // Fields, by contrast, includes hidden ones.
            Items = new ObservableCollection<PageField>(myRec.PageFields?.Where(
                f => f != null && f.ToShow && f.Type != ColType.Unknown && !f.IsPicture));

            // The first shown picture field becomes the page image.
            PageImage = myRec.PageFields?.FirstOrDefault(f => f != null && f.ToShow && f.Type != ColType.Unknown && f.IsPicture);

            Title = myPage.RecordTitle;
            PageIcons = myRec.IconList;

            //show the 'OK' and 'Cancel' buttons only when its not Single Line Page Formats with Next/PRev/New commands
            if (myPage.ButtonMode != null)
            {
                OkCancelMode = myPage.ButtonMode.Value;
                // Ok-only and None modes remove the back button; None also hides the bar.
                if (OkCancelMode == OkCancelMode.Ok || OkCancelMode == OkCancelMode.None)
                    HasBackButton = false;
                if (OkCancelMode == OkCancelMode.None)
                    HideOkCancelBar = true;
            }
            else
                OkCancelMode = myPage.MyCmdType.IsLines() && (myRec.ParentRecord != null) ? OkCancelMode.OkCancelNewNext
                    : (myPage.PageType == PageType.Text ? OkCancelMode.OkCancelNewNext : OkCancelMode.OkCancel);

            InitToolbarItems();
            initPageToolbar();
            initReplacementButtons();
            initGalleryImageState();
            IsEditMode = myPage.StartInEditMode;

            //initializing View-event handling
            addRemoveSubscriptions(true);

            //attachment enabled:
            if (shareEnabled)
            {
                AttachSharedFileEnabled = RecordList.createAttachmentList(myPage.Rec) != null;
            }
        }

        private void initReplacementButtons()
        {
            // Custom buttons can replace Cancel, New and Ok. Their slots 0, 2 and 4 follow the
            // order passed to SetButtonsCommands: cancel, prev, new, next, ok.
            var buttons = myPage.Commands.Where(c => c.CmdType.PageButtonReplacement());
            if (buttons.Count() <= 0)
                return;

            OkCancelBarCustomInfo okCancelBarInfo = new OkCancelBarCustomInfo();
            var btnName = okCancelBarInfo.ButtonsNames;
            var btnIcon = okCancelBarInfo.ButtonsIcons;

            foreach (var b in buttons)
            {
                switch (b.CmdType)
                {
                    case CommandType.PageButtonCancel:
                        b.MenuItemCommand = EditCancelCommand;
                        // A title is shown only when the command has AddSeparatorAfter; otherwise
                        // the slot keeps an empty name and shows only the icon.
                        btnName[0] = b.AddSeparatorAfter ? b.Title : string.Empty;
                        btnIcon[0] = b.Icon;
                        break;

                    case CommandType.PageButtonOk:
                        b.MenuItemCommand = EditOkCommand;
                        btnName[4] = b.AddSeparatorAfter ? b.Title : string.Empty;
                        btnIcon[4] = b.Icon;
                        break;

                    case CommandType.PageButtonNew:
                        b.MenuItemCommand = EditNewCommand;
                        btnName[2] = b.AddSeparatorAfter ? b.Title : string.Empty;
                        btnIcon[2] = b.Icon;
                        break;

                        //only three replacements to views are currently supported!
                }
            }
            // The bar info is built only when the bar is visible. The earlier mode is passed on to
            // decide which buttons show.
            if (!HideOkCancelBar)
            {
                var tmp = OkCancelMode;
                OkCancelMode = OkCancelMode.CustomMode;
                okCancelBarInfo.SetButtonsColors();
                okCancelBarInfo.SetVisibleButtons(tmp);
                okCancelBarInfo.SetButtonsIcons(btnIcon);
                okCancelBarInfo.SetButtonsNames(btnName);
                okCancelBarInfo.SetButtonsCommands(EditCancelCommand, EditPrevCommand,
                    EditNewCommand, EditNextCommand, EditOkCommand);
                OkCancelBarInfo = okCancelBarInfo;
            }
        }

        /// <summary>
        /// Record-changed, sharing and trigger-action subscriptions are added or removed together;
        /// Init adds them and disposeCurrent removes them.
        /// </summary>
        protected void addRemoveSubscriptions(bool subscribe)
        {
            if (subscribe)
                App.RecordChanged += OnRecordChanged;
            else
                App.RecordChanged -= OnRecordChanged;

            shareMessageSubscription(subscribe);
            triggerActionMessageSubscription(subscribe);
        }

        internal override void RefreshToolbarCommands()
        {
            initPageToolbar();
        }

        /// <summary>
        /// Keeps page-toolbar commands valid for the record and not limited to edit mode, ordered
        /// by LinkOrder and padded with empty placeholder commands. Each gets the record as its
        /// parameter; on iOS they are marked expandable.
        /// </summary>
        private void initPageToolbar()
        {
            if (myPage?.Commands == null)
                return;
            List<CommandLink> currentToolbar = myPage?.Commands?.Where(c => c?.LinkType == CommandLinkType.PageToolbar &&
            c.IsValidForRecord(myRec) && !c.CmdType.ShowOnlyInEditMode())?.OrderBy(c => c.LinkOrder)?.ToList();
            addEmptyCommands(currentToolbar);
            if (currentToolbar != null)
            {
                foreach (var cmd in currentToolbar)
                {
                    if (cmd != null)
                    {
                        cmd.MenuItemCommandParameter = myRec;
                        if (Device.RuntimePlatform == Device.iOS)
                            cmd.IsExpandable = true;
                    }

                }
            }
            PageToolbarCommands = currentToolbar;
        }

        /// <summary>
        /// Fills ToolbarItems only when it is empty. Every pass then binds the record as parameter
        /// to each item except the sync and edit commands.
        /// </summary>
        protected override void InitToolbarItems()
        {
            if (myPage?.Commands == null) return;

            if (ToolbarItems == null)
                ToolbarItems = new List<ICommandMenuItem>();

            if (ToolbarItems.Count <= 0)
            {
                addSpecialCommands();
                var normalCmds = myPage?.Commands.Where(c => (c != null) &&
                    (c.LinkType == CommandLinkType.Standart || c.LinkType == CommandLinkType.Edit)
                    && !isReadOnly(c) && !c.CmdType.ShowOnlyInEditMode());
                var normalCmdsList = normalCmds.ToList();

                foreach (var nc in normalCmdsList)
                {
                    nc.IsPrimary = nc.LinkType == CommandLinkType.Edit;
                    ToolbarItems.Add(nc);
                }
            }
            //updating the record whenever ToolbarItems are updated
            foreach (var c in ToolbarItems.Where(c => c != null && (string.IsNullOrEmpty((c as CommandLink)?.Name) ||
                            (!(c as CommandLink).Name.Equals(syncCommand.Name) && !(c as CommandLink).Name.Equals(editCommand.Name)))))
            {
                c.MenuItemCommandParameter = myRec;
            }
            ToolbarReferenceRecord = myRec;
        }

        private ObservableCollection<PageField> _myItems;
        public ObservableCollection<PageField> Items
        {
            get
            {
                return _myItems;
            }

            set
            {
                SetProperty(ref _myItems, value);
            }
        }

        /// <summary>
        /// Includes hidden fields and is not null-filtered; the task-progress and change checks use
        /// it.
        /// </summary>
        public IEnumerable<PageField> Fields =>
            myRec?.PageFields?.Where(f => f.Type != ColType.Unknown && !f.IsPicture);

        private ImageViewMode _galleryImageState;

        public ImageViewMode GalleryImageState
        {
            get { return _galleryImageState; }
            set
            {
                SetProperty(ref _galleryImageState, value);
            }
        }

        private PageField _myImage;
        public PageField PageImage
        {
            get { return _myImage; }
            set
            {
                SetProperty(ref _myImage, value);
            }
        }

        /// <summary>
        /// Pages without a picture field always use NoImage, whatever the setting says.
        /// </summary>
        private void initGalleryImageState()
        {
            ImageViewMode state = AdvancedSettings.PageImageState();
            if (PageImage == null)
            {
                state = ImageViewMode.NoImage;
            }
            GalleryImageState = state;
        }
        public override void OnDisappearing()
        {
            base.OnDisappearing();
            disposeCurrent();
        }

        /// <summary>
        /// Set by disposeCurrent; the designer checks it after syncing before rebuilding.
        /// </summary>
        private bool disposed = false;
        private bool _refreshLabels;

        /// <summary>
        /// Detaches the record from every toolbar and original command that still holds it, clears
        /// the page toolbar and cached commands, disposes the record unless DoNotDispose is set,
        /// disposes the page, and removes all subscriptions.
        /// </summary>
        private void disposeCurrent()
        {
            disposed = true;
            if (ToolbarReferenceRecord == myRec)
                ToolbarReferenceRecord = null;

            var extraIcons = ToolbarItems?.ToList();
            var pageCommands = myPage?.OriginalCommands?.ToList<ICommandMenuItem>();
            var all = extraIcons != null && pageCommands != null ? extraIcons.Union(pageCommands).ToList() : extraIcons != null ? extraIcons : pageCommands;
            if (all != null)
            {
                foreach (var cmd in all)
                {
                    if (cmd != null && cmd.MenuItemCommandParameter == myRec)
                        cmd.MenuItemCommandParameter = null;
                }
            }
            PageToolbarCommands?.Clear();
            _itemTappedCommand = _editCancelCommand = _editNewCommand = _editNextCommand = _editOkCommand = _editPrevCommand = _errorTappedCommand = null;

            PageIcons = null;
            if ((myRec != null) && !myRec.DoNotDispose)
                myRec.Dispose();
            myPage?.Dispose();
            addRemoveSubscriptions(false);
        }

        /// <summary>
        /// Builds the page, runs Init on it, closes any popup, and ends editing at once. AutoSkip
        /// and AutoSkipWithReference cancel with a trigger action, so no discard dialog opens;
        /// other pages save with Ok. On success the next command runs with the reference or the
        /// record, and a Text page returns its record. In every other case this view model is
        /// disposed.
        /// </summary>
        internal async Task<object> AutoSkipPage(Page page)
        {
            object cmd = null;
            if (page == null)
            {
                Logger.AddMessageToLog("AutoSkipPage: current page is null", true, false, true);
            }
            else
            {
                bool success = await page.FinishPageBuilding(page.IsSameRecord, page.myConstraints, page.myReference);
                Init(page);
                if (App.INSTANCE.popupPage != null)
                    App.INSTANCE.RemovePopup(App.INSTANCE.popupPage);

                if (success)
                {
                    bool cancel = page.MyCmdType == CommandType.AutoSkipWithReference || page.MyCmdType == CommandType.AutoSkip;
                    success = await stopEdit(cancel ? ActionButtons.Cancel : ActionButtons.Ok,
                        cancel ? TriggerActions.Cancel : TriggerActions.None);
                }

                if (success)
                {
                    if (myPage?.NextCmd != null)
                    {
                        // This view model is marked for clearing by the next page before the next
                        // command runs.
                        App.INSTANCE.ClearOnNextPageVM = this;
                        cmd = await myPage.NextCmd.Execute(page.MyCmdType == CommandType.AutoSkipWithReference ? page.myReference : myRec);
                        return cmd;
                    }
                    if (page.PageType == PageType.Text)
                        return page.Rec;
                }
            }

            OnDisappearing();
            return cmd;
        }

        /// <summary>
        /// Empty override.
        /// </summary>
        protected override void setCheckedCommand(List<CommandLink> commands, object command)
        {
        }
        #endregion

        #region ~Share
        public override Status RecordStatus => (myRec != null) ? myRec.RecordStatus : Status.Undefined;

        public bool RefreshLabels
        {
            get
            {
                return _refreshLabels;
            }

            set
            {
                SetProperty(ref _refreshLabels, value);
            }
        }


        /// <summary>
        /// Text page view models never subscribe. The handler is added only when automatic
        /// attachment adding is on, and it acts only while this is the current view model.
        /// </summary>
        private void shareMessageSubscription(bool subscribe)
        {
            if (this is TextPageViewModel)
                return;

            MessagingCenter.Unsubscribe<object>(this, "SendSharingEnabledMessage");

            if (subscribe)
            {
                //register for sharing messages
                if (AdvancedSettings.AutomaticAttachmentFilesAdd)
                {
                    MessagingCenter.Subscribe<object>(this, "SendSharingEnabledMessage", (sender) =>
                        {
                            if (this != App.INSTANCE.CurrentViewModel)
                                return;

                            updateSharingStatus();
                        });
                }
            }
        }

        public override ICommand AttachSharedFileCommand => attachSharedFileCommand ?? (attachSharedFileCommand = new Xamarin.Forms.Command(async () => await attachSharedFile()));

        private ICommand attachSharedFileCommand;

        /// <summary>
        /// Opens the attachment list only when sharing is enabled, then refreshes the enabled flag.
        /// </summary>
        private async Task attachSharedFile()
        {
            if (myPage == null)
                return;

            if (shareEnabled)
                await navigateToAttachmentsList(myPage.Rec);

            AttachSharedFileEnabled = shareEnabled;
        }

        /// <summary>
        /// Nothing happens when the record has no attachment list. Otherwise the list query runs
        /// and the list opens with shared files added automatically.
        /// </summary>
        internal async static Task navigateToAttachmentsList(Record rec)
        {
            if (rec == null)
                return;

            var attachRec = RecordList.createAttachmentList(rec);

            if (attachRec != null)
            {
                await attachRec.listActivateQuery(false);
                attachRec.AutoAddShareFile = true;
                await attachRec.Present();
            }
        }

        private void updateSharingStatus()
        {
            if (this == App.INSTANCE.CurrentViewModel)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await attachSharedFile();
                });
            }
        }
        #endregion // ~Share//

        #region Page Designer
        public override bool DesignModeOnly => myPage?.DesignModeOnly ?? false;
        /// <summary>
        /// First tap enters the designer: any edit is cancelled with a trigger action (no dialog,
        /// no back navigation), Items switch to every non-PK field, and design records are loaded.
        /// Later taps open the edit-command menu.
        /// </summary>
        internal override ICommand startDesignModeCommand
        {
            get
            {
                if (_startDesignModeCommand == null)
                {
                    _startDesignModeCommand = new Xamarin.Forms.Command(async () =>
                    {
                        if (DesignModeEnabled)
                            DesignShowMenuOfType(CommandLinkType.Edit);
                        else
                        {
                            if (IsEditMode)
                            {
                                App.INSTANCE.RemovePopup();
                                await stopEdit(ActionButtons.Cancel, TriggerActions.Cancel, true);
                            }
                            nonVisbleItems = new List<CommandLink>();
                            DesignModeEnabled = true;
                            reinitItems(true, false);
                            createDesignRecords();
                            var invisibleField = Items.FirstOrDefault(i => !i.ToShow);
                            // Assumes shown items come before hidden ones. For example, with 6
                            // items and the first hidden one at index 4, the first 4 count as
                            // visible.
                            visibleItemsNumber = (invisibleField != null) ? Items.IndexOf(invisibleField) : Items.Count;
                            MessagingCenter.Send(this, DesignModeActionMessage);
                        }
                    }
                    );
                }

                return _startDesignModeCommand;
            }
        }

        internal const string DesignModeActionMessage = "PageDesignModeActionMessage";
        internal const string RelayoutViewMessage = "PageRelayoutViewMessage";
        /// <summary>
        /// Index where the visible block of Items ends; changeToShowForField moves it by one.
        /// </summary>
        private int visibleItemsNumber;

        /// <summary>
        /// Dragging across the visible/hidden boundary toggles the source's visibility before
        /// moving it. Items is replaced with a new collection so bound views pick up the new order.
        /// </summary>
        internal override void DesignExchangeItems(object source, object destination)
        {
            if (source == null || destination == null)
                return;

            //swtitch to visble
            changeSourceToShowStatus(source as PageField, destination as PageField);
            //change indexes
            changeItemsPositions(source as PageField, destination as PageField);

            Items = new ObservableCollection<PageField>(Items);
            sendUpdateItems();
        }

        /// <summary>
        /// Toggles visibility, then moves the field to the end of the other visible items. For
        /// example, with 4 other visible items it is inserted at index 4.
        /// </summary>
        internal void DesignAddOrRemoveItem(object src, bool add)
        {
            PageField source = src as PageField;
            if (source != null)
            {
                int srcIndx = Items.IndexOf(source);
                changeToShowForField(source, srcIndx, add);
                // update position
                int itemsToShow = Items.Count(i => i.ToShowInDesignMode && (i != source));
                changeItemsPositionToLastVisible(source, itemsToShow);
                Items = new ObservableCollection<PageField>(Items);
                sendUpdateItems();
            }
        }

        /// <summary>
        /// Items and designCurrentItems are parallel lists with matching indices. After shifting,
        /// the source gets a ShowOrder one above its new previous neighbour, or equal to it when
        /// the next neighbour already shares that value. For example, prev 3 and next 4 give 4;
        /// prev 3 and next 3 give 3.
        /// </summary>
        private void changeItemsPositions(PageField source, PageField destination)
        {
            if (source == null || destination == null || Items == null)
                return;

            int srcIndx = Items.IndexOf(source);
            int destinIndx = Items.IndexOf(destination);
            // Unlike the source index, the destination may equal Items.Count.
            if (srcIndx < 0 || srcIndx >= Items.Count || destinIndx < 0 || destinIndx > Items.Count)
                return;

            //in design mode items in middle of screen are dragged, so no need to change ToShow 
            // update position - change and store 'ORD' value on record
            PageRecord prevItem = designCurrentItems[srcIndx];
            updateItemsPositions(srcIndx, destinIndx);
            Items[destinIndx] = source;
            designCurrentItems[destinIndx] = prevItem;

            Field f = getRecordField(designCurrentItems[destinIndx], "ShowOrder", DesignOrdColumnName);
            if (f != null)
            {
                if ((f.FieldValue is long) && ((long)f.FieldValue >= 0))
                {
                    Field prv = (destinIndx > 0) ? getRecordField(designCurrentItems[destinIndx - 1], "ShowOrder", DesignOrdColumnName) : null;
                    long prev = ((prv != null) && (prv.FieldValue is long) && ((long)prv.FieldValue >= 0)) ? (long)prv.FieldValue : 0;
                    Field nxt = ((destinIndx + 1) < designCurrentItems.Count) ? designCurrentItems[destinIndx + 1].Fields.FirstOrDefault(fld => "ShowOrder".Equals(fld.ColumnName)) : null;
                    long next = prev + 1;
                    if ((nxt != null) && (nxt.FieldValue is long) && ((long)nxt.FieldValue >= 0) && ((long)nxt.FieldValue == prev))
                    {//means order is off and did not recalc by moved field and modified changed order values - let's fix it a bit!
                        next = prev;
                    }
                    f.SetPendingValue(next);
                }
            }
        }

        private void changeItemsPositionToLastVisible(PageField source, int destinIndx)
        {
            if (source == null || Items == null)
                return;

            int srcIndx = Items.IndexOf(source);
            if (srcIndx < 0 || srcIndx >= Items.Count)
                return;

            PageRecord src = designCurrentItems[srcIndx];
            Items.Remove(source);
            designCurrentItems.Remove(src);
            Items.Insert(destinIndx, source);
            designCurrentItems.Insert(destinIndx, src);

            Field ord = designCurrentItems[destinIndx].Fields.FirstOrDefault(f => "ShowOrder".Equals(f.ColumnName));
            if (ord != null)
            {
                if ((ord.FieldValue is long) && ((long)ord.FieldValue > 0))
                {
                    Field prv = (destinIndx > 0) ? designCurrentItems[destinIndx - 1].Fields.FirstOrDefault(f => "ShowOrder".Equals(f.ColumnName)) : null;
                    long prev = ((prv != null) && (prv.FieldValue is long) && ((long)prv.FieldValue > 0)) ? (long)prv.FieldValue : 0;
                    Field nxt = ((destinIndx + 1) < designCurrentItems.Count) ? designCurrentItems[destinIndx + 1].Fields.FirstOrDefault(f => "ShowOrder".Equals(f.ColumnName)) : null;
                    long next = prev + 1;
                    if ((nxt != null) && (nxt.FieldValue is long) && ((long)nxt.FieldValue > 0) && ((long)nxt.FieldValue == prev))
                    {//means order is off and did not recalc by moved field and modified changed order values - let's fix it a bit!
                        next = prev;
                    }
                    ord.SetPendingValue(next);
                }
            }
        }

        /// <summary>
        /// Each displaced item gets the ShowOrder value of the slot it moves into, then both lists
        /// shift by one. For example, moving index 1 to 3 with orders 10, 20, 30, 40: the item at 2
        /// gets 20 and the item at 3 gets 30, then both shift left.
        /// </summary>
        private void updateItemsPositions(int srcIndx, int destinIndx)
        {
            if (srcIndx < 0 || destinIndx < 0)
                return;

            int start = srcIndx < destinIndx ? srcIndx : destinIndx;
            int end = srcIndx > destinIndx ? srcIndx : destinIndx;
            if (srcIndx < destinIndx)
            {
                for (int i = end; i > start; --i)
                {
                    updateOrderValue(i - 1, 1);
                }
                for (int i = start; i < end; ++i)
                {
                    updatePositions(i, 1);
                }
            }
            else
            {
                for (int i = start + 1; i <= end; ++i)
                {
                    updateOrderValue(i, -1);
                }

                for (int i = end; i > start; --i)
                {
                    updatePositions(i, -1);
                }
            }
        }

        /// <summary>
        /// Copies the neighbour at i + advanceBy into slot i of both lists.
        /// </summary>
        private void updatePositions(int i, int advanceBy)
        {
            Items[i] = Items[i + advanceBy];
            designCurrentItems[i] = designCurrentItems[i + advanceBy];
        }

        /// <summary>
        /// Sets the pending ShowOrder of the item at i + advanceBy to the current ShowOrder of the
        /// item at i, when both are longs.
        /// </summary>
        private void updateOrderValue(int i, int advanceBy)
        {
            PageRecord prevItem = designCurrentItems[i];
            PageRecord nextItem = designCurrentItems[i+advanceBy];
            Field prvField = getRecordField(prevItem, "ShowOrder", DesignOrdColumnName);
            Field nxtField = getRecordField(nextItem, "ShowOrder", DesignOrdColumnName);
            if (prvField != null)
                                    { if ((prvField.FieldValue is long) && (nxtField != null) && (nxtField.FieldValue is long)) { 
                    long currOrder = (long)prvField.FieldValue;
                    nxtField.SetPendingValue(currOrder);
                } }
        }

        /// <summary>
        /// The source changes visibility only when the drag crosses the boundary, in either
        /// direction.
        /// </summary>
        private void changeSourceToShowStatus(PageField source, PageField destination)
        {
            if (source == null || destination == null || Items == null)
                return;

            int srcIndx = Items.IndexOf(source);
            int destinIndx = Items.IndexOf(destination);
            if (srcIndx >= visibleItemsNumber && destinIndx < visibleItemsNumber)
            {
                changeToShowForField(source, srcIndx, true);
            }
            else if (srcIndx < visibleItemsNumber && destinIndx >= visibleItemsNumber)
            {
                changeToShowForField(source, srcIndx, false);
            }
        }

        /// <summary>
        /// The design record's show column is updated only when it holds a bool; the visible-count
        /// boundary moves either way.
        /// </summary>
        private void changeToShowForField(PageField source, int indx, bool toShow)
        {
            source.ToShowInDesignMode = toShow;

            PageField pro = designCurrentItems[indx].PageFields.FirstOrDefault(f => ShowColumnName.Equals(f.ColumnName));

            if (pro != null)
            {
                if (pro.FieldValue is bool isShown)
                {
                    pro.SetPendingValue(toShow);
                }
            }

            visibleItemsNumber += toShow ? 1 : -1;
        }

        /// <summary>
        /// A visible field is hidden and moved. A command is taken from the page's commands, put
        /// first in the hidden list, removed from the toolbar with its placeholders rebuilt, and
        /// marked as not shown in its design record.
        /// </summary>
        internal override void DesignDeleteCommand(object obj, bool notifyUpdates = true)//in field desc or commandLink
        {
            PageField pageField = obj as PageField;

            if (pageField != null)
            {
                if (pageField.ToShowInDesignMode)
                {
                    DesignAddOrRemoveItem(pageField, false);
                }
            }
            else if (obj is CommandLink cmd)
            {

                if (myPage.Commands.Contains(cmd))
                {
                    myPage.Commands.Remove(cmd);
                    nonVisbleItems.Insert(0, cmd);
                }

                if (cmd.LinkType == CommandLinkType.PageToolbar)
                {
                    removeEmptyPageToolbars();
                    if (PageToolbarCommands.Contains(cmd))
                        PageToolbarCommands.Remove(cmd);
                    addEmptyCommands(PageToolbarCommands);
                    MessagingCenter.Send(this, UpdatePageToolbarMessage);
                }

                updatePropertyCommandRecord(cmd, myRec.PageName, ToShowColumnName, false, ShowColumnName);
            }
        }
        /// <summary>
        /// A hidden field is shown; anything else that is a CommandLink is added to the page
        /// toolbar.
        /// </summary>
        internal override void DesignAddCommand(object obj, bool notifyUpdates = true)
        {
            PageField field = obj as PageField;
            if ((field != null) && !field.ToShowInDesignMode)
            {
                DesignAddOrRemoveItem(field, true);
            }
            else
            {
                var cmd = obj as CommandLink;
                if (cmd != null)
                    DesignAddCommand(cmd, CommandLinkType.PageToolbar);
            }
        }

        private PageField getLastVisible()
        {
            if (Items == null) return null;
            return Items.LastOrDefault(i => i.ToShowInDesignMode);
        }
        private PageField getFirstNonVisible()
        {
            if (Items == null) return null;
            return Items.FirstOrDefault(i => !i.ToShowInDesignMode);
        }

        /// <summary>
        /// The new order is one past the last real toolbar command, or 99 when there is none. A
        /// command from another link type is copied into a new toolbar command with its own design
        /// record; a previously hidden one is restored. Link type, order and shown flag are then
        /// written to the design records.
        /// </summary>
        private void DesignAddCommand(Command source, CommandLinkType type)
        {
            if (isEmptyCommand(source)) return;
            var src = source as CommandLink;

            if (src != null)
            {
                removeEmptyPageToolbars();
                //setting new order
                CommandLink lastCmd = (type == CommandLinkType.PageToolbar) ?
                    PageToolbarCommands?.LastOrDefault(i => !isEmptyCommand(i)) : null;
                int newOrder = (lastCmd != null) ? lastCmd.LinkOrder + 1 : 99;

                //handling available commands (source)
                if (((src.LinkType != CommandLinkType.PageToolbar) && (type == CommandLinkType.PageToolbar)) || nonVisbleItems.Contains(src))
                {
                    if (!nonVisbleItems.Contains(src))
                    {
                        CommandLink cmdNew = new CommandLink(source.Name) { LinkType = CommandLinkType.PageToolbar };
                        addDesignCommandRecord(cmdNew, CommandLinkType.PageToolbar, myRec.PageName, true);
                        updatePropertyCommandRecord(cmdNew, myRec.PageName, CommandTypeColumnName, type.ToStringLinkType());
                        src = cmdNew;
                    }
                    else
                    {
                        nonVisbleItems.Remove(src);
                    }
                }
                //updateing this at the end to keep ordering
                if (type == CommandLinkType.PageToolbar && !PageToolbarCommands.Contains(src))
                    PageToolbarCommands.Add(src);
                if (src.LinkType != type)
                {
                    src.LinkType = type;
                    updatePropertyCommandRecord(src, myRec.PageName, CommandTypeColumnName, type.ToStringLinkType());
                }
                src.LinkOrder = newOrder;
                updateRecordCommandOrder(src, myRec.PageName); //needed if remove/add was used
                updatePropertyCommandRecord(src, myRec.PageName, ToShowColumnName, true, ShowColumnName);


                if ((src.LinkType == CommandLinkType.PageToolbar) && (type == CommandLinkType.PageToolbar))
                {
                    reorderPageToolbar();
                }
                addEmptyCommands(PageToolbarCommands);
                MessagingCenter.Send(this, UpdatePageToolbarMessage);
            }
        }

        /// <summary>
        /// Outside the designer app nothing is design-read-only. Pages whose names start with "Sys"
        /// always are; other pages are checked by loading their SysPage record on every read.
        /// </summary>
        protected override bool DesignModeReadOnly
        {
            get
            {
                if (!App.IsDesignApp)
                    return false;
                var name = myRec.PageName;
                if (name.StartsWith("Sys"))
                    return true;
                Page p = new Page(SysPageName, false);
                PageRecord pr = new PageRecord(p);
                pr.PK.PendingValue = myRec.PageName;
                pr.Refresh();
                return (pr.IsReadonly || p.IsReadOnly);
            }
        }

        /// <summary>
        /// Loads the page's definition record, then one design record per design field keyed
        /// "page.column", then one record per page command. A "Page ... does not exist" error is
        /// shown after 200 ms and the designer is cancelled on the main thread.
        /// </summary>
        protected override void createDesignRecords()
        {
            try
            {
                //loading page()SysPage
                var pageRec = new PageRecord(new Page(SysPageName, false));
                pageRec.PK.PendingValue = myRec.PageName;
                pageRec.Refresh();
                var explodedPage = new Page(SysPageItemName, CommandType.ShowSinglePage, null, pageRec);


                designCurrentItems = new List<PageRecord>();
                foreach (var field in designFields)
                {
                    var rec = new PageRecord(explodedPage);//single line in a zebra page - each represents one page field and its properties
                    rec.PK.PendingValue = myRec.PageName + "." + field.ColumnName;
                    rec.Refresh();
                    designCurrentItems.Add(rec);
                }

                //generate tool bar line

                var commandsPageRec = new PageRecord(new Page("SysCommand", false));
                commandsPageRec.PK.PendingValue = myRec.PageName;
                commandsPageRec.Refresh();
                var commandsPage = new Page(SysCmdFromEnt, CommandType.ShowSinglePage, null, commandsPageRec);

                designCurrentCommands = new Dictionary<Command, PageRecord>();
                foreach (var cmd in myPage.Commands)
                {
                    var cmdRec = new PageRecord(commandsPage);
                    cmdRec.FK.PendingValue = cmd.Name;
                    // Command records are keyed as name:page:linkType, as the command settings are.
                    cmdRec.PK.PendingValue = string.Format("{0}:{1}:{2}", cmd.Name, myRec.PageName, (int)(cmd?.LinkType ?? CommandLinkType.Standart));
                    cmdRec.Refresh();
                    designCurrentCommands[cmd] = cmdRec;
                }
            }
            catch (Exception e)
            {
                Logger.AddErrorToLog(e);
                if (Regex.IsMatch(e.Message, "Page .* does not exist"))
                {
                    Task.Run(async () =>
                    {
                        await Task.Delay(200);
                        await App.INSTANCE.ShowErrorAndWait(e.Message, true, "message_title");
                        await Device.InvokeOnMainThreadAsync(async () =>
                        {
                            return await stopEdit(ActionButtons.Cancel, TriggerActions.None);
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Every page field except deletion markers and the PK; designCurrentItems is built in this
        /// order.
        /// </summary>
        internal IEnumerable<PageField> designFields => myRec?.PageFields?.Where(f => !f.IsDeletionMarker && !f.IsPK);

        /// <summary>
        /// will do actions where needed after data change from design mode cancelled/committed,
        /// won't get new data from DB
        /// </summary>
        private void reinitItems(bool isDesignMode, bool wasInDesignMode)
        {
            if (isDesignMode)
            {
                Items = new ObservableCollection<PageField>(designFields);
                foreach (var i in Items)
                {
                    i.ToShowInDesignMode = i.ToShow;
                }
                sendUpdateItems();
            }
            else
            {
                // Leaving the designer keeps only shown, known-type, non-picture fields from the
                // current Items.
                Items = new ObservableCollection<PageField>(Items?.Where(f => f != null && f.ToShow && f.Type != ColType.Unknown && !f.IsPicture));
                if (wasInDesignMode)
                    sendUpdateItems();
            }
        }

        /// <summary>
        /// Refused while unsaved design changes exist. The menu result is compared with the current
        /// commands: added ones get consecutive orders after the last, a separator and a design
        /// record, while removed ones are hidden and taken off the page. For example, with a last
        /// order of 5, two added commands get 6 and 7.
        /// </summary>
        internal async override Task DesignShowMenuOfType(CommandLinkType type)
        {
            if (DesignChangesExist())
            {
                await App.INSTANCE.ShowErrorAndWait("design_save_changes_message", true, "message_title");
                return;
            }
            var commandMenu = new Menu
            {
                DesignModeOnly = true,
                HasFavoriteMenu = false,
                Title = ((!string.IsNullOrEmpty(ToolbarTitle)) ? ToolbarTitle : Title) + menuSuffixForType(type),
                IsMainMenu = false,
                Name = myPage.Name,
                reference = myRec,
                HasReturnTask = true
            };

            var currentCommands = myPage.Commands.Where(c => c != null && c.LinkType == type).OrderBy(c => c.LinkOrder).ToList();
            if (currentCommands == null)
                return;

            int cmdOrder = (currentCommands.Count > 0) ? currentCommands.LastOrDefault().LinkOrder + 1 : 1;
            commandMenu.Commands = currentCommands;
            var res = await commandMenu.Present();

            // Any result other than a command list leaves the commands unchanged.
            if (!(res is List<Command>))
                return;

            List<CommandLink> newCommands = (res as List<Command>)?.Cast<CommandLink>().ToList() ?? commandMenu.Commands;
            var itemsAdded = newCommands.Except(currentCommands);
            if (itemsAdded != null)
            {
                foreach (var item in itemsAdded)
                {
                    item.LinkOrder = cmdOrder;
                    ++cmdOrder;
                    item.AddSeparatorAfter = true;
                    addDesignCommandRecord(item, type, myRec.PageName);
                    myPage.Commands.Add(item);
                }
            }

            var itemsRemoved = currentCommands.Except(newCommands);
            if (itemsRemoved != null)
            {
                foreach (var item in itemsRemoved)
                {
                    changeDesignVisibility(item, false);
                    myPage.Commands.Remove(item);
                }
            }

            _floatingButtonCommands = null;
            sendUpdateItems();
        }

        /// <summary>
        /// A drop onto a placeholder adds the source. Between toolbar commands, the source takes
        /// the target's order when it is new or comes after the target, and the commands from the
        /// target on shift up by one; otherwise the source goes right after the target. For
        /// example, order 5 dropped on order 2 gives the source 2 and moves 2 onward up by one.
        /// Dropping a toolbar command on a non-toolbar or hidden one removes it.
        /// </summary>
        internal override void DesignExchangeCommands(Command source, Command dst)
        {
            if (isEmptyCommand(source) || isEmptyCommand(dst))
            {
                if (isEmptyCommand(dst))
                {
                    var src = source as CommandLink;
                    if (src != null)
                        DesignAddCommand(src);
                }
                return;
            }

            var src1 = source as CommandLink;
            if (src1 != null)
            {
                var dst1 = dst as CommandLink;
                if (dst1 != null)
                {
                    removeEmptyPageToolbars();
                    bool srcNew = false;
                    //handling available commands (source)
                    if ((src1.LinkType != CommandLinkType.PageToolbar && dst1.LinkType == CommandLinkType.PageToolbar) || nonVisbleItems.Contains(src1))
                    {
                        srcNew = (src1.LinkType != CommandLinkType.PageToolbar);
                        if (!nonVisbleItems.Contains(src1))
                        {
                            CommandLink cmdNew = new CommandLink(source.Name)
                            {
                                LinkType = CommandLinkType.PageToolbar,
                                LinkOrder = dst1.LinkOrder
                            };
                            addDesignCommandRecord(cmdNew, CommandLinkType.PageToolbar, myRec.PageName, true);
                            src1 = cmdNew;
                        }
                        else
                        {
                            nonVisbleItems.Remove(src1);
                        }
                        if (!PageToolbarCommands.Contains(src1))
                        {
                            PageToolbarCommands.Add(src1);
                        }

                        updatePropertyCommandRecord(src1, myRec.PageName, ToShowColumnName, true, ShowColumnName);
                    }

                    //updateing this at the end to keep ordering
                    if (src1.LinkType == CommandLinkType.PageToolbar && dst1.LinkType == CommandLinkType.PageToolbar && !nonVisbleItems.Contains(dst1))
                    {
                        srcNew = srcNew || (src1.LinkOrder > dst1.LinkOrder);
                        src1.LinkOrder = srcNew ? dst1.LinkOrder : dst1.LinkOrder + 1;
                        designChangeCommandsOrder(dst1, srcNew ? src1 : dst1);
                        updateRecordCommandOrder(src1, myRec.PageName);
                        reorderPageToolbar();
                    }
                    else if (src1.LinkType == CommandLinkType.PageToolbar
                        && ((dst1.LinkType != CommandLinkType.PageToolbar) || nonVisbleItems.Contains(dst1)))
                    {

                        if (!isEmptyCommand(dst1)) DesignDeleteCommand(src1);
                    }
                    addEmptyCommands(PageToolbarCommands);
                    MessagingCenter.Send(this, UpdatePageToolbarMessage);
                }
            }
        }
        /// <summary>
        /// Adds one to LinkOrder of every toolbar command from startCmd to the end, except
        /// `except`, and stores each new order.
        /// </summary>
        private void designChangeCommandsOrder(CommandLink startCmd, CommandLink except)
        {
            if (PageToolbarCommands == null || startCmd == null)
                return;
            int currIndx = PageToolbarCommands.IndexOf(startCmd);
            if (currIndx < 0 || currIndx >= PageToolbarCommands.Count)
                return;

            while (currIndx < PageToolbarCommands.Count)
            {
                var cmd = PageToolbarCommands[currIndx];
                {
                    if (cmd is object && !Equals(cmd, except))
                    {
                        cmd.LinkOrder = cmd.LinkOrder + 1;
                        updateRecordCommandOrder(cmd, myRec.PageName);
                    }
                }
                currIndx++;
            }
        }

        /// <summary>
        /// Commands not valid for the record are refused with their stated or computed reason.
        /// </summary>
        internal override async Task DesignAddCommandOfType(CommandLinkType type)
        {
            var cmd = await DesignChooseNewCommandOfType(type);
            if (cmd is object)
            {
                if (cmd.IsValidForRecord(myRec))
                    DesignAddCommand(cmd, type);
                else
                {
                    var reason = cmd.ReasonForNotDisplaying;
                    if (string.IsNullOrEmpty(reason))
                        reason = cmd.getReasonForNotDisplaying();
                    await App.INSTANCE.ShowErrorAndWait(reason, true, "message_title");
                }
            }
        }

        /// <summary>
        /// Replaces the list with a copy sorted by LinkOrder.
        /// </summary>
        private void reorderPageToolbar()
        {
            PageToolbarCommands = new List<CommandLink>(PageToolbarCommands?.OrderBy(c => c.LinkOrder));
        }

        protected override void resetDesignItemsAfterChange(bool resetRecord)
        {
            reinitItems(DesignModeEnabled, true);
        }

        internal const string UpdatePageToolbarMessage = "UpdatePageToolbarMessage";
        internal const string StartEndPageToolbarDesignMessage = "StartEndPageToolbarDesignMessage";

        internal void StartPageToolbarDesign()
        {
            MessagingCenter.Send(this, StartEndPageToolbarDesignMessage, true);
        }
        internal void EndPageToolbarDesign()
        {
            MessagingCenter.Send(this, StartEndPageToolbarDesignMessage, false);
        }

        /// <summary>
        /// Hidden commands first, then original non-toolbar commands that are valid for the record,
        /// not edit-only, and not already hidden or on the toolbar by name; duplicates by name are
        /// removed.
        /// </summary>
        internal override List<CommandLink> DesignAvailableScrollCommands(Record r = null)
        {
            if (myPage == null || PageToolbarCommands == null)
                return null;

            var temp = nonVisbleItems;
            IEnumerable<CommandLink> current = myPage?.OriginalCommands?.Where(c => (c != null) && c.LinkType != CommandLinkType.PageToolbar
                        && c.IsValidForRecord(myRec) && !c.CmdType.ShowOnlyInEditMode() && (!temp.Any(p => p.Name?.Equals(c.Name) ?? false))
                        && (!PageToolbarCommands.Any(p => p.Name?.Equals(c.Name) ?? false)));
            var newAndCurrent = temp?.Concat(current);

            if (newAndCurrent == null)
                return null;

            var newAndCurrentNoDup = newAndCurrent.DistinctBy(c => c.Name);
            return newAndCurrentNoDup?.Cast<CommandLink>()?.ToList();
        }

        /// <summary>
        /// A command is also disabled when it is not on the page toolbar.
        /// </summary>
        internal override bool DesignDisabledItem(Command cmd)
        {
            return base.DesignDisabledItem(cmd)
                || (PageToolbarCommands?.Contains(cmd) == false);
        }

        #endregion

        #region logs
        /// <summary>
        /// Logs the replacement constraints only in server debug mode.
        /// </summary>
        private void addNewConstraintsToDebugMessage(List<CommandItem> items, string name)
        {
            if (!App.IsServerDebugMode || items == null)
                return;

            var infos = items.Select(i => $"Name: {i.Name},\tFromCol: {i.FromCol},\tToCol: {i.ToCol}," +
                    $"\tExpr: {i.Expr},\tIsZoom: {i.IsZoom},\tSummarize: {i.Summarize},\tSameCatalogLine: {i.SameCatalogLine}");

            App.INSTANCE.AddDebugMessage("Execute new action from Page.\n" +
                                            $"Take contraints from command {name}, changing constraints to:\n" + string.Join("\n", infos));
        }
        #endregion

        /// <summary>
        /// The exit action given to stopEdit. NextOrNew can turn into New, and any saving action
        /// can turn into Cancel.
        /// </summary>
        protected enum ActionButtons
        {
            Ok,
            Cancel,
            Next,
            Prev,
            New,
            NextOrNew
        }
        /// <summary>
        /// Sent with TriggerActionEventName. None marks an exit the user started, so stopEdit asks
        /// before discarding changes.
        /// </summary>
        public enum TriggerActions
        {
            None,
            Save,
            SaveAndBack,
            SaveAndNext,
            SaveAndNew,
            Cancel,
            CancelAndBack
        }
    }
}
