/*
 * Holds one record of a page and runs the trigger scripts attached to its fields and to the page.
 * RunTriggers saves every pending value, sets the new value and checks a quantity limit. It then
 * hands the field's semicolon-separated statements to runTriggersRecursively, which handles
 * if/while blocks, label/goto/loop jumps, "activate" actions, trigger-action names and "{target}
 * := select" assignments. Each query goes through evaluateOneStatement, which uses
 * ReplaceVariables to fill in field, parent-field and message variables before running it on the
 * active connection. An assignment that changes another page field runs that field's own triggers
 * one level deeper, and a failure brings back the saved values. Page.LocalVars and triggersLog are
 * shared by the whole chain, and the log is flushed after each top-level run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net.Http;
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;
using System.Collections.Concurrent;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// Ties a Record to a Page. Its fields mirror the page's columns, the rules for saving and for
    /// client-only fields depend on the page, and the refresh query is cached per page name.
    /// </summary>
    public class PageRecord : Record
    {
        /// <summary>
        /// Catalog record passed to the second constructor; when set, it takes precedence over
        /// Page.myReference as ReferenceRecord.
        /// </summary>
        ListRecord catalogRec;
        /// <summary>
        /// Internal flag; the catalog constructor sets it to false.
        /// </summary>
        internal bool constructed;
        /// <summary>
        /// Action-name prefix that sends an "activate" statement to the USB device manager instead
        /// of an action; the text after it is evaluated as a select expression to build the device
        /// command.
        /// </summary>
        const string usbDeviceCommand = "WriteReadUSBDevice";
        /// <summary>
        /// Action-name prefix that empties the shared local-variable dictionary instead of running
        /// an action.
        /// </summary>
        const string clearLocalVars = "ClearLocalVariables";

        /// <summary>
        /// Similar to DataFromServer, but includes additions/changes/removals made by the triggers
        /// </summary>
        public List<PageField> PageFields { get; set; }

        /// <summary>
        /// Holds the same PageField instances as PageFields, typed as Field; the constructor and
        /// DesignUpdatePageFields always build both lists together.
        /// </summary>
        public override List<Field> Fields { get; set; }
        public Page Page { get; set; }

        /// <summary>
        /// The field lists are released only when DoNotDispose is false; base disposal runs in both
        /// cases.
        /// </summary>
        public override void Dispose ()
        {
            if (!DoNotDispose)
            {
                PageFields = null;
                Fields = null;
                PageFields = null;
            }
            base.Dispose ();
        }

        /// <summary>
        /// With a null page, only the trigger log is initialised, and Page, Table, PageFields and
        /// Fields stay null. Members such as PageName, Refresh and RunTriggers read Page, so they
        /// need a record built from a real page.
        /// </summary>
        public PageRecord (Page p)
        {
            triggersLog = string.Empty;
            if (p != null)
            {
                Page = p;
                this.Table = p.Table;

                // Builds one PageField per page column, in column order, each owned by this
                // record. The same instance goes into both arrays, so PageFields[i] and Fields[i]
                // are one object.
                var colsCount = p.ColumnCount;
                PageField[] fldarr = new PageField[colsCount];
                Field[] flds = new Field[colsCount];
                for (int i = 0; i < colsCount; i++)
                {
                    fldarr [i] = new PageField (p.Columns [i], this);
                    flds [i] = fldarr[i];
                }

                PageFields = fldarr.ToList();
                Fields = flds.ToList();
            }
        }
        /// <summary>
        /// Runs the page constructor first, so the field lists exist before the catalog record is
        /// stored.
        /// </summary>
        public PageRecord (Page p, ListRecord catalogRec) : this(p)
        {
            this.catalogRec = catalogRec;
            constructed = false;
        }

        /// <summary>
        /// Some input controls like drop-down and checkboxes can have passive, stateless, controller pages - that is a trigger page that exists only to make copies during initialization
        /// and can handle changed values. It doesn't save its changes, is close after model constructions and has no view.
        /// </summary>
        public bool DontSaveChanges { get; set; }
        /// <summary>
        /// Input pages and DontSaveChanges controller pages report every field as not saved; any
        /// other page saves changes.
        /// </summary>
        protected override bool NoChangesSaved (Field f)
        {
            if (Page.PageType == PageType.Input || DontSaveChanges)
                return true;

            return false;
        }

        /// <summary>
        /// Determine if this field does not exist on server - with special cases:
        /// 1. Text is readonly and not included always - a field that is sent to server just to print is deemed to exist.
        /// 2. A Url that is readonly is not deemed to exist if its quicktag points to some other file. That file might be committed on server, but this is different from our purpose (uploading URIs to the server).
        /// </summary>
        /// <returns><c>true</c>, if client only, <c>false</c> otherwise.</returns>
        /// <param name="f">The field whose existence on server is to be determined.</param>
        protected override bool IsClientOnly (Field f)
        {
            // Matches by exact, case-sensitive column name. A field that is not on the page, or is
            // editable, or is flagged IncludeAlways, counts as existing on the server.
            PageField pf = PageFields?.FirstOrDefault (ff => ff.ColumnName.Equals (f.ColumnName));
            if (pf != null && pf.IsReadonly && !pf.IncludeAlways) {
                // A read-only URL is client-only only when no field on the page is a file
                // descriptor. If such a field exists, the URL is treated as existing on the
                // server.
                if (pf.IsUrl) {
                    return !(PageFields?.Any (a => a.IsFileDesc) ?? false);
                }
                return true;
            }
            return false;
        }
        public override string PageName { get { return this.Page.Name; } }

        /// <summary>
        /// Shares the page-type test that NoChangesSaved uses for Input pages.
        /// </summary>
        protected override bool IsInputPage ()
        {
            return this.Page.PageType == PageType.Input;
        }

        /// <summary>
        /// Calls the base refresh directly, so it neither reads nor updates the per-page query
        /// cache that Refresh keeps.
        /// </summary>
        internal bool refreshRecord ()
        {
            return base.Refresh (false);
        }

        /// <summary>
        /// Caches the refresh query per page name on BaseTable. The first call for a page runs the
        /// normal refresh and stores the query it produced, and later calls rerun that stored
        /// query. Once a query is cached, existsOnly is not passed on.
        /// </summary>
        public override bool Refresh(bool existsOnly = false)
        {
            // Get refresh of initial record state.
            string query = BaseTable.GetPageRefreshQuery (Page.Name);
            if (query != null) {
                return base.Refresh (query, true, false);
            }

            bool existed = base.Refresh (existsOnly);
            // Stores the query only after the base refresh has built RefreshQuery, so the next
            // record of the same page can skip building it.
            BaseTable.SetPageRefreshQuery (Page.Name, RefreshQuery);
            return existed;
        }

        internal override Record ReferenceRecord {
            get {
                // The catalog record given at construction overrides the page's own reference
                // record.
                return catalogRec ?? Page.myReference;
            }
        }

        public override List<object> IconList {
            get {
                var list = base.IconList;
                if (list == null)
                    return null;
                // Keeps only PageField items whose ToShow is set; any item of another type is
                // dropped from the list.
                var showItems = list.Where (f => f is PageField && (f as PageField).ToShow);
                if (showItems == null)
                    return null;
                return showItems.ToList ();
            }
        }

        /// <summary>
        /// Saves each field's current pending value in its storedValue, which is one slot per
        /// field. RunTriggers calls it before assigning the new value so that restoreValues can
        /// undo the whole trigger run.
        /// </summary>
        void storeValues()
        {
            if (PageFields != null)
            {
                foreach (var pf in PageFields)
                {
                    pf.storedValue = pf.PendingValue;
                }
            }
        }

        /// <summary>
        /// Puts back the values saved by storeValues. Only fields whose pending value changed are
        /// reset and notified, which keeps unchanged fields from raising text updates.
        /// </summary>
        void restoreValues()
        {
            if (PageFields != null)
            {
                foreach (var pf in PageFields)
                {
                    if (pf.PendingValue != pf.storedValue)
                    {
                        pf.PendingValue = pf.storedValue;
                        pf.OnTextUpdated();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike restoreValues, this drops pending edits back to each field's committed Value.
        /// Fields with a null pending value are left as they are and are not notified.
        /// </summary>
        internal void restoreRecord()
        {
            if (PageFields != null)
            {
                foreach (var pf in PageFields)
                {
                    if (pf.PendingValue != null)
                    {
                        pf.PendingValue = pf.Value;
                        pf.OnTextUpdated();
                    }
                }
            }
        }

        /// <summary>
        /// Set when a trigger stops on an error message, a declined warning or a failed server
        /// action. RunTriggers clears it at the start of each run.
        /// </summary>
        public bool RunTriggersHadError { get; internal set; }

        /// <summary>
        /// Runs triggers of field f, evaluates and returns true if ok. If false, the f value is restored to its previous value.
        /// </summary>
        public async Task<bool> RunTriggers(PageField f, object newValue)
        {
            // When the current catalog view has reached its change limit, the edit is refused
            // before any value is saved or set, so nothing needs restoring.
            CatalogListViewModel cat = App.INSTANCE.CurrentViewModel as CatalogListViewModel;
            if ((cat != null) && cat.NoMoreChangesAllowed)
            {
                await cat.CheckMaxChangesAndWarn();
                return false;
            }

            // Cleared here, before the snapshot, so the flag reflects only this run.
            RunTriggersHadError = false;

            // The snapshot must come before the assignment. Otherwise restoreValues could not undo
            // newValue itself, along with every value the triggers change.
            storeValues();
            f.PendingValue = newValue;

            // Checks the new pending value before any trigger runs, so an oversized quantity never
            // reaches trigger queries.
            if (CheckBiggerThanMaxInt(f))
            {
                string msg = string.Format(TranslateExtensions.translateDictKey("max_int_exceeded"), PageCellView.MaxQuantityValue);
                App.INSTANCE.AddDebugMessage(msg);
                await App.INSTANCE.ShowErrorAndWait(msg);
                restoreValues();
                return false;
            }
            // Page.LocalVars is passed in, so locals set by one field's triggers stay visible to
            // later trigger runs on the same page.
            bool ret = await runTriggersRecursively(f, Page.LocalVars);

            // Debug text gathered across all nested levels is published once here and then cleared
            // for the next run.
            if (string.IsNullOrEmpty(triggersLog) == false)
            {
                App.INSTANCE.AddDebugMessage (triggersLog);
                triggersLog = string.Empty;
            }

            // Any failure, including a declined warning or an error message, reverts every field
            // to the snapshot taken above.
            if (!ret)
                restoreValues();
            else
            {
                // After a successful change, the catalog view is asked to warn about its change
                // limit when it requests that.
                if ((App.INSTANCE.CurrentViewModel as CatalogListViewModel)?.ShouldWarnOnChanges == true)
                {
                    (App.INSTANCE.CurrentViewModel as CatalogListViewModel).CheckMaxChangesAndWarn();
                }
            }
            return ret;
        }

        /// <summary>
        /// Applies only to Money, Decimal and Number fields whose device command is "plusminus"
        /// (case-insensitive); all other fields return false. For example, a Number value of
        /// 3000000000 is above Int32.MaxValue (2147483647), so the field is flagged.
        /// </summary>
        public bool CheckBiggerThanMaxInt(PageField f)
        {
            if ((f.Type == ColType.Money || f.Type == ColType.Decimal || f.Type == ColType.Number) && f.DeviceCmd?.Length > 0 && "plusminus".Equals(f.DeviceCmd.ToLower()))
            {
                try
                {
                    // Money values are unboxed directly to long, so this cast succeeds only if the
                    // value is stored as a long. The other types go through Convert.ToInt64.
                    long lval = f.Type == ColType.Money ? (long)f.FieldValue : Convert.ToInt64(f.FieldValue);
                    if (lval > PageCellView.MaxQuantityValue || lval > Int32.MaxValue)
                    {
                        return true;
                    }
                }
                catch (InvalidCastException)
                {
                    // A value that cannot be cast is treated as too big, so RunTriggers reports
                    // the max-quantity error and restores the values.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Nesting limit shared by if/while bodies and cascaded field triggers. The test is "depth
        /// &gt; 20", so depth 20 still runs and depth 21 fails.
        /// </summary>
        const int maxDepthOfTriggers = 20;
        /// <summary>
        /// Entry point for a field's own trigger text. A missing field, empty trigger text or
        /// missing page counts as success. The text is split on every ';', so a semicolon inside a
        /// query's text also ends a statement.
        /// </summary>
        async Task<bool> runTriggersRecursively(PageField f, ConcurrentDictionary<string, TableField> localvars, int depth = 0)
        {
            if (f == null || string.IsNullOrEmpty(f.TriggerText) || Page == null)
                return true;

            // The depth check happens only here, when a field's triggers start, so cascades
            // through field changes are bounded by maxDepthOfTriggers.
            if (depth > maxDepthOfTriggers)
            {
                return await maxTriggerRecursionError (f);
            }
            return await runTriggersRecursively(f, depth, f.TriggerText?.Trim()?.Split(';'), TableField.Operations.none, localvars);
        }

        /// <summary>
        /// Always shows an error dialog and returns false, so RunTriggers restores the saved
        /// values. The log entry is written only in server debug mode.
        /// </summary>
        async Task<bool> maxTriggerRecursionError (PageField f)
        {
            if (App.IsServerDebugMode)
            {
                triggersLog = $"{triggersLog}!!! Max recursion depth exceeded in triggers of field {f.ColumnName} in page {PageName} !!!!";
                Logger.AddDebugToLog(triggersLog);
            }
            await App.INSTANCE.ShowErrorAndWaitWithType($"An error was found - too deep recursion in triggers of field {f.ColumnName} in page {PageName}. See application log for details", ErrorType.Error);
            return false;
        }

        /// <summary>
        /// Page-level entry for statements supplied by the caller, with no field (so fname is
        /// empty) and depth 0. The log is cleared before the run and flushed after it, like
        /// RunTriggers does, but no values are saved or restored here.
        /// </summary>
        public async Task<bool> runTriggers(string[] statements, TableField.Operations curop)
        {
            triggersLog = string.Empty;
            bool retval = await runTriggersRecursively(null, 0, statements, curop, Page.LocalVars);
            if (string.IsNullOrEmpty(triggersLog) == false)
            {
                App.INSTANCE.AddDebugMessage(triggersLog);
                triggersLog = string.Empty;
            }
            return retval;
        }

        /// <summary>
        /// Interprets the statement list one statement at a time. Nested blocks and cascaded field
        /// triggers recurse with depth + 1. It returns false at the first hard error, and in that
        /// case the error dialog has already been shown.
        /// </summary>
        async Task<bool> runTriggersRecursively(PageField f, int depth, string[] statements, TableField.Operations curop, ConcurrentDictionary<string, TableField> localvars)
        {
            bool retVal = true;
            // Results of the last "activate" statement. They are passed into every later query so
            // those queries can refer to them; they are null until an activate runs.
            string[] retValues = null;
            // Suffix such as ".Qty column", added after the page name in error messages.
            string fname = f != null ? $".{f.ColumnName} column" : string.Empty;
            List<TableField.ControlFlowBlock> ifBlocks = new List<TableField.ControlFlowBlock>();

            if (App.IsServerDebugMode)
            {
                if (f != null)
                {
                    var pv = f.PendingValue;
                    if (pv == null)
                        pv = "(null)";
                    else if (pv.Equals(string.Empty))
                        pv = "(empty string)";
                    triggersLog = $"{triggersLog}Starting triggers in {f.ColumnName}, with new value: {pv}\n";
                }
                else
                    triggersLog = $"{triggersLog}Starting triggers of page {Page.Name}\n";
            }

            // Non-empty while a goto or loop is searching for its label; every statement up to
            // that label is skipped.
            string resultLabel = string.Empty;
            for (int i = 0; i < statements.Length; i++)
            {
                // Statements are trimmed, and a lowercase copy is used for all keyword and regex
                // matching. The original text is kept for values and names.
                var statement = statements[i]?.Trim();
                var lower = statement?.ToLower();
                if (string.IsNullOrEmpty(statement))
                    continue;

                // While searching for a label, only "label X" lines are compared. The name is
                // matched case-insensitively after trimming ';', quotes and spaces. For example,
                // "goto 'done'" evaluates "select 'done'", which gives the label "done", so "label
                // done" ends the search.
                if (!string.IsNullOrEmpty (resultLabel))
                {
                    if (!lower.StartsWith("label "))
                        continue;
                    else if (lower.Substring(6)?.Trim(new char[] { ';', '\'', ' ' })?.Equals(resultLabel?.ToLower()) != true)
                        continue;
                    // The label itself runs nothing; execution continues with the statement after
                    // it.
                    resultLabel = string.Empty;
                    continue;
                } 
                else if (lower?.StartsWith("label ") == true)
                    continue;

                Match match = null;
                try
                {
                    // If the regex throws, the error is logged, match stays null, and the
                    // statement is handled by the later checks.
                    match = TableField.TriggerIfRegex.Match(lower);
                }
                catch (Exception)
                {
                    Logger.AddMessageToLog("runTriggersRecursively: regex failed to execute: " + lower);
                    triggersLog += "failed to execute: " + lower;
                    if (App.IsServerDebugMode)
                        await App.INSTANCE.ShowErrorAndWait("failed to execute: " + lower);
                }

                // Only the starting "if" triggers block parsing. ParseIfBlock moves i past the
                // whole if/else-if structure by reference, so the continue below resumes after it.
                if (match != null && match.Success && "if".Equals(match.Groups["if_or_elseif"]?.Value))
                {
                    ifBlocks = TableField.ParseIfBlock(statements, ref i);
                    if (ifBlocks == null)
                    {
                        await App.INSTANCE.ShowErrorAndWait("An error was found - please check the triggers of " + Page.Name + fname + " - illegal 'if' statement: " + statement);
                        return false;
                    }
                    // Conditions are tried in order as "select 1 where <condition>". The first one
                    // that returns a true boolean runs its body one level deeper, and the rest are
                    // skipped. A condition with no rows, or one whose query failed, counts as
                    // false.
                    foreach (var block in ifBlocks)
                    {
                        // Object returned from query parsed in else if conditions
                        var retObj = await evaluateOneStatement("select 1 where " + block.condition, retValues, localvars, fname, curop, ColType.Bool);
                        if (retObj?.Item1 == true && retObj.Item2 is bool && (bool)retObj.Item2)
                        {
                            // A failing body stops the whole list, so an error inside a branch
                            // also undoes the outer run.
                            if (!await runTriggersRecursively(f, depth + 1, block.statements.ToArray(), curop, localvars))
                                return false;
                            break;
                        }
                    }
                    continue;
                }

                match = null;
                try
                {
                    match = TableField.TriggerWhileRegex.Match(lower);
                }
                catch (Exception)
                {
                    Logger.AddMessageToLog("runTriggersRecursively: regex failed to execute: " + lower);
                    triggersLog += "failed to execute: " + lower;
                    if (App.IsServerDebugMode)
                        await App.INSTANCE.ShowErrorAndWait("failed to execute: " + lower);
                }

                if (match != null && match.Success && "while".Equals(match.Groups["while_start"]?.Value))
                {
                    // ParseWhileBlock also moves i past the loop body by reference.
                    var block = TableField.ParseWhileBlock(statements, ref i);
                    if (block == null)
                    {
                        await App.INSTANCE.ShowErrorAndWait("An error was found - please check the triggers of " + Page.Name + fname + " - illegal 'while' statement: " + statement);
                        return false;
                    }
                    // Object returned from query parsed in else if conditions
                    Tuple<bool, object> retObj = null;
                    retObj = await evaluateOneStatement("select 1 where " + block.condition, retValues, localvars, fname, curop, ColType.Bool);
                    // The condition is evaluated again after every pass, and the body runs for as
                    // long as it returns a true boolean. Depth grows per nesting level, not per
                    // pass.
                    while (retObj?.Item1 == true && retObj.Item2 is bool && (bool)retObj.Item2)
                    {
                        if (!await runTriggersRecursively(f, depth + 1, block.statements.ToArray(), curop, localvars))
                            return false;
                        retObj = await evaluateOneStatement("select 1 where " + block.condition, retValues, localvars, fname, curop, ColType.Bool);
                    }
                    continue;
                }
                // Holds the trigger-action name parsed in the branch below.
                PageViewModel.TriggerActions activation = PageViewModel.TriggerActions.None;
                // Marks the page as using activations. The action name is the second
                // space-separated word of the original statement, so its case is kept.
                if (lower?.StartsWith("activate ") == true)
                {
                    Page.hasActivate = true;
                    string actionName = statement.Split(' ')[1].Trim();
                    // A name containing '/' is run as a server action. retValues becomes {"1"}
                    // before the call, and its first entry is set to "0" if the call reports
                    // -1000.
                    if (actionName.Contains("/"))  // execute on server
                    {
                        retValues = new string[]{ "1" };
                        ServerMessage servresult = await executeActionTrigger(actionName, localvars);
                        // ReturnValue 0 is a hard error: the message is shown, the scan handler is
                        // reset and the run stops.
                        if (servresult.ReturnValue == 0)
                        {
                            RunTriggersHadError = true;
                            (App.INSTANCE.CurrentViewModel as IScanHandle)?.Reset();
                            await showMessageAsync(servresult.Message, ErrorType.Error);
                            return false;
                        }
                        // -1000 is the value executeActionTrigger returns when offline. The
                        // statement is skipped quietly, and retValues[0] becomes "0" so later
                        // queries can see the failure.
                        if (servresult.ReturnValue == -1000)        // problem with executing action, don't show action error
                        {
                            retValues[0] = "0";
                            continue;
                        }
                        // Other negative values are warnings. Declining one stops the run;
                        // accepting continues. Positive values have already had their field
                        // assignments applied by executeActionTrigger.
                        if (servresult.ReturnValue < 0 && !(await showMessageAsync(servresult.Message, ErrorType.Warning)))
                        {
                            // error message
                            RunTriggersHadError = true;
                            (App.INSTANCE.CurrentViewModel as IScanHandle)?.Reset();
                            return false;
                        }
                    }
                    else if (actionName?.StartsWith(usbDeviceCommand) == true)  // not exactly an action, but a command to usb device
                    {
                        String result = string.Empty;
                        // The device command is sent only on Android. On other platforms result
                        // stays empty, so retValues becomes {"0", ""}.
                        if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                        {
                            // The text after "activate WriteReadUSBDevice" is prefixed with
                            // "select " and evaluated as a string. If that does not give a string,
                            // pageQuery keeps the "select ..." text and that is sent as the
                            // command.
                            string pageQuery = "select " + statement.Substring("activate ".Length + usbDeviceCommand.Length);
                            Tuple<bool, object> retObj = null;
                            retObj = await evaluateOneStatement (pageQuery, retValues, localvars, fname, curop, ColType.String);
                            if (retObj?.Item1 == true && retObj.Item2 is string)
                            {
                                pageQuery = (string)retObj.Item2;
                            }

                            // Serial settings come from the current local variables at the moment
                            // the command is sent.
                            UsbParameters usbParams = createParamsForUsb(localvars);
                            result = await DependencyService.Get<IUsbDeviceManager>().ExecuteCommand(pageQuery, usbParams);
                        }
                        // retValues[0] is "1" when the device returned any text and "0" when it
                        // returned nothing; retValues[1] holds the raw response.
                        retValues = new string[]{ (string.IsNullOrEmpty(result) ? "0" : "1"), result };
                    }
                    else if (actionName?.StartsWith(clearLocalVars) == true)
                    {
                        // LocalVars is the page-wide dictionary, so clearing it affects the rest
                        // of this run and later runs too.
                        localvars.Clear();
                    }
                    else
                    {
                        // Any other name is run by executeAction. Its array, "0" on failure or "1"
                        // followed by the server's lines, replaces retValues.
                        retValues = await executeAction(actionName, localvars);
                    }
                }
                else if (Enum.TryParse(lower?.Substring(0, lower?.EndsWith(";") == true ? lower.Length - 1 : lower.Length), true, out activation) && activation != PageViewModel.TriggerActions.None)
                {
                    // The whole statement, minus a trailing ';', parsed case-insensitively as a
                    // TriggerActions name, is broadcast to subscribers. Returning true here ends
                    // this statement list, so any statements after it are not run.
                    MessagingCenter.Send<Record, PageViewModel.TriggerActions>(this, "TriggerActionEventName", activation);
                    return true;
                }
                else
                {
                    bool bHasGoto = false;
                    bool isLoop = false;
                    string[] stmt;
                    // "goto " and "loop " have the same length, so one Substring works for both.
                    // The rest becomes a select query whose result is the label name. stmt[0] has
                    // no braces, which is why an empty result column is allowed for jumps.
                    if (lower?.StartsWith("goto ") == true || lower?.StartsWith("loop ") == true)
                    {
                        stmt = new string[2];
                        stmt [0] = "GOTO";
                        stmt[1] = "select " + statement?.Substring("goto ".Length);
                        bHasGoto = true;
                        isLoop = lower?.StartsWith("loop ") == true;
                    }
                    else {
                        try
                        {
                            // Splits an assignment on ":=". A statement with no ":=", or with more
                            // than one, gives a length other than 2 and is rejected below.
                            stmt = Regex.Split (statement, ":=");
                        } catch (Exception ex)
                        {
                            Logger.AddErrorToLog(ex);
                            await App.INSTANCE.ShowErrorAndWaitWithType("An error was found - illegal statement " + statement, ErrorType.Error);
                            return false;
                        }
                    }

                    if (stmt.Length != 2)
                    {
                        await App.INSTANCE.ShowErrorAndWaitWithType($"An error was found - please check the triggers of {Page.Name}{fname} .\r\n The syntax must be '{{FieldName}} := select query'.", ErrorType.Error);
                        return false;
                    }
                    // The target is the text between the first '{' and the next '}'; for example,
                    // "{Qty} := select 5" targets "Qty".
                    var resCol = Regex.Match (stmt [0], @"(?<=\{).+?(?=\})")?.Value;
                    // Column to put result in may be Message.<system-message>, in which case, it's a special system message. Otherwise PageField or Local variable (when expected return value is scalar).
                    // In case of scalar return, and column cannot be found, its not an error - they are ocassionally called on command to push their result to local vars.
                    if (string.IsNullOrEmpty(resCol) && !bHasGoto)
                    {
                        await App.INSTANCE.ShowErrorAndWaitWithType($"An error was found - please check the triggers of {Page.Name}{fname} .\r\n Can't find result column name.\r\n It must be enclosed in curly braces.", ErrorType.Error);
                        return false;
                    }

                    ErrorType messageErrorType = ErrorType.None;
                    PageField pf = null;
                    TableField local = null;
                    // A "Message.<type>" target shows text instead of storing it. The part after
                    // "message." must name an ErrorType, case-insensitively, such as
                    // "Message.Warning".
                    if (resCol?.ToLower()?.StartsWith("message.") == true)
                    {
                        if (!Enum.TryParse(resCol.Substring(8), true, out messageErrorType))        // "message."
                        {
                            await App.INSTANCE.ShowErrorAndWaitWithType($"An error was found - please check the triggers of {Page.Name}{fname} .\r\n Column {resCol} does not exist.", ErrorType.Error);
                            return false;
                        }
                    }
                    else if (!bHasGoto)
                    {
                        // Without fields, no assignment target can be resolved, so the run fails
                        // without a message.
                        if (PageFields == null)
                            return false;
                        // Page columns are matched exactly first. A "local." name is lowercased
                        // for its key and created on first use as a string TableField. Every other
                        // name is rejected, with a separate message when a "parentrecord." name is
                        // used on a record that has no parent.
                        pf = PageFields.FirstOrDefault (cc => cc.ColumnName?.Equals(resCol) ?? false);
                        if (pf == null)
                        {
                            if (resCol?.ToLower().StartsWith("local.") ?? false)
                            {
                                string newname = resCol?.ToLower();
                                if (!localvars.ContainsKey(newname))
                                    localvars[newname] = new TableField () { Type = ColType.String, Decimal = 0, ColumnName = newname };
                                local = localvars[newname];
                            }
                            else if ((resCol?.ToLower().StartsWith("parentrecord.") ?? false) && ParentRecord == null)
                            {
                                await App.INSTANCE.ShowErrorAndWaitWithType($"An error was found - please check the triggers of {Page.Name}{fname} .\r\n Column {resCol} is used, but this record has no parent record.", ErrorType.Error);
                                return false;
                            }
                            else
                            {
                                await App.INSTANCE.ShowErrorAndWaitWithType($"An error was found - please check the triggers of {Page.Name}{fname} .\r\n Column {resCol} does not exist.", ErrorType.Error);
                                return false;
                            }
                        }
                    }
                    // Sets the type the query result is read as: string for messages and jumps,
                    // otherwise the local variable's type or the page field's type.
                    ColType tp = messageErrorType != ErrorType.None || bHasGoto ? ColType.String : (local != null ? local.Type : pf.Type);

                    string selectStmt = stmt [1];
                    // A null result means the query failed and the error has already been shown. A
                    // result with Item1 false means no rows, which is only logged and assigns
                    // nothing.
                    var val = await evaluateOneStatement(selectStmt, retValues, localvars, fname, curop, tp);
                    if (val == null)
                        return false;
                    if (val.Item1)
                    {
                        var valobj = val.Item2;
                        var text = valobj?.ToString ();

                        // An empty message text shows nothing and falls through to the assignment
                        // handling below.
                        if (messageErrorType != ErrorType.None && !string.IsNullOrEmpty(text))
                        {
                            if (App.IsServerDebugMode)
                            {
                                triggersLog = $"{triggersLog}{messageErrorType.ToString()} message: {text}\n";
                            }

                            switch (messageErrorType)
                            {
                                // An Error message always stops the run after it is shown, and the
                                // caller then restores the saved values.
                                case ErrorType.Error:
                                    RunTriggersHadError = true;
                                    (App.INSTANCE.CurrentViewModel as IScanHandle)?.Reset();

                                    await showMessageAsync(text, messageErrorType);
                                    return false;
                                // A Warning stops the run only when the user declines it, or when
                                // showing it throws.
                                case ErrorType.Warning:
                                    if (!(await showMessageAsync(text, messageErrorType)))
                                    {
                                        RunTriggersHadError = true;
                                        (App.INSTANCE.CurrentViewModel as IScanHandle)?.Reset();
                                        return false;
                                    }
                                    break;
                                // Information messages are shown and waited for, and the run
                                // continues whatever the user does.
                                case ErrorType.Information:
                                    await showMessageAsync(text, messageErrorType);
                                    break;
                                // A toast shows the HTML converted to plain text and does not
                                // wait, so the next statement runs at once.
                                case ErrorType.Toast:
                                    // ShowToast function does not return
                                    DependencyService.Get<IToastManager>().ShowToast(HtmlToText.ConvertHtml(text));
                                    break;
                            }
                        } 
                        else if (bHasGoto && valobj != null)
                        {
                            // A jump's result becomes the label to search for. For "loop", i is
                            // set to -1 so the loop's i++ restarts at statement 0; this lets it
                            // reach labels that come before the statement, which a plain goto
                            // scanning forward never finds.
                            resultLabel = valobj.ToString();
                            if (App.IsServerDebugMode)
                                triggersLog = $"{triggersLog}Return value: true\ngoing to label {resultLabel}\n";
                            if (isLoop)
                                i = -1;
                        }

                        // Value may be a local variable. Local variable defined - but its a result of select into - not defined - so define it with result (it is not simple assignment).
                        if (valobj != null && pf == null && local != null)
                        {
                            // A local variable takes any non-null result directly, with no change
                            // check and no triggers run.
                            local.FieldValue = valobj;
                            if (App.IsServerDebugMode)
                            {
                                triggersLog = $"{triggersLog}Return value: true\n";
                                triggersLog = $"{triggersLog}{string.Format("{0} = {1}\n\n", local.ColumnName, string.IsNullOrEmpty(valobj.ToString()) ? "''" : valobj)}";
                            }
                        }
                        else if (valobj != null && pf != null && !valobj.Equals(pf.PendingValue))
                        {
                            if (App.IsServerDebugMode)
                            {
                                triggersLog = $"{triggersLog}Return value: true\n";
                                triggersLog = $"{triggersLog}{string.Format("{0} = {1}\n\n", pf.ColumnName, string.IsNullOrEmpty(valobj.ToString()) ? "''" : valobj)}";
                            }
                            // A page field is updated only when the result differs from its
                            // pending value, which keeps an unchanged value from cascading again.
                            pf.SetPendingValue(valobj);
                            pf.OnTextUpdated();
                            // A changed primary key reloads the record through the cached page
                            // refresh query.
                            if (pf.IsPK)
                            {
                                Refresh(false);
                            }

                            // Clearing geoPosition makes the next position lookup fetch a new
                            // location after a coordinate field changes.
                            if (pf.IsLatitude || pf.IsLongitude)
                            {
                                // Refresh current location
                                geoPosition = null;
                            }

                            // The cascaded triggers see the input type as Auto, and the caller's
                            // input type is restored afterwards.
                            InputType oldVal = App.INSTANCE.LastInputType;
                            App.INSTANCE.LastInputType = InputType.Auto;
                            // Cascades into the changed field's own triggers, which are limited by
                            // the depth check. Once retVal is false, && skips the later cascades,
                            // but the remaining statements still run and the list returns false at
                            // the end.
                            retVal = retVal && await runTriggersRecursively(pf, localvars, depth + 1);
                            App.INSTANCE.LastInputType = oldVal;
                        }
                        else
                        {
                            // Reached when the value is unchanged, when the result is null, or
                            // after a jump, which has no field; the log then names the target as
                            // "undefined field".
                            if (App.IsServerDebugMode)
                            {
                                triggersLog = $"{triggersLog}Return value: true\n";
                                triggersLog = $"{triggersLog}{string.Format("{0} = {1}\n", pf?.ColumnName ?? "undefined field", valobj == null ? "null" : (string.IsNullOrEmpty(valobj?.ToString()) ? "''" : valobj))}";
                                triggersLog = $"{triggersLog}(value was not changed)\n\n";
                            }
                        }
                        valobj = null;
                    }
                    else
                    {
                        if (App.IsServerDebugMode)
                        {
                            triggersLog = $"{triggersLog}Return value: false\n\n";
                        }
                    }
                    pf = null;
                    local = null;
                    statement = null;
                    lower = null;
                    match = null;
                    stmt = null;
                }
            }
            // A goto or loop whose label never appears before the end of this list is an error.
            if (!string.IsNullOrEmpty (resultLabel))
            {
                await App.INSTANCE.ShowErrorAndWaitWithType($"An error was found - please check the triggers of {Page.Name}{fname} .\r\nLabel {resultLabel} was not found.", ErrorType.Error);
                return false;
            }

            return retVal;
        }

        /// <summary>
        /// Returns null after an error has already been shown, (false, null) when the query gives
        /// no rows, and (true, value) otherwise. The value is the first column of the first row,
        /// and it may itself be null.
        /// </summary>
        private async Task<Tuple<bool,object>> evaluateOneStatement (String query, string[] retValues, ConcurrentDictionary<string, TableField> localvars,
                                                                   string colname, TableField.Operations curop, ColType resultType)
        {
            // ReplaceVariables fills this list with the parameters found in the query, and it is
            // passed to ExecuteQuery with them.
            List<TableField> fieldlist = new List<TableField>();
            string error = null;
            // ReplaceVariables rewrites the query in place and returns a debug listing of the
            // parameters. The error text is checked before the null return value, because a
            // message-page failure sets the error while still returning text.
            string queryParams = ReplaceVariables(Page, this, ref query, retValues, localvars, fieldlist, Page.Name, colname, curop, ref error);
            if (!string.IsNullOrEmpty(error)) {
                await App.INSTANCE.ShowErrorAndWaitWithType(error, ErrorType.Error);
                return null;
            }
            if (queryParams == null)
                return null;

            IEnumerable<List<object>> results = null;
            Exception ex = null;
            try
            {
                queryParams = string.IsNullOrEmpty(queryParams) ? string.Empty : "Query parameters:\n" + queryParams;
                if (App.IsServerDebugMode)
                {
                    triggersLog = $"{triggersLog}Query:\n {query}\n{queryParams}\nStart time: {takeTime}\n";
                }
                // A query shorter than 4 characters that starts with "?" gets "select " in front
                // of it.
                if (query != null && query.StartsWith("?") && query.Length < 4)
                    query = "select " + query;
                // Only one result type is given, because trigger queries are read as a single
                // scalar column.
                results = Connection.ActiveConnection.ExecuteQuery(query, fieldlist, new ColType[] { resultType });
                // Materialising the results inside the try means errors raised while reading rows
                // are caught here as well.
                results = results?.ToList();
                if (App.IsServerDebugMode)
                {
                    triggersLog = $"{triggersLog}End time: {takeTime}\n";
                }
            }
            catch (Exception e)
            {
                ex = e;
            }
            if (ex != null)
            {
                // Joins the messages of the whole InnerException chain, so the dialog shows the
                // root cause next to the outer error.
                string messages = ex.Message;
                Exception inner = ex.InnerException;
                while (inner != null)
                {
                    messages = messages + "\r\n" + inner.Message;
                    inner = inner.InnerException;
                }

                Logger.AddErrorToLog(ex);
                await App.INSTANCE.ShowErrorAndWaitWithType("An error was found - please check the triggers of " + Page.Name + colname + " .\r\nThe detailed message is:\r\n" + messages + "\r\nThe query is:\r\n" + query, ErrorType.Error);
                return null;
            }

            if (results?.Count () > 0)
            {
                var valobj = results?.FirstOrDefault()?[0];
                return new Tuple<bool, object> (true, valobj);
            }
            return new Tuple<bool, object> (false, null);
        }

        /// <summary>
        /// Replaces variables in query - message variables, parent record (present if this is a detail page, both in normal query and in trigger, or in a trigger of an 
        /// input command, in which case the parent is not only the call record in the catalog, but also the input page. If this is a parameter used in a query, 
        /// then the variable is looked for as usual inn the query parameter list.
        /// </summary>
        /// <returns>Debug message with all parameters</returns>
        /// <param name="page">If not null, message values may be taken from here</param>
        /// <param name="rec">If not null, the record to look in</param>
        /// <param name="query">The Select statement, that may contain variables (format: {fieldName}) or message variables (format: {page_name.message_name})</param>
        /// <param name="retValues">Returned values from an action, going in here. First value is true/false - whether or not the action ended with success</param>
        /// <param name="fieldlist">Fields to replace in statement</param>
        /// <param name="localvars">local variables set in triggers</param>
        /// <param name="entname">Page name, used for reporting errors</param>
        /// <param name="colname">Column name, used in error messages</param>
        /// <param name="error">Out parameter, holds error reporting in the case the function returned false</param>
        public static string ReplaceVariables (Page page, Record rec, ref string query, string [] retValues, ConcurrentDictionary<string,TableField> localvars,
                                        List<TableField> fieldlist, string entname, string colname, TableField.Operations curop, ref string error)
        {
            // Resets error and re-registers "currentop" on the shared SystemConstants dictionary
            // on every call, so the constant always reflects the operation of the latest call.
            error = null;
            SystemConstants ["currentop"] = () => {
                return curop.ToString ();
            };

            addRecordPosition (rec, query);
            // TableField.ReplaceVariables substitutes the query text and collects the variables it
            // meets in fieldlist. When it fails, null is returned and the caller stops.
            if (!TableField.ReplaceVariables (DependencyService.Get<ISystemMethods>()?.GetPosition(), ref query, retValues, localvars, fieldlist, entname, colname, curop, ref error, SystemConstants, App.getParamFromStartCommand))
                return null;

            string ret = string.Empty;
            // Resolves each collected variable to a concrete value and adds one "Name/Value" line
            // per variable to the returned debug text.
            for (int ii = 0; ii < fieldlist.Count; ii++)
            {
                switch (fieldlist [ii].VarType)
                {
                    case TableField.VariableType.Field:
                    case TableField.VariableType.ParentField:
                        // Both kinds are looked up through FindField. A parent field is renamed
                        // with the "previous_" prefix and carries the committed Value, while an
                        // own field carries FieldValue. For example, a parent "Qty" becomes the
                        // parameter "previous_Qty".
                        bool isParent = fieldlist [ii].VarType == TableField.VariableType.ParentField;
                        bool noParentRef = false;
                        Field fld = rec?.FindField(fieldlist[ii].ColumnName, out noParentRef, true);
                        if (fld != null)
                        {
                            fieldlist [ii] = new TableField { ColumnName = isParent ? "previous_" + fieldlist [ii].ColumnName : fieldlist [ii].ColumnName, Type = fld.Type, FieldValue = isParent ? fld.Value : fld.FieldValue };
                        }
                        else
                        {
                            // When FindField reports that the parent reference is missing, that is
                            // given as the cause; otherwise the column is reported as not
                            // existing. Either way null is returned.
                            if (noParentRef)
                            {
                                error = $"An error was found - please check the triggers of {entname}{(string.IsNullOrEmpty(colname) ? string.Empty : colname)} .\r\n No ParentRecord found for this record."; 
                            }
                            else
                            {
                                error = $"An error was found - please check the triggers of {entname}{(string.IsNullOrEmpty(colname) ? string.Empty : colname)} .\r\n Column {fieldlist[ii].ColumnName} does not exist.";
                            }
                            return null;
                        }
                        break;
                    case TableField.VariableType.Message:
                        // A message name without a dot comes from the current page. With no page,
                        // the stub is kept as it is and the loop continues, so that entry gets no
                        // debug line.
                        if (!fieldlist [ii].ColumnName.Contains ("."))
                        {
                            // save a stub for actual substitution by the server, without raising error
                            if (page == null)
                                continue;
                            fieldlist [ii] = getMessageField (rec, page, fieldlist [ii].ColumnName, retValues, localvars);
                        }
                        else
                        {
                            // A "page.message" name builds that page by name to read its messages.
                            // An ArgumentException sets the error but keeps the loop going, and
                            // the caller checks error before using the result.
                            string[] msgdesc = fieldlist [ii].ColumnName.Split ('.');
                            try
                            {
                                fieldlist [ii] = getMessageField (rec, new Page (msgdesc [0], false, null), msgdesc [1], retValues, localvars);
                            }
                            catch (ArgumentException)
                            {
                                // page_name should exist, but if not, return an error message
                                error = "Error: Page " + msgdesc [0] + " not found for message " + msgdesc [1];
                            }
                        }
                        // Message texts can contain {field} placeholders of their own, which are
                        // filled in after the message is fetched.
                        replaceMessageFields (fieldlist [ii], retValues, localvars, entname, colname, curop, SystemConstants);
                        break;
                    default:
                        break;
                }
                // The log shows null as "(null)" and empty text as "(empty string)", so the two
                // can be told apart.
                object val = fieldlist [ii].FieldValue;
                if (val == null)
                    val = "(null)";
                else if (val.Equals (string.Empty))
                    val = "(empty string)";
                ret += string.Format ("Name: {0}, Value: {1}\n", fieldlist [ii].ColumnName, val);
            }
            return ret;
        }

        /// <summary>
        /// Replace middle-of-string parameters in a message that might contain {fieldnames}
        /// </summary>
        static void replaceMessageFields (TableField fld, string [] retValues, ConcurrentDictionary<string,TableField> localvars, string entname, string colname, TableField.Operations curop, Dictionary<string,Func<string>> constants)
        {
            // Runs a second substitution only when the text has both braces. Errors are ignored,
            // and the text is replaced only when substitution succeeds.
            string text = fld?.FieldValue?.ToString();
            if (string.IsNullOrEmpty(text) || !text.Contains("{") || !text.Contains("}"))
                return;

            string errors = string.Empty;
            // No field list is passed, so this pass collects no parameters.
            if (TableField.ReplaceVariables (DependencyService.Get<ISystemMethods>()?.GetPosition(), ref text, retValues, localvars, null, entname, colname, curop, ref errors, constants, App.getParamFromStartCommand))
            {
                fld.FieldValue = text;
            }
        }

        /// <summary>
        /// Besides retrieving the message from the page, this function replaces middle-of-string message parameters
        /// </summary>
        /// <returns>The field value with localized message that is taken from its page, or <msg> if no page match is found</returns>
        /// <param name="page">Page containing the message</param>
        /// <param name="rec">Record, that its fields go into the message, replacing the place holders. If null, page columns' initial values go instead.</param>
        /// <param name="localvars">Local variables from triggers. Go into message as well</param>
        /// <param name="msg">Message parameter name, which is the dictionary key in page.Messages</param>
        /// <param name="retValues">The result of an execture action page, which when succeeded, goes into the message</param>
        static TableField getMessageField (Record rec, Page page, string msg, string [] retValues, ConcurrentDictionary<string,TableField> localvars)
        {
            // The message key is the default text. A key found in page.Messages gets its
            // parameters filled from the record, return values and locals; an unknown key, or a
            // null page, leaves the key itself as the text.
            Tuple<string,string> tuple = new Tuple<string, string>(msg, string.Empty);
            if (page?.Messages?.TryGetValue(msg, out tuple) == true)
            {
                tuple = new Tuple<string, string>(SubstituteParams(rec, tuple.Item1, false, retValues, localvars), tuple.Item2);
            }
            else
                tuple = new Tuple<string, string> (msg, string.Empty);

            // The field is named "Message.<key>", and only the text from the first tuple item is
            // used.
            return new TableField () { ColumnName = "Message." + msg, Type = ColType.String, FieldValue = tuple.Item1 };
        }

        /// <summary>
        /// Displays the error and waits for OK
        /// </summary>
        /// <param name="msg">Message.</param>
        async Task<bool> showMessageAsync (string msg, ErrorType error)
        {
            try
            {
                // Text that starts with the page's HTML document marker is shown as HTML.
                bool isHtml = !string.IsNullOrEmpty(msg) && msg.StartsWith(Page.HtmlDocumentStart);
                // Error and Information wait for the dialog and then return true. Warning returns
                // the user's choice. Any other type shows nothing and returns true.
                if (error == ErrorType.Error || error == ErrorType.Information)
                    await App.INSTANCE.ShowErrorAndWaitWithType(msg, false, error == ErrorType.Error ? "error_title" : "message_title", error, isHtml);
                else if (error == ErrorType.Warning)
                {
                    return await App.INSTANCE.ShowWarningAndWait(msg, "warning_title", false, OkCancelMode.None, null, isHtml);
                }
            }
            catch (Exception e)
            {
                // A failure to show a message counts as a declined warning, so RunTriggers stops
                // and restores.
                Logger.AddErrorToLog(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies each constraint into the field named by ToCol, matched case-insensitively. A
        /// FromCol taken from the reference record wins over the literal Expr, and a constraint
        /// that yields no value is skipped. The first SetValue that fails returns false, and the
        /// constraints already applied stay in place.
        /// </summary>
        public async Task<bool> fillByConstraints (Record reference, List<CommandItem> constraints, bool updateText = false)
        {
            foreach (var ci in constraints)
            {
                PageField ff = PageFields.FirstOrDefault(pf => pf.ColumnName.Equals(ci.ToCol, StringComparison.InvariantCultureIgnoreCase));
                if (ff != null)
                {
                    string newval = null;
                    if (!string.IsNullOrEmpty(ci.FromCol) && reference != null)
                    {
                        Field fv = reference.FindField(ci.FromCol, true);
                        if (fv != null)
                        {
                            // External key, such as link to customer query
                            if (ff.Type == ColType.String && fv.Type.IsNumeric() && ff.IsPK)
                            {
                                // When a numeric reference feeds a string primary key, leading
                                // zeros are trimmed from its sort string; for example "000123"
                                // becomes "123".
                                newval = fv.SortString.TrimStart (new char [] {'0'});
                            }
                            else
                            {
                                newval = fv.DisplayText;
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(ci.Expr))
                    {
                        newval = ci.Expr;
                    }
                    if (newval != null)
                    {
                        // Marks the change as automatic input before SetValue runs.
                        App.INSTANCE.LastInputType = InputType.Auto;
                        if (!await ff.SetValue(newval))
                            return false;
                        if (updateText)
                            ff.OnTextUpdated();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Wall-clock UTC time with milliseconds, used only for the start and end times of queries
        /// in the debug log.
        /// </summary>
        string takeTime
        {
            get { return DateTime.UtcNow.ToString("hh:mm:ss.fff"); }
        }

        /// <summary>
        /// Passes local variables to a command. Each key without its "local." prefix is matched
        /// case-insensitively against item ToCol names, so "local.customer" targets "customer".
        /// Every key is expected to carry that prefix, as the keys the interpreter creates do.
        /// </summary>
        List<CommandItem> addLocalvarsToCommandItems(Command cmd, ConcurrentDictionary<string,TableField> localvars)
        {
            List<CommandItem> newitems = new List<CommandItem>();
            foreach (var key in localvars.Keys)
            {
                string name = key.Substring("local.".Length);
                // An existing item is overwritten in place to take the local's display text, with
                // FromCol cleared; that change stays after the command runs.
                CommandItem ci = cmd.Items.FirstOrDefault(c => c.ToCol.ToLower().Equals(name.ToLower()));
                if (ci != null)
                {
                    ci.FromCol = string.Empty;
                    ci.Expr = localvars[key].DisplayText;
                }
                else
                    newitems.Add(new CommandItem { Expr = localvars[key].DisplayText, ToCol = name, FromCol = string.Empty });
            }
            if (newitems.Count > 0)
                cmd.Items.AddRange(newitems);
            // Returns only the appended items, so the caller can remove them after execution.
            return newitems;
        }

        /// <summary>
        /// Returns {"0"} on every failure path. It returns {"1", line1, line2, ...} when a server
        /// action replies with a message.
        /// </summary>
        async Task<string []> executeAction (string actionname, ConcurrentDictionary<string,TableField> localvars)
        {
            string [] bad = new string[] { "0" };

            if (App.IsServerDebugMode)
            {
                triggersLog = $"{triggersLog}Executing activation {actionname}\n";
            }

            // A name with no input command is tried as a command of the same name. That path
            // always returns {"0"}, even when the command runs.
            var action = new Action (actionname, this, false, localvars);
            if (action == null || action.InputCmdName == null)
            {
                var cmd = new Command(actionname, false, this, localvars);
                if (cmd != null && cmd.TargetEntityName != null)
                {
                    // Only AutoSkip commands run; when the page itself is SetNextCommand, any
                    // command is accepted. Anything else is only logged.
                    if (cmd.CmdType != CommandType.AutoSkip && Page.MyCmdType != CommandType.SetNextCommand)
                        Logger.AddMessageToLog (string.Format ("Trying to execute {0} command of type {1}. Currently only AutoSkip commands are allowed.",
                                                                actionname, cmd.CmdType));
                    else
                    {
                        var newitems = addLocalvarsToCommandItems (cmd, localvars);
                        // On a SetNextCommand page the command is stored as the next command
                        // instead of being run now, and its added items stay attached.
                        if (Page.MyCmdType == CommandType.SetNextCommand)
                            Page.NextCmd = cmd;
                        else
                        {
                            await cmd.Execute (this);
                            // Items added for this run are removed after it, so the command's item
                            // list is back to its earlier shape.
                            if (newitems.Count > 0)
                                foreach (var item in newitems)
                                    if (cmd.Items.Contains (item))
                                        cmd.Items.Remove (item);
                        }
                    }
                    return bad;
                }
            }

            // Without a connection, server actions fail silently and return {"0"}.
            if (!WebServiceClient.IsConnected())
                return bad;

            if (action == null || action.NonExistingAction)
            {
                await App.INSTANCE.ShowErrorAndWait ($"Action {actionname} does not exist");
                return bad;
            }
            if (string.IsNullOrEmpty( action.InputCmdName))
            {
                await App.INSTANCE.ShowErrorAndWait ($"Action {actionname} must have an input command, based on {PageName} page.");
                return bad;
            }

            // Action has only one action
            action.SetReportOnly(true);
            var cmd2 = new Command(action.InputCmdName, false, null);
            if (cmd2 == null || cmd2.TargetEntityName == null)
            {
                await App.INSTANCE.ShowErrorAndWait($"Command {action.InputCmdName} does not exist");
                return bad;
            }
            // The action's input command must target this same page, so that the action runs
            // against this record.
            if (!cmd2.TargetEntityName.Equals (Page.Name))
            {
                await App.INSTANCE.ShowErrorAndWait ($"Action {actionname} is not based on page {Page.Name}.");
                return bad;
            }
            var servmsg = await action.ExecuteActionInTrigger(this);
            if (servmsg == null || string.IsNullOrEmpty (servmsg.Message))
            {
                return bad;
            }

            // A server message "A\nB" becomes {"1", "A", "B"}.
            var values = string.Format ("{0}\n{1}", "1", servmsg.Message);
            return values.Split ('\n');
        }

        /// <summary>
        /// Runs a server trigger action. It returns -1000 when offline, the server's own message
        /// when its value is zero or negative, and ReturnValue 1 otherwise. Before returning 1, it
        /// applies any "column&lt;TAB&gt;value" lines in the reply.
        /// </summary>
        async Task<ServerMessage> executeActionTrigger (string trigger, ConcurrentDictionary<string,TableField> localvars)
        {
            if (App.IsServerDebugMode)
            {
                triggersLog = $"{triggersLog}Executing External trigger {trigger}\n";
            }
            ServerMessage okmsg = new ServerMessage () { ReturnValue = 1 };
            if (!WebServiceClient.IsConnected())
                return new ServerMessage(){ ReturnValue = -1000 };

            var action = new Action (this, trigger);
            action.SetReportOnly(true);
            var servmsg = await action.ExecuteActionInTrigger (this);
            // An empty reply counts as success with nothing to assign.
            if (servmsg == null || string.IsNullOrEmpty (servmsg.Message))
            {
                return okmsg;
            }
            if (servmsg.ReturnValue <= 0)
            {
                // it's an error message/warning message
                return servmsg;
            }

            // either success, or failure that the service asked the trigger not to show its error message (in this case, return value is given in the message)
            var values = servmsg.Message.Split ('\n');
            // Each line is split on tabs, and lines with fewer than two parts are skipped. For
            // example, "Qty\t5" sets Qty to "5"; unknown column names, matched exactly, are
            // ignored.
            for (int i = 0; i < values.Length; i++)
            {
                var onevalue = values [i].Split ('\t');
                if (onevalue.Length < 2)
                    continue;
                var pf = PageFields?.FirstOrDefault(f => f?.ColumnName?.Equals(onevalue[0]) == true);
                if (pf != null)
                {
                    if (App.INSTANCE != null)
                        App.INSTANCE.LastInputType = InputType.Auto;
                    // Listeners are notified only when the field accepts the value.
                    if (await pf.SetValue(onevalue [1]))
                        pf.OnTextUpdated();
                }
            }

            return okmsg;
        }

        /// <summary>
        /// Debug text added to by every nested level of a run. The top-level entry points publish
        /// and clear it.
        /// </summary>
        string triggersLog { get; set; }

        /// <summary>
        /// Uses the page's record title when a page is attached, and the base description
        /// otherwise.
        /// </summary>
        public override string Description {
            get {
                return Page == null ? base.Description : Page.RecordTitle;
            }
        }

        UsbParameters createParamsForUsb (ConcurrentDictionary<string,TableField> localvars)
        {
            // Values not overridden below keep whatever the UsbParameters constructor sets.
            UsbParameters usbParams = new UsbParameters ();
            // Serial settings come only from local variables named local.baudrate, local.databits,
            // local.stopbits and local.parity holding integer text; anything else keeps the defaults.
            if (localvars.ContainsKey ("local.baudrate"))
            {
                // Keys are all lowercase because the interpreter lowercases "local." names when it
                // creates them.
                string val = localvars["local.baudrate"]?.DisplayText;
                int baud;
                if (!string.IsNullOrEmpty (val) && int.TryParse (val, out baud))
                    usbParams.BaudRate = baud;
            }
            if (localvars.ContainsKey ("local.databits"))
            {
                string val = localvars["local.databits"]?.DisplayText;
                int bits;
                if (!string.IsNullOrEmpty (val) && int.TryParse (val, out bits))
                    usbParams.DataBits = bits;
            }
            if (localvars.ContainsKey ("local.stopbits"))
            {
                string val = localvars["local.stopbits"]?.DisplayText;
                int bits;
                if (!string.IsNullOrEmpty (val) && int.TryParse (val, out bits))
                    usbParams.StopBits = bits;
            }
            if (localvars.ContainsKey ("local.parity"))
            {
                string val = localvars["local.parity"]?.DisplayText;
                int bits;
                if (!string.IsNullOrEmpty (val) && int.TryParse (val, out bits))
                    usbParams.Parity = bits;
            }
            return usbParams;
        }

        /// <summary>
        /// A null list is ignored. Otherwise the new fields replace both lists, and both then hold
        /// the same instances.
        /// </summary>
        internal void DesignUpdatePageFields(List<PageField> newFields)
        {
            if (newFields == null)
                return;

            PageFields = newFields;
            Fields = PageFields.ConvertAll<Field>(f => f);
        }
    }
}
