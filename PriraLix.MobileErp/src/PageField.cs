/*
 * Ties a PageColumn's display settings and a PageRecord to a field shown on a page. It passes the
 * column's flags through properties that fall back to false, 0 or null once Dispose has cleared
 * the column. DeviceCmd strings choose behavior: barcode scanning, keyboard caps, numeric
 * keyboards, spinner date pickers, and opening web, phone, SMS, WhatsApp or map targets. For a
 * lookup, executeLookupCmd first rebuilds the catalog record, builds a RecordList through
 * createLookupList, shows it or a text entry popup, and then sends the chosen value through
 * RunTriggers. SetValue follows the same rebuild-then-trigger path for typed text.
 */
using PriraLix.MobileErp.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using PriraLix.MobileErp;
using PriraLix.MobileErp.Models.DataModel;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class PageField : Field
    {
        /// <summary>
        /// Most instance checks lower-case DeviceCmd before comparing it with these names, so there
        /// the names match whatever the case. The static HideKeyboardIfBarcodeCommand compares them
        /// exactly.
        /// </summary>
        public const string BarcodeOnlyCmdName = "barcodeonly";
        public const string BarcodeCmdName = "barcode";
        public const string AutoBarcodeOnlyCmdName = "autobarcode";
        public const string BarcodeCaps = "barcodecaps";

        public const string KeyboardCaps = "keyboardcaps";
        public const string KeyboardCmdName = "keyboard";

        internal const string PasswordFieldCommand = "password";
        internal const string PasswordHashFieldCommand = "passwordhash";

        public const string WebCmdName = "web";
        public const string PhoneCmdName = "tel";
        public const string SmsCmdName = "sms";
        public const string WhatsappCmdName = "whatsapp";
        public const string MapCmdName = "map";
        public const string MailToCmdName = "mailto";

        #region Spinner

        /// <summary>
        /// IsDecimal compares this mixed-case name exactly, so "numerickeyboard" matches IsNumeric
        /// through the lowercase constant below but not IsDecimal.
        /// </summary>
        public const string NumericKeyboardCmdName = "NumericKeyboard";

        public const string numericKeyboard = "numerickeyboard";
        public const string calculator = "calculator";

        /// <summary>
        /// executeDeviceCmd does nothing for this command. HideKeyboardIfBarcodeCommand lists it,
        /// so the keyboard is also hidden.
        /// </summary>
        internal const string tapKeyboardCmd = "tapkeyboard";

        /// <summary>
        /// This is the backing field for ForceFocus, whose setter raises a property change on every
        /// assignment.
        /// </summary>
        private bool forceFocus;

        #endregion

        private PageColumn pageCol { get; set; }

        /// <summary>
        /// The setter casts to PageColumn, so any other Column type throws InvalidCastException.
        /// ToShowInDesignMode copies ToShow only at this moment; later ToShow changes do not reach
        /// it.
        /// </summary>
        protected override Column Col
        {
            get { return pageCol; }
            set
            {
                pageCol = (PageColumn)value;
                base.Col = value;
                ToShowInDesignMode = pageCol.ToShow;
            }
        }

        /// <summary>
        /// Empty commands are ignored, and so are calls after Dispose has cleared the column.
        /// </summary>
        internal void ChangeLookupCmd(string cmd)
        {
            if (string.IsNullOrEmpty(cmd) || pageCol == null)
                return;
            pageCol.LookupCmd = cmd;
        }


        private PageRecord rec { get; set; }

        protected override Record Rec
        {
            get { return rec; }
        }

        public bool SameCatalogLine
        {
            get { return pageCol?.SameCatalogLine ?? false; }
        }

        public Models.PageFieldFormats FieldFormat
        {
            get { return pageCol == null ? Models.PageFieldFormats.ContentWithTitle : pageCol.FieldFormat; }
        }

        /// <summary>
        /// Undo needs all three conditions at once: the field can be typed into, the page is not a
        /// View page, and the global display setting is on.
        /// </summary>
        public bool HasUndo
        {
            get
            {
                return this.IsEditable
                            && this.rec.Page != null && this.rec.Page.PageType != Models.PageType.View
                            && DisplaySettings.PageFieldHasUndo;
            }
        }

        public event EventHandler<EventArgs> FieldTextUpdated;

        /// <summary>
        /// Any lookup command or popup editing makes a field non-editable in place. A null Col
        /// gives false, because the null-conditional chain does not equal true.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return !IsReadonly && Col?.Type.IsEditable() == true &&
                       string.IsNullOrEmpty(pageCol?.LookupCmd) && !EditViaPopup;
            }
        }

        /// <summary>
        /// A Bool column counts as a switch only when it cannot be edited in place.
        /// </summary>
        public bool IsSwitch { get { return !IsEditable && Type == ColType.Bool; } }

        public bool IsMandatory { get { return pageCol?.IsMandatory ?? false; } }

        public bool Summarize { get { return pageCol?.Summarize ?? false; } }


        public bool TaskInProgress { get; set; }

        /// <summary>
        /// PreviousOrDefaultValue returns this value and falls back to the type default when it is
        /// null.
        /// </summary>
        internal Object storedValue { get; set; }

        /// <summary>
        /// An id column counts as an id here only when it is read-only or hidden; a visible,
        /// editable id column does not.
        /// </summary>
        public override bool IsId
        {
            get { return pageCol != null && (pageCol.IsId && (pageCol.IsReadonly || !pageCol.ToShow)); }
        }

        /// <summary>
        /// These pass-through properties return false, 0 or null once pageCol is null, for example
        /// after Dispose.
        /// </summary>
        public override bool IsReadonly { get { return pageCol?.IsReadonly ?? false; } }
        public int ShowOrder { get { return pageCol == null ? 0 : pageCol.ShowOrder; } }


        /// <summary>
        /// The fallback is false, although a PageColumn's ShowTitle starts as true.
        /// </summary>
        public bool ShowTitle { get { return pageCol?.ShowTitle ?? false; } }

        public string LookupCmd { get { return pageCol?.LookupCmd; } }
        public string DeviceCmd { get { return pageCol?.DeviceCmd; } }
        public string NextCmd { get { return pageCol?.NextCmd; } }
        public override string Title { get { return pageCol?.Title; } }
        public bool ToShow { get { return pageCol?.ToShow ?? false; } }
        /// <summary>
        /// It starts from ToShow when Col is set and is then changed on its own, so it can differ
        /// from ToShow.
        /// </summary>
        public bool ToShowInDesignMode { get; set; }
        public bool IsPicture { get { return pageCol?.IsPicture ?? false; } }

        public int MaxWidth { get { return pageCol == null ? 0 : pageCol.MaxWidth; } }

        public string TriggerText { get { return pageCol?.TriggerText; } }

        public PageField(PageColumn col, PageRecord r)
            : base(col)
        {
            rec = r;
        }

        public override bool IsPhoneNumber
        {
            get
            {
                return PageCellView.IsPhoneNumber(DeviceCmd);
            }
        }

        public override bool IsEmail
        {
            get { return DeviceCmd != null && DeviceCmd.Equals(MailToCmdName); }
        }

        public override bool IsDecimal
        {
            get
            {
                return base.IsDecimal || (DeviceCmd?.Equals(NumericKeyboardCmdName) ?? false);
            }
        }

        public override bool IsPassword
        {
            // StartsWith is case-sensitive, so "passwordhash" also counts as a password but
            // "Password" does not.
            get { return DeviceCmd != null && DeviceCmd.StartsWith(PasswordFieldCommand); }
        }

        public string FontStyle
        {
            get { return pageCol?.FontStyle; }
        }
        public string TitleStyle
        {
            get { return pageCol?.TitleStyle; }
        }

        public bool IsBarcodeOnlyCommand
        {
            // Lower-casing makes this case-insensitive; a null DeviceCmd compares as null and
            // gives false.
            get { return BarcodeOnlyCmdName.Equals(DeviceCmd?.ToLower()); }
        }
        public bool IsAutoBarcode
        {
            get { return DeviceCmd?.ToLower()?.Equals(AutoBarcodeOnlyCmdName) ?? false; }
        }

        public bool IsBarcodeCommand
        {
            get
            {
                // True for any of the four barcode variants: barcodeonly, barcode, autobarcode and
                // barcodecaps.
                return BarcodeOnlyCmdName.Equals(DeviceCmd?.ToLower()) || BarcodeCmdName.Equals(DeviceCmd?.ToLower()) || AutoBarcodeOnlyCmdName.Equals(DeviceCmd?.ToLower()) || BarcodeCaps.Equals(DeviceCmd?.ToLower());
            }
        }

        public bool ForceFocus
        {
            get { return forceFocus; }
            set { forceFocus = value; OnPropertyChanged(nameof(ForceFocus)); }
        }

        /// <summary>
        /// If the flag is already true, it is first set to false, so listeners get a
        /// false-then-true pair of notifications instead of a repeated true.
        /// </summary>
        internal void SetFocus()
        {
            if (ForceFocus)
            {
                this.ForceFocus = false;
            }
            this.ForceFocus = true;
        }


        /// <summary>
        /// Gives false without running anything once Dispose has cleared the record.
        /// </summary>
        public async Task<bool> RunTriggers(object newValue)
        {
            return rec == null ? false : await this.rec.RunTriggers(this, newValue);
        }

        public bool EditViaPopup { get; set; }

        static ICommand _deviceCommand;
        static ICommand _phoneCommand;

        /// <summary>
        /// The command is created on first use and shared by all fields; each call receives the
        /// field as its parameter.
        /// </summary>
        public static ICommand DeviceCommand
        {
            get
            {
                if (_deviceCommand == null)
                    _deviceCommand = new Command<PageField>(async (f) => { await f.executeDeviceCmd(); });

                return _deviceCommand;
            }
        }

        public static ICommand PhoneCommand
        {
            get
            {
                if (_phoneCommand == null)
                    _phoneCommand = new Command<PageField>(async (f) => { await f.executeDeviceCmd(PhoneCmdName); });

                return _phoneCommand;
            }
        }


        public override bool IsNumeric
        {
            get { return PageField.numericKeyboard.Equals(DeviceCmd) || PageField.calculator.Equals(DeviceCmd) || base.IsNumeric; }
        }

        /// <summary>
        /// Gives null when there is no lookup command or it is not zoomable. Otherwise it builds a
        /// Report command on this record with one zoom constraint naming this column and the lookup
        /// command.
        /// </summary>
        public Command CreateZoomCommand()
        {
            if (string.IsNullOrEmpty(LookupCmd) || !BaseTable.IsZoomable(LookupCmd))
            {
                return null;
            }

            CommandItem zoomConstraint = new CommandItem
            {
                FromCol = pageCol?.Name,
                IsZoom = true,
                Name = LookupCmd
            };

            Command result = new Command(LookupCmd, true, rec)
            {
                ReferenceRecord = rec,
                Items = { zoomConstraint },
                CmdType = Models.CommandType.Report,
                Icon = "zoom"
            };

            return result;
        }


        public void OnTextUpdated()
        {
            FieldTextUpdated?.Invoke(this, null);
        }


        /// <summary>
        /// Builds the list that a lookup presents. A Catalog command first fills r from its
        /// constraints and moves on to its next command. A Design command builds a page and creates
        /// the list from that page's next command. Any other command creates the list directly. A
        /// list with rows and columns is returned at once. An empty list follows its next command,
        /// except a keyboard one, and lookupsNames stops the chain from looping.
        /// </summary>
        private async Task<RecordList> createLookupList(string commandString, Record r, List<string> lookupsNames)
        {
            if (string.IsNullOrEmpty(commandString))
            {
                return null;
            }

            // The page's local variables help resolve the first command; the chained commands
            // built later receive none.
            var page = (Rec as PageRecord)?.Page;
            Command cmd = new Command(commandString, true, r, page?.LocalVars);
            RecordList recList = null;
            if (cmd != null && cmd.IsValid)
            {
                if (cmd.CmdType == Models.CommandType.Catalog)
                {
                    // If the constraints cannot be filled into r, no list is offered.
                    if (!(await rec.fillByConstraints(r, cmd.Items, true)))
                    {
                        return null;
                    }

                    if (!string.IsNullOrEmpty(cmd.NextCmd))
                    {
                        cmd = new Command(cmd.NextCmd, true, r, null);
                    }
                    if (cmd == null || !cmd.IsValid)
                    {
                        return null;
                    }
                }
                // This check runs on the command chosen above, so a Catalog command whose next
                // command is a Design command takes both branches.
                if (cmd.CmdType == Models.CommandType.Design)
                {
                    Page p = cmd.CreateNewEntity(r) as Page;
                    if (p != null)
                    {
                        if (!await p.FinishPageBuilding(false, cmd.Items, r))
                        {
                            return null;
                        }
                    }

                    if (p != null && !string.IsNullOrEmpty(cmd.NextCmd))
                    {
                        // Skipped when the entity was not a Page, as there is no page record to
                        // chain from.
                        cmd = new Command(cmd.NextCmd, true, p.Rec);

                        if (cmd == null || !cmd.IsValid)
                        {
                            return null;
                        }
                        // The list is created against the page's record, so its query can see the
                        // values the page filled in.
                        recList = cmd.CreateNewEntity(p.Rec) as RecordList;
                    }
                }

                // This applies when no Design chain produced a list, including a Design page with
                // no next command.
                if (recList == null)
                {
                    recList = cmd.CreateNewEntity(r) as RecordList;
                }

                if (recList != null)
                {
                    await recList.listActivateQuery(true);
                }

                // Queries are activated before this check, so Items reflects fetched rows.
                if (recList != null && recList.Items != null && recList.Items.Count() > 0 && recList.Columns != null &&
                    recList.Columns.Count() > 0)
                {
                    recList.DeleteIsVisible = true;
                    var c = recList.Columns.FirstOrDefault(n => n.IsReturnValue);
                    // The first IsReturnValue column is used, or column 0 if none is marked. With
                    // columns [Code, Name] and Name marked, index 1 is used; the row whose Name
                    // text equals the field's DisplayText is made bold and becomes the start
                    // position.
                    int returnColIndex = c != null ? recList.Columns.IndexOf(c) : 0;
                    var rr = recList.Items.FirstOrDefault(a => a.Fields[returnColIndex].DisplayText.Equals(this.DisplayText));
                    if (rr != null)
                    {
                        rr.IsBold = true;
                        recList.StartPosition = recList.Items.IndexOf(rr);
                    }
                    return recList;
                }

                // This is reached only when the list has no rows or no columns.
                if (recList != null && !string.IsNullOrEmpty(cmd.NextCmd))
                {
                    recList.NextCmd = new Command(cmd.NextCmd);
                }
                if (recList != null && recList.NextCmd != null && !KeyboardCmdName.Equals(recList.NextCmd.Name?.ToLower()))
                {
                    // The starting command is not added to lookupsNames. For empty lists A→B→A, A
                    // runs a second time, then B is found in the list, and A's empty list is
                    // returned.
                    if (lookupsNames.Contains(recList.NextCmd.Name))
                    {
                        return recList;
                    }
                    else
                    {
                        lookupsNames.Add(recList.NextCmd.Name);
                        return await createLookupList(recList.NextCmd.Name, r, lookupsNames);
                    }
                }
            }

            return recList;
        }

        /// <summary>
        /// Runs the lookup and applies the chosen value. CurrentCommand is saved first and restored
        /// afterwards, because presenting lists or running commands can replace it.
        /// </summary>
        internal async Task<bool> executeLookupCmd(Record r = null)
        {
            object val = null;
            //check if command leads to another command and build accordingly
            List<string> lookupsNames = new List<string>();
            // If the catalog record cannot be rebuilt, nothing is shown and false is returned.
            if (!await reconstructCatalogRecord())
                return false;
            if (r == null)
            {
                r = this.Rec;
            }
            Command tempCmd = App.INSTANCE.CurrentCommand;

            var recList = await createLookupList(LookupCmd, r, lookupsNames);

            Logger.AddMessageToLog(" Executing command " + this.LookupCmd);

            // For FontStyle in global settings
            if ("fontStyle".Equals(LookupCmd))
            {
                // The font style menu sets the value when an item is tapped. The method returns
                // true once the menu is shown, whether or not an item is chosen, and false when
                // there are no fonts.
                try
                {
                    var l = getAllStylesCommand();
                    if (l == null)
                    {
                        return false;
                    }

                    var choosePage = new PopupMenuModel(l,
                        Translate.getTranslation("choose_font_style"),
                        null, PopupPosition.Center);
                    await choosePage.Present();
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.AddErrorToLog(ex);
                    return false;
                }
            }

            if (recList != null)
            {
                // An empty list with no database search whose next command is "keyboard" becomes a
                // free-text popup filled with the current text. Newlines in the entry are turned
                // into spaces.
                if (!recList.ListDBSearch && (recList.Items == null || recList.Items.Count == 0) && KeyboardCmdName.Equals(recList.NextCmd?.Name?.ToLower()))
                {
                    val = await new PopupEntryDialogModel(
                         this.Title, this.DisplayText, true, false
                        )
                    {
                        Field = this
                    }.Present();

                    val = val?.ToString()?.Replace('\n', ' ');
                }
                else
                {
                    // The field waits for the row the user chooses.
                    recList.HasReturnTask = true;
                    val = await recList.Present();
                }
            }
            else
            {
                // With no list, a Function lookup is run directly and its result becomes the value
                // with no error shown. Any other case, including an unknown command, which is also
                // logged, shows the "no values" error.
                bool showError = true;
                if (!string.IsNullOrEmpty(LookupCmd))
                {
                    Command cmd = new Command(LookupCmd, true, rec);
                    if (cmd.CmdType == Models.CommandType.Function)
                    {
                        cmd.ReferenceRecord = rec;
                        showError = false;
                        val = await cmd.Execute(rec);
                    }
                    else if (cmd.CmdType == Models.CommandType.Unknown)
                    {

                        Logger.AddMessageToLog("Command " + "" + LookupCmd + "" + " does not exist");
                    }
                }

                if (showError)
                {
                    await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("no_values_to_choose_label"));
                }
            }


            // This puts back the command that was current before the lookup, whatever the popups
            // changed it to.
            if (App.INSTANCE.CurrentCommand != tempCmd)
            {
                App.INSTANCE.CurrentCommand = tempCmd;
            }

            // A null result, meaning the user cancelled or there was no selection, or a cleared
            // record, leaves the field unchanged and gives false.
            if (val != null && this.rec != null)
            {
                App.INSTANCE.LastInputType = InputType.Choose;
                // An empty string chosen from a list becomes the column type's default value
                // before the triggers run.
                if (val is string && string.Empty.Equals(val))
                {
                    val = this.Type.defaultValue();
                }

                // If the triggers reject the value, false is returned and neither listeners nor
                // the list row are told of an update.
                if (!(await this.RunTriggers(val)))
                    return false;

                OnTextUpdated();
                updateRecordUI();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives null when there is no valid active connection or its font dictionary is empty.
        /// Otherwise it makes one primary menu item per font name.
        /// </summary>
        IEnumerable<ICommandMenuItem> getAllStylesCommand()
        {
            List<ICommandMenuItem> items = new List<ICommandMenuItem>();

            var fl = Connection.IsActiveAndValid ? Connection.ActiveConnection.FontsDictionary : null;
            if (fl == null || fl.Count == 0)
            {
                return null;
            }

            foreach (var kv in fl)
            {
                var name = kv.Key;

                CommandLink l = new CommandLink
                {
                    Name = name,
                    MenuItemTitle = name,
                    MenuItemCommand = setValueCmd(name),
                    CmdType = Models.CommandType.Unknown,
                    IsPrimary = true,
                };
                items.Add(l);
            }
            return items;
        }


        /// <summary>
        /// Each item sets the field to its own font name and then raises FieldTextUpdated.
        /// </summary>
        ICommand setValueCmd(string value)
        {
            return new Xamarin.Forms.Command(async () => { await SetValue(value); OnTextUpdated(); });
        }




        #region Spinner

        internal const string spinnerDeviceCmd = "spinner";

        /// <summary>
        /// The match is a case-insensitive substring, so "Spinner15" counts as a spinner.
        /// </summary>
        bool isSpinnerCommand()
        {
            return DeviceCmd?.ToLower().Contains(spinnerDeviceCmd) ?? false;
        }

        /// <summary>
        /// Reads the step that follows the word "spinner": "spinner15" gives 15. A plain "spinner",
        /// or a suffix that does not parse, gives the default of 1.
        /// </summary>
        int spinnerInterval()
        {
            if (isSpinnerCommand())
            {
                int num;
                if (int.TryParse(DeviceCmd?.Substring(spinnerDeviceCmd.Length), out num))
                    return num;
            }
            return 1;
        }
        #endregion

        /// <summary>
        /// Shows a date/time picker, starting from the current value unless the display text is
        /// empty. Date columns drop the time part. Cancelling, or a TaskCanceledException, gives
        /// null.
        /// </summary>
        internal async Task<object> executeDateCmd()
        {
            try
            {
                object val = await new PopupDatetimeModel(Type, !string.IsNullOrEmpty(this.DisplayText) ? (DateTime?)this.FieldValue : null, this.Title, isSpinnerCommand(), spinnerInterval()).Present();
                {

                    if (val != null && this.Type == ColType.Date && val is DateTime)
                    {
                        val = ((DateTime)val).Date;
                    }
                    return val;
                }
            }
            catch (TaskCanceledException) { }
            return null;
        }



        private async Task executeDeviceCmd(string cmd = null)
        {
            if (cmd == null)
            {
                cmd = this.DeviceCmd;
            }
            try
            {
                // Matching here is exact and case-sensitive, and a null command falls to the
                // default branch.
                switch (cmd)
                {
                    case WebCmdName:
                        App.OpenrUriInBrowser(DisplayText);
                        break;
                    case WhatsappCmdName:
                        // Only digits are kept, so "+12 345-678" becomes "12345678" in the
                        // WhatsApp link.
                        App.OpenrUriInBrowser("whatsapp://send/?phone=" + Regex.Replace(DisplayText, "[^0-9]", "") + "&type=phone_number");
                        break;
                    case SmsCmdName:
                        // The URI scheme comes from DeviceCmd itself, not from the cmd argument.
                        Device.OpenUri(new Uri(this.DeviceCmd + ":" + this.DisplayText));
                        break;
                    case PageField.MapCmdName:
                        await Record.NavigateToAddress(this.rec, DisplayText);
                        break;
                    case PageField.PhoneCmdName:
                        {
                            // Without call permission, nothing is dialled and no next command
                            // runs.
                            if (!await PermissionsCheck.CheckCallPermissionAsync())
                            {
                                // Not ok to call
                                return;
                            }

                            await DependencyService.Get<IFileManagement>().DialPhoneNumber(DisplayText);
                            // After dialling, the next command can run only on iOS, only when the
                            // current page shows this field outside edit mode, and only after the
                            // user confirms a warning titled with that command.
                            if (!string.IsNullOrEmpty(this.NextCmd) && App.INSTANCE.CurrentViewModel is PageViewModel p)
                            {
                                if (p.Items.Contains(this) && !p.IsEditMode)
                                {
                                    var c = new Command(NextCmd);
                                    bool ok = c != null
                                        && c.IsValid
                                        && Device.RuntimePlatform == Device.iOS
                                        && (await App.INSTANCE.ShowWarningAndWait(c.Title,
                                        rec.Page.RecordTitle, false));
                                    if (ok)
                                    {
                                        await c.Execute(Rec);
                                    }
                                }
                            }
                            break;
                        }
                    case tapKeyboardCmd:
                        break;

                    // Any other command is used as a URI scheme, for example "mailto:" plus the
                    // field text.
                    default:
                        {
                            App.OpenrUriInBrowser(this.DeviceCmd + ":" + this.DisplayText);
                            break;
                        }
                }
            }
            catch (Exception)
            {
                // Any failure in the branches above, such as a bad URI, is reported as a file-type
                // error about the field text.
                await App.INSTANCE.ShowFileTypeError(this.DisplayText);
            }
        }


        /// <summary>
        /// Sets the value of the field.
        /// </summary>
        /// <param name="val">The value to set</param>
        /// <returns>True if the value was set successfully or false if an error occurs</returns>
        public async Task<bool> SetValue(string val)
        {
            if (App.IsServerDebugMode)
            {
                Logger.AddMessageToLog("PageField SetValue: " + val);
            }
            // TaskInProgress is set back to false on every return path below, whether the call
            // succeeds or fails.
            TaskInProgress = true;
            if (!await reconstructCatalogRecord())
            {
                TaskInProgress = false;
                if (App.IsServerDebugMode)
                {
                    Logger.AddMessageToLog("not reconstruct catalog");
                }
                return false;
            }

            // This marks the catalog item as changed only when a catalog list is the current view.
            updateCatalogTime();

            App.INSTANCE.AddDebugMessage("Filling value " + val + " in field " + this.ColumnName);
            // The text is converted to the column's type before the triggers see it; if they
            // reject it, focus goes back to the field.
            if (!(await RunTriggers(Field.ValueFromString(val, this.Type))))
            {
                this.SetFocus();
                TaskInProgress = false;
                return false;
            }

            TaskInProgress = false;
            updateRecordUI();

            return true;
        }

        /// <summary>
        /// Has no effect unless the current view model is a CatalogListViewModel.
        /// </summary>
        private void updateCatalogTime()
        {
            if (App.INSTANCE.CurrentViewModel is CatalogListViewModel clvm)
            {
                clvm.UpdateItemChangeTime();
            }
        }

        /// <summary>
        /// Flags the owning list row for refresh only when this field's record is a PageRecord that
        /// refers to a ListRecord.
        /// </summary>
        private void updateRecordUI()
        {
            if (this.Rec != null && this.Rec.ReferenceRecord is ListRecord crec)
            {
                if (this.Rec is PageRecord)
                    crec.UpdateRecordUI = true;
            }
        }

        /// <summary>
        /// Changes the ToShow value for this field. This is used in design mode only.
        /// </summary>
        /// <param name="value"></param>
        internal void ChangeToShowMode(bool value)
        {
            // This does nothing outside the design app or after Dispose, and it leaves
            // ToShowInDesignMode as it was.
            if (App.IsDesignApp && pageCol != null)
                pageCol.ToShow = value;
        }

        /// <summary>
        /// Reconstructs the catalog record (classic mode only) by running the constraints of the list again.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> reconstructCatalogRecord()
        {
            ListRecord catRec = this.Rec?.ReferenceRecord as ListRecord;
            // This applies only to a page record opened from a catalog list row that has not yet
            // been built.
            if (this.Rec != null && catRec != null && this.Rec is PageRecord p && p.constructed != true)
            {
                var l = catRec.Parent;
                // isConstructing blocks re-entry: a nested call during the fill skips this block
                // and returns true at once.
                if (l?.FillPage != null && catRec.isConstructing != true)
                {
                    catRec.isConstructing = true;
                    if (App.INSTANCE.CurrentViewModel is CatalogListViewModel clvm)
                    {
                        clvm.SignPropChanges(catRec);
                    }

                    bool ret = true;
                    // Existing records are marked as built without running the fill; only new
                    // records are filled from the list.
                    if (this.Rec.IsNewRecord)
                    {
                        ret = l?.FillPage != null
                            && await l.FillPage.FillCatalogRecord(this.Rec.ReferenceRecord, p);
                    }

                    // A failed fill leaves constructed false, so the next call tries again.
                    p.constructed = ret;
                    catRec.isConstructing = false;
                    return ret;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true if the text value cannot be parsed to the correct value
        /// based on the field's value type
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool ShouldCheckParsing(string text)
        {
            // Only numeric column types are checked, and empty text is never flagged.
            return this.Type.IsNumeric() &&
                                        !string.IsNullOrEmpty(text) && !CanParseValue(text, this.Type);
        }

        /// <summary>
        /// Unlike the instance properties, this compares the command exactly, with no lower-casing.
        /// </summary>
        public static bool HideKeyboardIfBarcodeCommand(string cmd)
        {
            if (string.IsNullOrEmpty(cmd))
                return false;

            return BarcodeOnlyCmdName.Equals(cmd) || AutoBarcodeOnlyCmdName.Equals(cmd)
                || BarcodeCmdName.Equals(cmd) || BarcodeCaps.Equals(cmd) || tapKeyboardCmd.Equals(cmd);
        }

        /// <summary>
        /// True for the keyboardcaps and barcodecaps commands, in any case.
        /// </summary>
        public bool IsCapital
        {
            get
            {
                return KeyboardCaps.Equals(DeviceCmd?.ToLower()) || BarcodeCaps.Equals(DeviceCmd?.ToLower());
            }
        }

        public string ImageDescription
        {
            get
            {

                // Uses the first id field, giving its title and text, for example "Code A1". With
                // no id field, it falls back to the record's description.
                var ff = this.Rec?.Fields?.FirstOrDefault(f => f.IsId);
                if (ff == null)
                {
                    return Rec?.Description;
                }
                return ff.Title + " " + ff.DisplayText;

            }
        }

        public bool Disposed { get; private set; }
        public bool IsTapKeyboard
        {
            get { return PageField.tapKeyboardCmd.Equals(DeviceCmd?.ToLower()); }
        }

        /// <summary>
        /// Does nothing when the record is marked DoNotDispose. Otherwise, properties that read the
        /// column or record return their fallbacks afterwards.
        /// </summary>
        internal void Dispose()
        {

            if (this.rec?.DoNotDispose != true)
            {
                this.Disposed = true;
                pageCol = null;
                rec = null;
            }
        }


        public object PreviousOrDefaultValue()
        {
            return storedValue ?? this.Type.defaultValue();
        }

        private const string spaceChar = " ";

        /// <summary>
        /// Resets the value of a invisible empty field to empty string.
        /// </summary>
        /// <returns></returns>
        public bool ResetValueIfIsEmpty()
        {
            // A field of width 1 holding a single space counts as empty. Value and PendingValue
            // are both cleared, and true is returned only in that case.
            if (this.MaxWidth == 1 && (" ".Equals(FieldValue?.ToString())))
            {
                Value = string.Empty;
                PendingValue = String.Empty;
                return true;
            }
            return false;
        }
    }
}
