/*
 * Gives a data record from the local database its behaviour: field lookup across a chain of parent
 * records, placeholder substitution in text templates, saving and deleting through the Change
 * table that queues edits, and refreshing from SQL. Saving writes one Change row per edited
 * column, then the table row itself. Father records get hidden trace rows so that a parent travels
 * with its children. Deleting either removes a never-synced record and its children outright or
 * saves a pending deletion marker. Static helpers handle device commands such as dialling,
 * navigation, maps and attachments, and evaluate condition expressions against the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections;
using Xamarin.Essentials;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;
using Xamarin.Forms.Maps;
using PriraLix.MobileErp.Models;
using System.Net;
using System.Globalization;
using System.Security.Cryptography;
using Plugin.Media.Abstractions;
using Plugin.Media;
using PriraLix.MobileErp.Models.DataModel;
using Position = Xamarin.Forms.Maps.Position;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// Base record type. Subclasses override the virtual hooks (PageName, Description,
    /// NoChangesSaved, IsClientOnly, IsInputPage, ReferenceRecord) to change how saving and lookup
    /// behave.
    /// </summary>
    [BasicCommand]
    public class Record : BindableObject
    {
        /// <summary>
        /// Captures the text between braces without the braces: in "Qty {Amount} of {Item}" the
        /// matches are "Amount" and "Item". The lazy +? stops each match at the first closing
        /// brace.
        /// </summary>
        public const string FieldNameRegExPattern = @"(?<=\{).+?(?=\})";
        public const string FieldNameWithParenthesisRegExPattern = @"\{.+?\}";
        /// <summary>
        /// Reserved placeholder names checked in SubstituteParams before any field lookup, so a
        /// column with one of these names can't be reached through a placeholder.
        /// </summary>
        public const string NewRecordIdPattern = "RecId";
        public const string RecordTitlePattern = "RecordTitle";

        /// <summary>
        /// Lazy caches for the flagged PK, FK, deletion-marker, URL and file-description fields. A
        /// field that is not found leaves its cache null, so the search runs again on the next
        /// access.
        /// </summary>
        private Field pk;
        private Field fk;
        private Field deletion;
        private Field url;
        private Field urlDesc;

        public virtual List<Field> Fields { get; set; }
        public BaseTable Table { get; set; }

        /// <summary>
        /// Lists only ICON-typed fields that have display text, cast to object for binding. Returns
        /// null once Fields has been cleared.
        /// </summary>
        public virtual List<object> IconList
        {
            get
            {
                return this.Fields?.Where(f => f != null && f.Type == ColType.ICON && !string.IsNullOrEmpty(f.DisplayText)).Cast<object>().ToList();
            }
        }

        /// <summary>
        /// When set, Dispose leaves Fields intact and IsDisposed stays false.
        /// </summary>
        public bool DoNotDispose { get; set; }

        public string TableName
        {
            get
            {
                return Table?.Name;
            }
        }

        public Record ParentRecord { get; set; }

        /// <summary>
        /// Error, pending and processing state all come from the active connection's lookups, keyed
        /// by table name and the PK's database value as a string. With no active connection each of
        /// these reports false.
        /// </summary>
        public virtual bool HasError
        { get { return Connection.ActiveConnection?.FindError(TableName, PK?.DBValue?.ToString()) != null; } }

        public string ErrorMessage
        {
            get
            {
                Change c = Connection.ActiveConnection?.FindError(TableName, PK?.DBValue?.ToString());
                return c != null ? c.Message : string.Empty;
            }
        }

        public virtual bool HasPendingChange
        {
            get
            {
                return Connection.ActiveConnection?.FindPendingChange(TableName, PK?.DBValue?.ToString()) != null;
            }
        }

        public virtual bool HasProcessing
        {
            get
            {
                return Connection.ActiveConnection?.FindProcessingChange(TableName, PK?.DBValue?.ToString()) != null;
            }
        }

        /// <summary>
        /// Checks run in priority order: an error wins over a pending change, which wins over
        /// processing. A pending change on a record whose key carries the new-record prefix reports
        /// NEW_PENDING instead of PENDING.
        /// </summary>
        public virtual Status RecordStatus
        {
            get
            {
                if (this.HasError)
                    return Status.ERROR;
                if (this.HasPendingChange)
                    return IsNewRecord ? Status.NEW_PENDING : Status.PENDING;
                if (this.HasProcessing)
                    return Status.PROCESSING;
                return Status.NONE;
            }
        }

        /// <summary>
        /// Registers the static handlers under fixed names in Command.BasicCommands. Assigning by
        /// key replaces any handler already stored under the same name.
        /// </summary>
        [BasicCommand]
        public static void AddBasicCommands()
        {
            Command.BasicCommands["ShowAttachment"] = new BaseCommandParameters(r => ShowAttachment(r), true, true);
            Command.BasicCommands["Delete"] = new BaseCommandParameters(r => Delete(r), false, false);
            Command.BasicCommands["ShowOnMap"] = new BaseCommandParameters(r => ShowPositionOnMap(r), true, false);
            Command.BasicCommands["Navigate"] = new BaseCommandParameters(r => Navigate(r), true, true);
            Command.BasicCommands["Dial"] = new BaseCommandParameters(r => Dial(r), true, true);
        }

        /// <summary>
        /// Reads the table's navigate column from BaseTable.DeviceCmdCols and passes that field's
        /// display text on as an address. A missing table entry or an empty field is logged and
        /// shown to the user as an error.
        /// </summary>
        public static async Task Navigate(Record r)
        {
            if (BaseTable.DeviceCmdCols.TryGetValue(r.TableName, out DeviceCmdCol cmdCols))
            {
                var field = r.FindField(cmdCols.NavigateColName);
                if (field != null && !string.IsNullOrEmpty(field.DisplayText))
                    await NavigateToAddress(r, field.DisplayText);
                else
                {
                    Logger.AddMessageToLog("Navigate: field: " + cmdCols.NavigateColName + " not found for table name: " + r?.TableName + " ");
                    await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("nav_field_not_found"));
                }
            }
            else
            {
                Logger.AddMessageToLog("Navigate: no address column for table name: " + r?.TableName);
                Logger.AddMessageToLog(Translate.getTranslation("nav_field_not_found_log_msg"));
                await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("nav_field_not_found"));
            }

        }

        /// <summary>
        /// On iOS, a popup lets the user choose when more than one navigation command is available.
        /// Otherwise the address goes to the maps.apple.com query URL. All other platforms hand the
        /// address straight to the platform navigation service.
        /// </summary>
        public static async Task NavigateToAddress(Record r, string address)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                var avaliableMaps = DependencyService.Get<INavigationManager>().GetNavigationCommandItems(address);

                if (avaliableMaps != null && avaliableMaps.Count() > 1)
                    await new PopupMenuModel(avaliableMaps, Translate.getTranslation("navigate_with"), r).Present();
                else
                {
                    // UrlEncode turns "Main St 5" into "Main+St+5", so spaces and reserved
                    // characters can't break the query string.
                    string safe = WebUtility.UrlEncode(address);
                    App.OpenrUriInBrowser("http://maps.apple.com/?q=" + safe);
                }
                    
            }
            else
                DependencyService.Get<INavigationManager>().OpenNavigation(address);
        }

        /// <summary>
        /// Fills the hidden "ByMailHidden" page's String2 and String3 fields with this record's
        /// table name and primary key. After the user confirms, it runs the "DelSearchData" action
        /// on that page. If either page field is missing, nothing happens and nothing is logged.
        /// </summary>
        internal async Task dbSearchDelete()
        {
            var page = new Page("ByMailHidden", CommandType.SQLQUERY, null, null, PageType.HIDDEN);
            var tableNameField = page.Rec?.PageFields?.FirstOrDefault(f => f.ColumnName.Equals("String2"));
            var keyField = page.Rec?.PageFields?.FirstOrDefault(f => f.ColumnName.Equals("String3"));
            if (tableNameField != null && keyField != null)
            {
                tableNameField.Value = TableName;
                keyField.Value = PK.Value;
                var act = new Action("DelSearchData", page.Rec);
                // The action is presented only if it resolved to that name and has an input
                // command. Otherwise it is only logged.
                if (act?.Name?.Equals("DelSearchData") == true && !string.IsNullOrEmpty(act.InputCmdName))
                {
                    var res = await new PopupDialogModel(string.Format(Translate.getTranslation("delete_from_list"), Description), true).Present();
                    if (res != null && (bool)res)
                        await act.Present();
                }
                else
                    Logger.AddMessageToLog("Action DelSearchData does not exist.");
            }
        }

        /// <summary>
        /// Dials the phone number held in the table's dial column. Unlike Navigate, a missing
        /// column entry or an empty number returns silently.
        /// </summary>
        public static async Task Dial(Record r)
        {
            if (BaseTable.DeviceCmdCols.TryGetValue(r.TableName, out DeviceCmdCol cmdCols))
            {
                var field = r.FindField(cmdCols.DialColName);
                if (field != null && !string.IsNullOrEmpty(field.DisplayText))
                {
                    // Only Android asks for the call permission first. A refusal stops the dial.
                    if (Device.RuntimePlatform == Device.Android
                        && !await PermissionsCheck.CheckCallPermissionAsync())
                        return;
                    await DependencyService.Get<IFileManagement>().DialPhoneNumber(field.DisplayText);
                }
            }
        }

        /// <summary>
        /// Steps run in order: location permission, map availability, then non-empty latitude and
        /// longitude fields. Only after all three pass is a single-record map opened, titled with
        /// Description.
        /// </summary>
        public static async Task ShowPositionOnMap(Record r)
        {
            if (!await PermissionsCheck.CheckLocationPermissionsAsync())
                return;
            String error;
            if (!DependencyService.Get<INavigationManager>().IsMapAvaliable(out error))
            {
                await ShowMapIsNotAvailableMessage(error);
                return;
            }
            // A null record leaves both fields null, so the location error is shown before
            // r.Description can be reached.
            var lat = (r == null ? null : r.Fields.FirstOrDefault(f => f.IsLatitude));
            var lon = (r == null ? null : r.Fields.FirstOrDefault(f => f.IsLongitude));
            if (!notEmpty(lat) || !notEmpty(lon))
            {
                await App.INSTANCE.ShowErrorAndWait(ShowMap.LocationNotAvaliableError);
                return;
            }
            await App.INSTANCE.NavigateTo<ShowMapViewModel>(new ShowMap(new List<Record> { r }, r.Description));
        }

        /// <summary>
        /// Android shows the platform's own error text. Other platforms show the translated generic
        /// message.
        /// </summary>
        public static async Task ShowMapIsNotAvailableMessage(string error)
        {
            if (Device.RuntimePlatform == Device.Android)
                await App.INSTANCE.ShowErrorAndWait(error);
            else
                await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("map_not_avaliable"));
        }

        private static bool notEmpty(Field f)
        {
            return f != null && !f.IsEmpty;
        }

        public string SubstituteParams(string template, string[] retValues = null)
        {
            return SubstituteParams(this, template, false, retValues);
        }

        /// <summary>
        /// Replaces every {name} in the template with a value. Reserved names are tested first,
        /// then these prefixes in order: ReturnValueN, userparams., local., message., and
        /// page.message.key. Anything else is looked up as a field of rec or its parents. Example:
        /// "Order {OrderNo} for {RecordTitle}", with OrderNo shown as "17" and a Description of
        /// "Alpha", gives "Order 17 for Alpha". Any exception is logged and yields an empty string.
        /// </summary>
        public static string SubstituteParams(Record rec, string template, bool quotes = false, string[] retValues = null, ConcurrentDictionary<string, TableField> localvars = null)
        {
            try
            {
                string result = template;
                // The matches are taken from the template as it was before the loop; later Replace
                // calls build new strings and don't change them. A repeated placeholder is
                // replaced at all of its places on its first match.
                foreach (Match match in Regex.Matches(result, FieldNameRegExPattern))
                {
                    string value = null;
                    if (match.Value.Equals(NewRecordIdPattern))
                    {
                        value = rec?.NewRecordId.ToString();
                    }
                    else if (match.Value.Equals(RecordTitlePattern))
                    {
                        value = rec?.Description;
                    }
                    else if (match.Value.ToLower()?.StartsWith("returnvalue") == true) //contains return value
                    {
                        if (retValues != null)
                        {
                            // "returnvalue" is 11 characters, so "{ReturnValue2}" parses index 2;
                            // with retValues ["a","b","c"] it yields "c". A bad or too-large index
                            // yields empty. A bare "ReturnValue" keeps value null, which becomes
                            // empty below.
                            if (match.Value?.Length > 11)
                            {
                                int i;
                                if (Int32.TryParse(match.Value.Substring(11), out i) && i < retValues.Length)
                                    value = retValues[i];
                                else
                                    value = string.Empty;
                            }
                        }
                        else
                            value = string.Empty;
                    }
                    else if (match.Value.ToLower()?.StartsWith("userparams.") == true && match.Value.Length > 11) //from start command params
                    {
                        value = App.getParamFromStartCommand(match.Value.Substring(11))?.DisplayText;
                        if (string.IsNullOrEmpty(value))
                            value = string.Empty;
                    }
                    else if (match.Value.ToLower()?.StartsWith("local.") == true && match.Value.Length > 6) //local variable
                    {
                        // Local variables are looked up by the whole lowercased placeholder,
                        // prefix included. So "{Local.Total}" needs the key "local.total".
                        var mv = match.Value.ToLower();
                        if (localvars != null && localvars.ContainsKey(mv))
                            value = localvars[mv]?.DisplayText;
                        else
                            value = string.Empty;
                    }
                    else if (match.Value.ToLower()?.StartsWith("message.") == true && match.Value?.Length > 8)
                    {
                        var key = match.Value.Substring(8);
                        if (rec is PageRecord pr
                                && pr.Page?.Messages?.TryGetValue(key, out Tuple<string, string> messageValues) == true)
                        {
                            value = messageValues.Item1 ?? string.Empty;
                        }
                        else
                            value = string.Empty;
                    }

                    else if (match.Value.ToLower()?.Contains(".message.") == true)
                    {
                        // "{Orders.message.Title}" splits into ["Orders","message","Title"]. It
                        // loads page "Orders" and reads message "Title". With an empty first or
                        // third token, value stays null and becomes empty.
                        var toks = match.Value.Split('.');
                        if (toks.Length > 2 && toks[0].Length > 0 && toks[2].Length > 0)
                        {
                            Page p = new Page(toks[0]);
                            if (p?.Messages?.TryGetValue(toks[2], out Tuple<string, string> messageValues) == true)
                            {
                                value = messageValues.Item1 ?? string.Empty;
                            }
                            else
                                value = string.Empty;
                        }
                    }
                    else
                    {
                        // An unknown field leaves its placeholder text, braces included, in the
                        // result.
                        var field = rec?.FindField(match.Value);
                        if (field == null)
                            continue;
                        else
                            value = field.DisplayText;
                    }

                    if (value == null)
                        value = string.Empty;

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // On iOS, a left-to-right mark (U+200E) goes before a non-RTL value
                        // inserted into RTL text when the UI is RTL. A right-to-left mark (U+200F)
                        // goes before any RTL value, and nothing goes before other values.
                        string rtlMark = (Translate.RTL && result.IsRTLString() && !value.IsRTLString()) ? "\u200E" : value.IsRTLString() ? "\u200F" : string.Empty;
                        value = rtlMark + value;
                    }

                    string quote = quotes ? @"'" : "";
                    // With quotes on, each value is wrapped in single quotes, for use inside SQL
                    // text.
                    result = result.Replace("{" + match.Value + "}", quote + value + quote);
                }
                // Unquoted output in an RTL UI that has no RTL characters but does contain symbols
                // is passed through Field.ConvertHebewText.
                if (!quotes && Translate.RTL && !result.IsRTLString() && result.HasSymbols())
                {
                    result = Field.ConvertHebewText(result, false, true, true);
                }
                // An HTML "<br>" becomes a newline, after all placeholders are resolved.
                return result.Replace("<br>", "\n");
            }
            catch (Exception ex)
            {
                Logger.AddMessageToLog("SubstituteParams " + template + " throw exception");
                Logger.AddErrorToLog(ex);
            }
            return string.Empty;
        }

        public bool IsDisposed
        {
            get;
            private set;
        }

        /// <summary>
        /// Clearing Fields makes every later FindField return null and makes IsNewRecord report
        /// true.
        /// </summary>
        public virtual void Dispose()
        {
            if (!DoNotDispose)
            {
                this.Fields = null;
                IsDisposed = true;
            }
        }

        internal virtual Field FindField(string fieldName, bool isExact = true)
        {
            if (IsDisposed)
                return null;
            var dummy = false;
            return FindField(fieldName, out dummy, isExact);
        }

        /// <summary>
        /// A "ParentRecord.X" name looks up X in the direct parent first and then in this record;
        /// parentError is set only when there is no parent. A plain name is searched here and then
        /// up the whole parent chain. Only the second dotted token is used, so "ParentRecord.A.B"
        /// looks up "A".
        /// </summary>
        internal virtual Field FindField(string fieldName, out bool parentError, bool isExact)
        {
            parentError = false;
            if (IsDisposed || string.IsNullOrEmpty(fieldName))
                return null;
            var toks = fieldName.Split('.');
            if (toks.Length > 1 && toks[0].Equals("ParentRecord"))
            {
                if (this.ParentRecord == null)
                {
                    parentError = true;
                    return null;
                }
                return this.ParentRecord?.FindField(toks[1], isExact) ?? this.FindField(toks[1], isExact); //sometimes record structure is different and having to field in collection fails
            }
            var field = findFieldInRec(fieldName, isExact);
            if (field != null)
                return field;
            if (this.ParentRecord != null)
                return this.ParentRecord.FindField(fieldName, out parentError, isExact);
            return null;
        }

        /// <summary>
        /// Searches only this record's own Fields. "Longitude" and "Latitude" first resolve to the
        /// fields flagged as coordinates, and otherwise fall back to matching by column name.
        /// </summary>
        protected virtual Field findFieldInRec(string fieldName, bool isExact = true)
        {
            if (Fields == null)
                return null;
            if (fieldName.Equals("Longitude"))
            {
                var longField = Fields.FirstOrDefault(ff => ff.IsLongitude);
                if (null != longField)
                {
                    return longField;
                }
            }
            else if (fieldName.Equals("Latitude"))
            {
                var latiField = Fields.FirstOrDefault(ff => ff.IsLatitude);
                if (null != latiField)
                {
                    return latiField;
                }
            }
            // The exact match is ordinal and case-sensitive. The inexact match is a substring
            // test, so "Edit" finds "IsEditable".
            return this.Fields?.FirstOrDefault(ff => isExact ? ff.ColumnName.Equals(fieldName) : ff.ColumnName.Contains(fieldName));
        }

        /// <summary>
        /// Walks up rec's ancestors and returns true if any of them has this record's table name
        /// and an equal PK value. So a grandchild counts as a child too.
        /// </summary>
        public bool IsChildRecord(Record rec)
        {
            if (rec.ParentRecord == null)
                return false;
            if (rec.ParentRecord.TableName.Equals(TableName) && rec.ParentRecord.PK != null
                && rec.ParentRecord.PK.Value != null && rec.ParentRecord.PK.Value.Equals(this.PK.Value))
                return true;
            return this.IsChildRecord(rec.ParentRecord);
        }

        public bool IsNewRecord
        {
            get
            {
                if (Fields == null)
                    return true;
                if (generateNewKey())
                    return true;
                if (PK == null)
                    return false;
                var pk = PK.ToString();
                if (string.IsNullOrEmpty(pk))
                    return false;
                if (pk[0] != '\u2000')
                    return false;
                return pk.StartsWith("\u2000New\u2001");
            }
        }

        public int NewRecordId
        {
            get
            {
                if (!IsNewRecord || PK == null || string.IsNullOrEmpty(PK.ToString()) || PK.ToString().Length < "\u2000New\u2001".Length)
                    return 0;
                return int.Parse(PK.ToString().Substring("\u2000New\u2001".Length));
            }
        }

        /// <summary>
        /// Virtual so that subclasses can supply the key field another way. The base version caches
        /// the first field flagged IsPK.
        /// </summary>
        public virtual Field PK
        {
            get
            {
                return this.pk ?? (pk = this.Fields?.FirstOrDefault(f => f.IsPK));
            }
        }

        public Field DeletionMarker
        {
            get
            {
                return this.deletion ?? (deletion = this.Fields?.FirstOrDefault(f => f.IsDeletionMarker));
            }
        }

        /// <summary>
        /// Reads only the stored FieldValue, cast to bool. A pending marker that has not been saved
        /// yet does not count.
        /// </summary>
        public virtual bool IsDeleted
        {
            get
            {
                return this.DeletionMarker != null && this.DeletionMarker.FieldValue != null && (bool)this.DeletionMarker.FieldValue == true;
            }
        }

        public virtual Field FK
        {
            get
            {
                return this.fk ?? (fk = this.Fields?.FirstOrDefault(f => f.IsFK));
            }
        }

        public Field UrlField
        {
            get
            {
                return this.url ?? (url = this.Fields?.FirstOrDefault(f => f.IsUrl));
            }
        }

        public Field FileDesc
        {
            get
            {
                return this.urlDesc ?? (urlDesc = this.Fields?.FirstOrDefault(f => f.IsFileDesc));
            }
        }

        public static async Task Delete(Record r)
        {
            await r.Delete(true, true);
        }

        /// <summary>
        /// Finds child tables from the "Table" metadata rows whose FatherName is this table,
        /// skipping text tables. A child table counts when a row in it holds this PK in its first
        /// FK column.
        /// </summary>
        private bool hasSonRecords()
        {
            foreach (var childTableName in from r in Connection.ActiveConnection.ExecuteQuery(
                                                    "select Name from \"Table\" where FatherName = ?", TableName, typeof(string))
                                           select (string)r[0])
            {
                BaseTable t = BaseTable.GetTable(childTableName);   // child table
                if (!BaseTable.IsTextTable(childTableName))
                {
                    var fkcol = t.Columns.FirstOrDefault(c => c.IsFK); // child table's father key column of this table
                    if (fkcol != null && Connection.ActiveConnection.ExecuteQuery("select 1 from " + t.Name
                                                + " where " + fkcol.Name + " = ?", this.PK.DBValue, typeof(int)).Any())
                    {
                        return true; // child exists
                    }
                }
            }
            return false;   // no child found
        }

        /// <summary>
        /// Turns this record's father changes from ERROR back to UNSENT, matching the father table
        /// and this record's FK value. Does nothing for a table with no father.
        /// </summary>
        private void resetFatherChanges()
        {
            var faName = BaseTable.GetFatherName(TableName);
            if (!string.IsNullOrEmpty(faName))
            {
                Connection.ActiveConnection.ExecuteNonQuery("update Change set Status = ? where TableName = ? and PrimaryKey = ? and Status = ?",
                    (int)Status.UNSENT, faName, FK?.DBValue?.ToString(), (int)Status.ERROR);
            }
        }

        public void UndoAllChanges()
        {
            undoChanges(TableName, PK.ToString());
        }

        /// <summary>
        /// For each queued change of the given table and key, writes OrigValue back into the
        /// matching field (the PK is never overwritten) and deletes the change row. The field is
        /// looked up on this record and its parents. removeTrace then drops trace rows that no
        /// longer have a purpose.
        /// </summary>
        private void undoChanges(string tname, string pk)
        {
            foreach (Change ch in ChangeRecord.AllChanges().Where(c => c.TableName.Equals(tname) && c.PrimaryKey.Equals(pk)).ToList())
            {
                Field f = FindField(ch.ColumnName);
                if (f != null && !f.IsPK)
                    f.AssignValue(ch.OrigValue);
                ChangeRecord.DeleteChange(ch, false);
            }
            this.removeTrace();
        }

        /// <summary>
        /// Deletes hidden (HideInLog) changes that no child change points at through FatherKey and
        /// that have no visible change for the same table and key beside them. It recurses while it
        /// removes anything, because freeing a child's trace can leave its father's trace unused in
        /// the next pass.
        /// </summary>
        internal void removeTrace()
        {
            bool again = false;
            // The caches are reloaded first, so the union below sees the rows that were just
            // deleted.
            Connection.ActiveConnection.ResetPendingChanges();
            Connection.ActiveConnection.ResetErrors();
            var unionList = Connection.ActiveConnection.AllErrors.Union(Connection.ActiveConnection.AllPendingChanges);
            foreach (Change ch in unionList.Where(c => c.HideInLog))
            {
                if (!unionList.Any(c => (BaseTable.GetFatherName(c.TableName)?.Equals(ch.TableName) == true)
                                                    && (c.FatherKey?.Equals(ch.PrimaryKey) == true))
                    && !unionList.Any(c => (!c.HideInLog && c.TableName?.Equals(ch.TableName) == true) && (c.PrimaryKey?.Equals(ch.PrimaryKey) == true)))
                 {
                     ChangeRecord.DeleteChange(ch, false);
                     again = true;
                }
            }
            if (again)
                this.removeTrace();
        }

        /// <summary>
        /// Depth-first: each child table's rows that point to pk through their FK are processed,
        /// recursively, before this row's own changes are undone and the row is deleted. Children
        /// are always gone before their parent.
        /// </summary>
        private void deleteWithSons(string tname, string pk, string pkName)
        {
            foreach (var childTableName in from r in Connection.ActiveConnection.ExecuteQuery(
                                                    "select Name from \"Table\" where FatherName = ?", tname, typeof(string))
                                           select (string)r[0])
            {
                BaseTable t = BaseTable.GetTable(childTableName);   // child table
                var fkcol = t.Columns.FirstOrDefault(c => c.IsFK);
                var pkcol = t.Columns.FirstOrDefault(c => c.IsPK);
                if (fkcol != null && pkcol != null)
                {
                    foreach (var childPk in from r in Connection.ActiveConnection.ExecuteQuery(
                                                    "select \"" + pkcol.Name + "\" from \"" + t.Name + "\" where \"" + fkcol.Name + "\" = ?", pk, typeof(string))
                                            select (string)r[0])
                    {
                        deleteWithSons(t.Name, childPk, pkcol.Name);    // delete child's change records and update recursively
                    }
                }
            }
            this.undoChanges(tname, pk);
            Connection.ActiveConnection.ExecuteNonQuery("delete from \"" + tname + "\" where \"" + pkName + "\" = ?", pk);
        }

        /// <summary>
        /// A synced record that has child rows is refused. After the optional confirmation, the
        /// page's DELETE_REC triggers run, and a false result aborts. A new record is erased with
        /// all its children in one transaction. A synced record is instead marked deleted and saved
        /// as an update, so the deletion is sent.
        /// </summary>
        public async Task Delete(bool askToDelete = true, bool runtriggers = true)
        {
            // Captured before any trigger runs. The IsNewRecord check may also assign a temporary
            // key.
            bool isNew = IsNewRecord;
            if (!isNew)
            {
                if (hasSonRecords())
                {
                    await App.INSTANCE.ShowErrorAndWait(TranslateExtensions.translateDictKey("rec_has_sons"));
                    return;
                }
            }
            if ((!askToDelete) || await App.INSTANCE.ShowWarningAndWait(TranslateExtensions.translateDictKey("delete_record_question")))
            {
                if (!string.IsNullOrEmpty(PageName) && BaseTable.PageHasTrigger(PageName))
                {
                    var page = new Page(PageName, CommandType.SQLQUERY, null, this);
                    if (page != null && !string.IsNullOrEmpty(page.TriggerText))
                    {
                        // The trigger text is split on ';' into separate statements.
                        if (runtriggers && !await page.Rec.runTriggers(page.TriggerText.Trim().Split(';'), TableField.Operations.DELETE_REC))
                            return;
                    }
                }
                if (isNew) //new record can be deleted without leaving any trace
                {
                    Connection.ActiveConnection.RunInTransaction(() =>
                    {
                        deleteWithSons(TableName, PK?.ToString(), PK?.ColumnName);
                        resetFatherChanges();
                        Connection.ActiveConnection.ResetErrors();
                        Connection.ActiveConnection.ResetPendingChanges();
                        App.OnRecordChanged(new RecordChangedEventArgs(this, CrudOp.DELETE, true));
                    });
                }
                else
                {
                    // dont_generate_key with is_update forces an UPDATE of the existing row, and
                    // sortAfterChanges is false.
                    DeletionMarker.PendingValue = true;
                    SaveChanges(false, true, true);
                }
            }
        }

        /// <summary>
        /// Returns true when the record has no PK field or has no stored key. If both Value and
        /// PendingValue are empty, it also writes the next free temporary key into PendingValue. A
        /// record whose key is only pending returns false.
        /// </summary>
        private bool generateNewKey()
        {
            if (PK == null)
                return true;
            if (PK.Value == null && PK.PendingValue == null)    // this is a new record, generate key
            {
                int recid = 0;
                // SQL substr is 1-based, so the number starts at position 6, just after the
                // 5-character prefix. Existing keys "...1" and "...4" give 4 here, so the loop
                // tries 5.
                int? lastId = Connection.ActiveConnection?.ExecuteQuery(
                   "select  max(cast(substr(PrimaryKey," + ("\u2000New\u2001".Length + 1).ToString() + ") as integer)) from Change where TableName = ? and PrimaryKey like ?",
                   TableName, "\u2000New\u2001%", typeof(int))?.Select(res => (int)res[0])?.FirstOrDefault();
                recid = lastId ?? 0;
                IEnumerable<List<object>> qr;
                // Keeps incrementing until no row in the table already uses the key. This covers
                // rows whose Change rows are gone.
                do
                {
                    recid++;
                    PK.PendingValue = "\u2000New\u2001" + recid;
                    qr = Connection.ActiveConnection.ExecuteQuery(
                    "select " + PK.ColumnName + " from " + TableName + " where " + PK.ColumnName + " = ?", PK.PendingValue);
                } while (qr.Count() > 0);
                return true;
            }
            return (PK.Value == null);
        }

        public virtual string PageName
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Saves inside a transaction. Afterwards it reloads the error and pending caches and
        /// raises the record-changed event.
        /// </summary>
        public void SaveChanges(bool sortAfterChanges = true, bool dont_generate_key = false
            , bool is_update = false, bool updating_catalog = false)
        {
            _saveChanges(sortAfterChanges, dont_generate_key, is_update, updating_catalog, true);
        }

        /// <summary>
        /// Runs the same save with no transaction of its own, no cache reload and no event. It is
        /// meant for callers that batch several saves.
        /// </summary>
        public void SaveOneChanges(bool sortAfterChanges = true, bool dont_generate_key = false
            , bool is_update = false, bool updating_catalog = false)
        {
            _saveChanges(sortAfterChanges, dont_generate_key, is_update, updating_catalog, false);
        }

        /// <summary>
        /// The final flag both picks the transaction and is passed inverted as fromCatalog. So
        /// SaveOneChanges is the fromCatalog path.
        /// </summary>
        private void _saveChanges(bool sortAfterChanges = true, bool dont_generate_key = false
            , bool is_update = false, bool updating_catalog = false, bool InTransaction = true)
        {
            // Without dont_generate_key, the record is an update only when it already has a stored
            // key. generateNewKey also assigns a temporary key to a brand-new record here.
            bool is_record_update = dont_generate_key ? is_update : !generateNewKey();
            // A child with an empty FK takes its parent's PK as a pending value, so the FK is
            // saved along with the changed fields.
            if (this.ParentRecord != null && ParentRecord.PK != null && this.FK != null && FK.Value == null)
                this.FK.PendingValue = this.ParentRecord.PK.FieldValue;
            // The query is deferred and is evaluated again each time it is enumerated.
            // saveChangesInner must build its SQL before it clears PendingValue, or the list would
            // shrink. A field marked IncludeAlways is always written.
            var fieldList = Fields?.Where(f => (f.PendingValue != null && f.Value != f.PendingValue) || f.IncludeAlways);
            if (fieldList == null || fieldList?.Count() <= 0)
            {
                Logger.AddMessageToLog("SaveChanges: fieldList is null");
                return;
            }
            if (InTransaction)
                Connection.ActiveConnection.RunInTransaction(() =>
               {
                   saveChangesInner(sortAfterChanges, updating_catalog, is_record_update, fieldList, !InTransaction);
               });
            else
                saveChangesInner(sortAfterChanges, updating_catalog, is_record_update, fieldList, !InTransaction);

            if (InTransaction)
            {
                Connection.ActiveConnection.ResetErrors();
                Connection.ActiveConnection.ResetPendingChanges();
                // The operation is reported as UPDATE for an update, DELETE when the saved
                // deletion marker is now set, and otherwise NEW.
                App.OnRecordChanged(new RecordChangedEventArgs(this, is_record_update ? CrudOp.UPDATE : IsDeleted ? CrudOp.DELETE : CrudOp.NEW, sortAfterChanges, updating_catalog));
            }
        }

        private void saveChangesInner(bool sortAfterChanges, bool updating_catalog, bool is_record_update, IEnumerable<Field> fieldList, bool fromCatalog)
        {
            // A deletion is underway only when the marker has both a stored and a pending value,
            // and the two differ.
            bool deleting_now = DeletionMarker != null && DeletionMarker.PendingValue != null && DeletionMarker.Value != null && DeletionMarker.PendingValue != DeletionMarker.Value; // record will be deleted now
            string ts;
            ts = DependencyService.Get<IFileManagement>().DeviceCurrentTime.ToString("yyyy-MM-dd HH:mm:ss");
            // Existing changes are rolled back first. Only the deletion marker and the
            // IncludeAlways fields are then queued and written.
            if (deleting_now) // undo all changes when deleting, later we'll delete whole record
            {
                UndoAllChanges();
                resetFatherChanges();
                fieldList = Fields?.Where(f => f.IsDeletionMarker || f.IncludeAlways);
                if (fieldList == null || (fieldList != null && fieldList.Count() <= 0))
                {
                    Logger.AddMessageToLog("SaveChanges deleting now: fieldList is null");
                    return;
                }
            }
            foreach (Field f in fieldList)
            {
                bool insert_change = false;
                // For each field, an existing UNSENT or ERROR change row for that column is
                // updated in place. Otherwise a new one is inserted, so a column has at most one
                // queued change.
                if (!NoChangesSaved(f))
                {
                    Change ch = getChange(f, ts, ref insert_change, ref deleting_now);
                    if (insert_change)
                        insertIntoChange(ch, deleting_now && !f.IsDeletionMarker);
                    else
                        Connection.ActiveConnection.ExecuteNonQuery("update Change set Status = ?, Message = ?, Timestamp = ?, Value = ? , HasFile = ?, Deleted = ?" +
                            ", PageName = ?, HideInLog = ? where rowid = ?",
                            (int)ch.Status,
                            ch.Message, ch.Timestamp, ch.Value, ch.HasFile, ch.Deleted, ch.PageName, ch.HideInLog, ch.RowId);
                }
            }

            // Input pages skip all change bookkeeping and only write the table row.
            if (!IsInputPage())
            {
                // Evaluates false only for a catalog update made through SaveOneChanges. That is
                // the one case where related errors are reset without reloading the pending cache.
                var needsUpdateChanges = fromCatalog && !updating_catalog || !fromCatalog;
                if (!IsDeleted)
                    ResetAllRelatedChanges(needsUpdateChanges);
                if (needsUpdateChanges)
                    Connection.ActiveConnection.ResetPendingChanges();
                insertTraceOfFatherRecords();
            }
            string command;
            // The column list and the parameter list come from the same field sequence, so their
            // order matches. An update adds the PK value as the last parameter, for the WHERE
            // clause.
            if (!is_record_update)
            {
                command =
                    "insert into " + TableName + " (" + string.Join(", ", fieldList.Select(f => "\"" + f.ColumnName + "\"")) +
                              ") \nvalues(" + string.Join(", ", fieldList.Select(f => "?")) + ");"; ;
                Connection.ActiveConnection.ExecuteNonQuery(command, fieldList.Select(f => f.DBValue).ToArray());
            }
            else
            {
                command =
                "update " + TableName + " set " + string.Join(", ", fieldList.Select(f => "\"" + f.ColumnName + "\" = ?")) +
                          " \nwhere " + PK?.ColumnName + " = ?";
                List<object> args = fieldList.Select(f => f.DBValue).ToList();
                args.Add(PK?.DBValue);
                Connection.ActiveConnection.ExecuteNonQuery(command, args.ToArray());
            }
            // On input pages PendingValue stays set, so the fields still look edited after the
            // write.
            if (IsInputPage())
                return;
            // Moves each written value into Value and clears PendingValue, so these fields no
            // longer count as changed.
            foreach (Field rf in fieldList)
            {
                rf.Value = rf.FieldValue;
                rf.PendingValue = null;
            }
        }

        /// <summary>
        /// Reuses the UNSENT or ERROR change for this column, or builds a new one whose OrigValue
        /// is the current stored value and sets insertChange. Either way it is reset to UNSENT with
        /// an empty message and a fresh timestamp.
        /// </summary>
        internal Change getChange(Field f, string timestamp, ref bool insertChange, ref bool deleting_now)
        {
            Change ch = Connection.ActiveConnection.FindChange(TableName, f.ColumnName, PK?.ToString(), Status.UNSENT | Status.ERROR);
            if (ch == null)
            {
                ch = new Change()
                {
                    PrimaryKey = PK?.ToString(),
                    FatherKey = FK != null ? FK.ToString() : null,
                    TableName = TableName,
                    ColumnName = f.ColumnName,
                    OrigValue = f.convertToDbValue(f.Value) is double doubleVal ? doubleVal.ToString("R", CultureInfo.InvariantCulture) : f.convertToDbValue(f.Value).ToString(),
                };
                insertChange = true;
            }
            ch.Status = Status.UNSENT;
            ch.Message = string.Empty;
            ch.Timestamp = timestamp;
            object dbVal = f.convertToDbValue(f.FieldValue);
            // A double is written with the "R" round-trip format and the invariant culture, so 1.5
            // is stored as "1.5" even in locales that use a comma.
            ch.Value = dbVal is double dval ? dval.ToString("R", CultureInfo.InvariantCulture) : dbVal.ToString();
            ch.HasFile = f.IsUrl;
            ch.Deleted = f.IsDeletionMarker;
            // The change is hidden from the log when the field is only included-always and has no
            // real edit, or when a deletion is underway and this is not the marker field.
            // Client-only changes are always hidden.
            ch.HideInLog = (f.IncludeAlways && (f.PendingValue == null || f.PendingValue == f.Value) || (deleting_now && !f.IsDeletionMarker /*HideInLog should remain with true*/ ));
            ch.IsClientOnly = IsClientOnly(f);
            if (ch.IsClientOnly)
                ch.HideInLog = true;
            ch.PageName = PageName;
            return ch;
        }

        private void insertIntoChange(Change c, bool deleting)
        {
            if (c == null) return;
            Connection.ActiveConnection.ExecuteNonQuery(
                @"insert into Change(Status,Message,Timestamp,Value,HasFile,Deleted,TableName,ColumnName,FatherKey,PrimaryKey,OrigValue,PageName,HideInLog,IsClientOnly)
                                                                                                        values(?,?,?,?,?,?,?,?,?,?,?,?,?,?)",
                (int)c.Status, c.Message, c.Timestamp, c.Value, c.HasFile
                        , c.Deleted, c.TableName, deleting ? " \u2000Del\u2001" + c.ColumnName : c.ColumnName, c.FatherKey
                        , c.PrimaryKey, c.OrigValue, c.PageName, c.HideInLog, c.IsClientOnly);
        }

        /// <summary>
        /// Runs only if this record has a queued change. For each ancestor it adds hidden UNSENT
        /// rows for the PK and IncludeAlways fields, all sharing one timestamp, so the server
        /// receives each parent with its child.
        /// </summary>
        private void insertTraceOfFatherRecords()   //if change exists, then all father records must create change record with same TS
        {
            string fatherTs = DependencyService.Get<IFileManagement>().DeviceCurrentTime.ToString("yyyy-MM-dd HH:mm:ss");
            if (Connection.ActiveConnection.FindChange(TableName, null, PK?.ToString(), Status.UNSENT | Status.ERROR) == null)
                return;
            for (Record rec = ParentRecord; rec != null; rec = rec.ParentRecord)
            {
                // The walk stops at an ancestor with no PK. It also stops at an ancestor with no
                // FK, unless the connection needs a full trace.
                if (rec.PK == null || (rec.FK == null && !Connection.ActiveConnection.NeedsFullChangeTrace))
                    break;
                if (rec == null || rec.Fields == null)
                {
                    Logger.AddMessageToLog("insertTraceOfFatherRecords: " + (rec == null ? "rec" : "fields") + " is null");
                }
                else
                {
                    foreach (Field ff in rec.Fields?.Where(ff => ff != null && (ff.IsPK || ff.IncludeAlways)))
                    {
                        Change ch = Connection.ActiveConnection.FindChange(rec.TableName, ff.ColumnName, rec.PK?.ToString(), Status.UNSENT);
                        object dbVal = ff.convertToDbValue(ff.FieldValue);
                        string dbStr = dbVal is double dval ? dval.ToString("R", CultureInfo.InvariantCulture) : dbVal.ToString();
                        // An UNSENT row that already holds the same value is not repeated. A
                        // changed value adds a new row, and the old one stays.
                        if (ch == null || (ch.Value?.Equals(dbStr) != true))
                        {
                            ch = new Change()
                            {
                                PrimaryKey = rec.PK.ToString(),
                                Value = dbStr,
                                OrigValue = dbStr,
                                ColumnName = ff.ColumnName,
                                FatherKey = rec.FK != null ? rec.FK.ToString() : null,
                                TableName = rec.TableName,
                                PageName = rec.PageName,
                                HideInLog = true,
                                Status = Status.UNSENT,
                                Message = string.Empty,
                                Timestamp = fatherTs,
                                HasFile = false,
                                Deleted = false,
                            };
                            insertIntoChange(ch, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets ERROR back to UNSENT on this record's changes and on the father changes of each
        /// record up the chain. It does the same for changes in child tables whose FatherKey is
        /// this PK, and for changes in sibling tables under the same father with the same FK. After
        /// that, the father trace is rewritten.
        /// </summary>
        public void ResetAllRelatedChanges(bool resetPendingChanges = true)
        {
            Connection.ActiveConnection.ExecuteNonQuery("update Change set Status = ? where TableName = ? and PrimaryKey = ? and Status = ?",
                (int)Status.UNSENT, TableName, PK?.DBValue?.ToString(), (int)Status.ERROR);
            for (Record rec = this; rec != null; rec = rec.ParentRecord)
            {
                rec.resetFatherChanges();
            }
            Connection.ActiveConnection.ExecuteNonQuery(
                @"update Change set Status = ? where TableName in (select Name from ""Table"" where FatherName = ?) and FatherKey = ? and Status = ?",
                (int)Status.UNSENT, TableName, PK?.DBValue?.ToString(), (int)Status.ERROR);
            var faName = BaseTable.GetFatherName(TableName);
            if (!string.IsNullOrEmpty(faName))
            {
                Connection.ActiveConnection.ExecuteNonQuery(
                    @"update Change set Status = ? where TableName in (select Name from ""Table"" where FatherName = ?) and FatherKey = ? and Status = ?",
                    (int)Status.UNSENT, faName, FK?.DBValue?.ToString(), (int)Status.ERROR);
            }
            if (resetPendingChanges)
                Connection.ActiveConnection.ResetPendingChanges();
            insertTraceOfFatherRecords();
        }

        /// <summary>
        /// Hooks for subclasses. The base versions save a change for every field, mark none as
        /// client-only and never treat the record as an input page.
        /// </summary>
        protected virtual bool NoChangesSaved(Field f) { return false; }

        protected virtual bool IsClientOnly(Field f) { return false; }

        protected virtual bool IsInputPage() { return false; }

        /// <summary>
        /// Opens the URL field's attachment. Signature templates are resolved to their path, and a
        /// value that is not a URL is mapped to a local file path. An empty result shows an error.
        /// A missing external memory card is only logged.
        /// </summary>
        public static async Task ShowAttachment(Record r)
        {
            if (DependencyService.Get<IFileManagement>().ExternalMemoryIssue)
            {
                Logger.AddMessageToLog("ExternalMemoryIssue: no SD card found");
            }

            Field f = r?.UrlField;
            Field fd = r?.FileDesc;
            if (f == null)
                return;
            string desc = f.ToString();
            if (desc.Contains("SignatureTemplate"))
            {
                var path = Templates.TemplatePath(desc);
                if (!string.IsNullOrEmpty(path))
                    desc = path;
            }
            if (!PopupDialogModel.ContainsURL(desc))
                desc = DependencyService.Get<IFileManagement>().GetLocalFilePath(desc);
            if (string.IsNullOrEmpty(desc))
            {
                await App.INSTANCE.ShowErrorAndWait(TranslateExtensions.translateDictKey("attachment_empty"), false);
                return;
            }
            await App.INSTANCE.OpenUri(desc, fd == null ? string.Empty : fd.ToString(), null, null);
        }

        public string RefreshQuery { get; set; }

        /// <summary>
        /// When a subclass returns a record here, refreshFields resolves placeholders against it
        /// instead of this record.
        /// </summary>
        internal virtual Record ReferenceRecord
        {
            get
            {
                return null;
            }
        }

        internal virtual bool IsProcessingStatus
        {
            get
            {
                return this.RecordStatus == Status.PROCESSING;
            }
        }

        /// <summary>
        /// Finds the first field whose name contains "IsEditable", here or in a parent. No such
        /// field means editable. A BIT false or null, or a blank STRING, means read-only. Other
        /// types count as editable.
        /// </summary>
        internal virtual bool IsReadonly
        {
            get
            {
                Field f = this.FindField("IsEditable", false);
                if (f == null)
                    return false;
                // A field belonging to a new record takes its answer from the parent's read-only
                // state.
                if (f.IsNewRecord)  //if the isEditable is new we need to take the value from the new record.
                    return (ParentRecord != null && ParentRecord.IsReadonly);

                if (f.Type == ColType.BIT)
                {
                    return f.FieldValue == null || (bool)f.FieldValue == false;
                }
                else if (f.Type == ColType.STRING)
                {
                    return string.IsNullOrWhiteSpace(f.DisplayText);
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Like Refresh but keyed by the field flagged IsId instead of the PK. Returns false when
        /// there is no such field.
        /// </summary>
        public bool RefreshById()
        {
            Field pk = Fields?.FirstOrDefault(f => f.IsId);
            if (pk == null)
                return false;
            string query = "select " + string.Join(",", Fields.Select(f => f.SelectExpr).ToArray()) +
                " from \"" + TableName + "\" where \"" + TableName + "\".\"" + pk.ColumnName + "\"= ?;";
            return Refresh(query, false, false);
        }

        /// <summary>
        /// Builds a query from every field's SelectExpr in Fields order, keyed by PK, and keeps it
        /// in RefreshQuery. For table Orders keyed by Id with two fields it reads: select e1,e2
        /// from "Orders" where "Orders"."Id"= ?;
        /// </summary>
        public virtual bool Refresh(bool existsOnly = false) // if existsOnly, only returns if a record exists
        {
            if (Fields == null || Fields.Count == 0)
                return false;
            RefreshQuery =
                "select " + string.Join(",",
                                    Fields
                                    .Select(f => f.SelectExpr).ToArray()
                                    ) +
                                    " from \"" + TableName + "\" where \"" + TableName + "\".\"" + PK?.ColumnName + "\"= ?;";
            return Refresh(RefreshQuery, true, existsOnly);
        }

        public virtual bool Exists()
        {
            return Refresh(true);
        }

        /// <summary>
        /// Runs the query and copies result column i into fields[i], so the select list must follow
        /// the order of Fields. With existsOnly it reports whether a complete row came back and
        /// assigns nothing. Exceptions are logged and give false.
        /// </summary>
        public virtual bool Refresh(string refreshQuery, bool byPk = true, bool existsOnly = false) // if existsOnly, only returns if a record exists
        {
            try
            {
                var fields = this.Fields;
                if (fields == null || string.IsNullOrEmpty(refreshQuery))
                    return false;
                List<TableField> cond = new List<TableField>();
                // Parameters for per-field subqueries are collected before the key. They must come
                // first because their "?" marks come before the WHERE clause.
                refreshQuery = refreshFields(fields?.Where(c => !string.IsNullOrEmpty(c?.FieldQuery))?.ToList(), refreshQuery, ref cond);
                Field pk = fields?.FirstOrDefault(f => f != null && (byPk ? f.IsPK : f.IsId));
                if (pk != null)
                    cond.Add(pk);
                if (Connection.HasActiveConnection)
                {
                    List<object> res = Connection.ActiveConnection?.ExecuteQuery(
                        refreshQuery, cond, fields?.Select(f => f.Type))?.FirstOrDefault();
                    int fieldCount = fields != null ? fields.Count : 0;
                    if (fieldCount > 0 && res != null && !existsOnly && res.Count >= fieldCount)
                    {
                        for (int i = 0; i < fieldCount; i++)
                        {
                            fields[i].Value = res[i];
                        }
                        // Clears the cached position, so GeoPosition is rebuilt from the refreshed
                        // coordinates.
                        geoPosition = null;
                    }
                    return (res != null && res.Count >= fieldCount);
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                Logger.AddErrorToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Each field's FieldQuery placeholder is bound to a field value, or failing that resolved
        /// through page variables. If one can't be resolved, that field's whole select expression
        /// is replaced by a default literal, and none of its parameters are added.
        /// </summary>
        private string refreshFields(List<Field> fields,string refreshQuery, ref List<TableField> cond)
        {
            if (fields != null)
                foreach (Field f in fields)
                {
                    if (f != null)
                    {
                        List<TableField> cond1 = new List<TableField>();
                        bool hadNoValue = true;
                        foreach (Match match in Regex.Matches(f.FieldQuery, FieldNameRegExPattern))
                        {
                            Field mfield = (this.ReferenceRecord == null ? this.FindField(match.Value) : this.ReferenceRecord.FindField(match.Value));
                            if (mfield != null && mfield.FieldValue != null)
                            {
                                cond1.Add(mfield);
                            }
                            else
                            {
                                var pg = (this as PageRecord)?.Page;
                                string query = "select {" + match.Value + "};";
                                string where = string.Empty;
                                var tablefields = new List<TableField>();
                                PageRecord.ReplaceVariables(pg, this.ReferenceRecord ?? this, ref query, null, null, tablefields, this.PageName, f.ColumnName, TableField.Operations.QUERY, ref where);
                                if (tablefields.Count <= 0 || tablefields.Any(tf => tf != null && tf.FieldValue == null))
                                {
                                    if (App.IsServerDebugMode)
                                        Logger.AddMessageToLog($"Unresolved expression ({match.Value}) in query of column {f.ColumnName}", true, false, true);
                                    // The literal is '' for string types and 0 for BIT. Other
                                    // types use their formatted default value.
                                    var empty = f.ValueToString(f.Type.defaultValue());
                                    if (f.Type.InternalType() == ColType.STRING)
                                        empty = "''";
                                    else if (f.Type == ColType.BIT)
                                        empty = "0";
                                    refreshQuery = refreshQuery.Replace(f.SelectExpr, empty);
                                    hadNoValue = false;
                                    break;
                                }
                                cond1.AddRange(tablefields);
                            }
                        }
                        // The collected parameters are added only if hadNoValue is still true and
                        // every collected value is non-null.
                        if (hadNoValue && cond1.Count > 0 && !cond1.Any(tf => tf.FieldValue == null))
                            cond.AddRange(cond1);
                    }
                }
            return refreshQuery;
        }

        /// <summary>
        /// Pairs by index with mirroredExpressionOps. Longer operators come before their prefixes,
        /// so "&gt;=" is tried before "&gt;" and "not like" before "like".
        /// </summary>
        static readonly string[] expressionOps = new string[] {">=", "<=", "=>", "=<", "<>", ">", "<", "==", "=", "!=", "=!", "!<", "<!", "!>", ">!",
                                    "not between", "between", "not like", "like", "not glob", "glob", "not in", "is null", "is not", "is", "in"};
        /// <summary>
        /// Each entry has the same length as its partner, so cutting a trailing operator by the
        /// mirrored length removes exactly the original operator.
        /// </summary>
        static readonly string[] mirroredExpressionOps = new string[] {"<=", ">=", "<=", ">=", "<>", "<", ">", "==", "=", "!=", "!=", "!>", "!>", "!<", "!<",
                                    "not between", "between", "not like", "like", "not glob", "glob", "not in", "is null", "is not", "is", "in"};

        /// <summary>
        /// Splits a condition into an operator and an operand. The operator may lead, as in "&gt;=
        /// 5", or trail, as in "5 &lt;=". A trailing operator is mirrored through mirroredExpressionOps,
        /// so "5 &lt;=" becomes op "&gt;=" with value "5". List order matters: longer operators
        /// come first, so "&gt;=" is matched before "&gt;". Word operators must stand on a word
        /// boundary. A quoted value is unquoted and flagged as a string, and even empty quotes
        /// count as success. Otherwise success needs a non-empty value.
        /// </summary>
        internal static bool ParseExpression(string expr, out string op, out string value, out bool isstring)
        {
            string valuea = expr.Trim(Translate.TrimChars).Trim();
            op = value = string.Empty;
            isstring = false;
            for (int i = 0; i < expressionOps.Length; i++)
            {
                string v;
                if (Char.IsLetter(expressionOps[i][0]))
                {
                    // Word operators are matched on the lowercased text and must end, or start, at
                    // a word boundary. This keeps "in" from matching "inside".
                    if (new Regex(@"^" + expressionOps[i] + @"\b").IsMatch(valuea.ToLower()))
                    {
                        op = expressionOps[i];
                        v = valuea.Substring(expressionOps[i].Length);
                    }
                    else if (new Regex(@"\b" + expressionOps[i] + @"$").IsMatch(valuea.ToLower()))
                    {
                        op = mirroredExpressionOps[i];
                        v = valuea.Substring(0, valuea.Length - mirroredExpressionOps[i].Length);
                    }
                    else
                    {
                        continue;
                    }
                }
                else if (valuea.ToLower().StartsWith(expressionOps[i]))
                {
                    op = expressionOps[i];
                    v = valuea.Substring(expressionOps[i].Length);
                }
                else if (valuea.ToLower().EndsWith(expressionOps[i]))
                {
                    op = mirroredExpressionOps[i];
                    v = valuea.Substring(0, valuea.Length - mirroredExpressionOps[i].Length);
                }
                else
                {
                    continue;
                }
                value = v.Trim();
                if (value.StartsWith("'") && value.EndsWith("'"))
                {
                    value = value.Substring(1, value.Length - 2);   // remove quotes
                    isstring = true;
                    return true;
                }
                return !string.IsNullOrEmpty(value);
            }
            return false;
        }

        /// <summary>
        /// A shared static table of names whose values are computed when read. addRecordPosition
        /// adds and removes record-coordinate entries here at run time. "isonline" reports "1" or
        /// "0".
        /// </summary>
        public static Dictionary<string, Func<string>> SystemConstants { get; set; } = new Dictionary<string, Func<string>>()
        {
            {"language", () => Translate.LocaleShort},
            {"clientid", () => Connection.ActiveConnection?.Id},
            {"clientname", () => Connection.ActiveConnection?.Name},
            {"deviceid", () => DependencyService.Get<ISystemMethods>().DeviceId},
            {"lastsearchtext", () => App.INSTANCE.getLastSearchedText()},
            {"lastinputtype", () => App.INSTANCE.getLastInputType()},
            {"currentcommand", () => App.INSTANCE.CurrentCommand?.Name},
            {"isonline", () => WebServiceClient.IsConnected() ? "1" : "0"}
        };

        /// <summary>
        /// Only when the text mentions "gpsposition" (in any case) does this touch SystemConstants.
        /// It registers the record's latitude and longitude and returns true if a position exists.
        /// Otherwise it removes those two entries.
        /// </summary>
        internal static bool addRecordPosition(Record rec, string query)
        {
            if (query.ToLower().Contains("gpsposition"))
            {
                if (rec?.GeoPosition is Position pos)
                {
                    SystemConstants["RecordLatitude"] = () => rec?.GeoPosition?.Latitude.ToString();
                    SystemConstants["RecordLongitude"] = () => rec?.GeoPosition?.Longitude.ToString();
                    return true;
                }
                else
                {
                    SystemConstants.Remove("RecordLatitude");
                    SystemConstants.Remove("RecordLongitude");
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves columnName to a value, through variables first and then a field of rec. It then
        /// splits expression into operator and operand and asks SQLite whether "value op operand"
        /// holds. A missing field, a null value, an empty expression or no active connection gives
        /// false.
        /// </summary>
        internal static bool ValidateCondition(Record rec, string columnName, string expression
            , string condition, string entName, ConcurrentDictionary<string, TableField> localVars)
        {
            TableField f = null;
            Models.Position pos = null;
            // The device position is fetched only when a record position was registered, that is
            // when the text mentions gpsposition.
            if (addRecordPosition(rec, (columnName??string.Empty)+(expression??string.Empty)))
            {
                pos = DependencyService.Get<ISystemMethods>()?.GetPosition();
            }
            List<TableField> fields = new List<TableField>();
            string columnname = columnName;
            string where = string.Empty;
            TableField.ReplaceVariables(pos, ref columnname, null, localVars, fields, entName, string.Empty, TableField.Operations.QUERY, ref where, SystemConstants, App.getParamFromStartCommand);
            if (fields.Count > 0)
                f = fields[0];
            
            if (f == null && rec != null)
                f = rec.FindField(columnName);
            bool isDebug = App.IsServerDebugMode;
            if (!Connection.IsActiveAndValid)
            {
                Logger.AddMessageToLog("Can't validate condition with no active connections");
                return false;
            }

            if (f == null || f.FieldValue == null || string.IsNullOrEmpty(expression))
            {
                if (isDebug)
                {
                    string reason = f == null ? ("Field " + columnName + " not found") :
                                    f.FieldValue == null ? ("Value of " + columnName + " is null")
                                                        : "Expression of " + columnName + " is null";

                    App.INSTANCE.AddDebugMessage("Condition " + entName + "." + condition
                                + " - " + reason);
                }
                return false;

            }
            string op;
            string value;
            bool hasQuotes;
            if (!ParseExpression(expression, out op, out value, out hasQuotes))
            {
                App.INSTANCE.ShowError("An error was found - please check the expression for condition " + condition + " of " + entName + "." + columnName + ".", true);
                return false;
            }
            TableField.ReplaceVariables(pos, ref value, null, localVars, null, entName, string.Empty, TableField.Operations.QUERY, ref where, SystemConstants, App.getParamFromStartCommand);

            bool conditionHolds;
            string query;

            // A quoted operand is bound as a second parameter typed like the field. So "= 'abc'"
            // compares DisplayText with "abc".
            if (hasQuotes)  // value is string, we need to transpose the columnname
            {
                query =
                    "select 1 where ? " + op + " ?";
                if (isDebug)
                    App.INSTANCE.AddDebugMessage("Executing validation query:\n" + query + "\nParameters:\n" +
                                                f.ColumnName + ": " + f.DisplayText + "\nCondition Value: " + value + "\n");
                conditionHolds = Connection.ActiveConnection.ExecuteQuery(query, f.DisplayText, value, new ColType[] { f.Type, f.Type })?.Any() == true;
            }
            else
            {
                // An unquoted operand goes into the SQL text as written, so "> 5" runs "select 1
                // where ? > 5" with the field value bound.
                query =
                    "select 1 where ? " + op + " " + value;
                if (isDebug)
                    App.INSTANCE.AddDebugMessage("Executing validation query:\n" + query + "\nParameter:\n" +
                                            f.ColumnName + ": " + f.DisplayText + "\n");
                
                // On UWP, quoted literals left inside an unquoted operand are moved into
                // parameters by validateStringCondition.
                if(Device.RuntimePlatform == Device.UWP && value.Contains("'"))
                {
                    return validateStringCondition(query, f);
                }
                conditionHolds = Connection.ActiveConnection.ExecuteQuery(query, f.FieldValue, new ColType[] { f.Type })?.Any() == true;
            }
            if(isDebug)
                App.INSTANCE.AddDebugMessage("Return value: " + conditionHolds + "\n");
            return conditionHolds;
        }

        /// <summary>
        /// Replaces each single-quoted literal in the query with "?" and binds it as a string
        /// parameter after the field value. "select 1 where ? in ('a','b')" becomes "select 1 where
        /// ? in (?,?)" with values [field, "a", "b"]. The regex allows backslash-escaped characters
        /// inside quotes.
        /// </summary>
        private static bool validateStringCondition(string query, TableField field)
        {
            Regex quoteRegex = new Regex(@"'[^'\\]*(?:\\.[^'\\]*)*'");
            string q = string.Empty;
            int startIndex = 0;
            int valueIndex = 0;
            var valueFields = new List<Field>();
            valueFields.Add(new Field(new Column() {Name = "valuea", Type = ColType.STRING}) { Value = field.FieldValue});
            foreach(Match match in quoteRegex.Matches(query))
            {
                q += query.Substring(startIndex,match.Index - startIndex) + "?";
                startIndex = match.Index + match.Length;
                valueFields.Add(new Field(new Column() {Name = "value" + valueIndex , Type = ColType.STRING}) { Value = match.Value.Substring(1, match.Value.Length-2)});
                valueIndex++;
            }
            q += query.Substring(startIndex, query.Length - startIndex);
            var result = Connection.ActiveConnection.ExecuteQuery(q, valueFields, new ColType[]{ColType.INT});
            if (result == null)
                return false;
            return result.Any();
        }

        /// <summary>
        /// After a sync, a record saved under a temporary key adopts its real key. The server's
        /// INCOMING change for the PK column whose OrigValue equals the temporary key supplies that
        /// key as its Value. Returns true only when the key was replaced.
        /// </summary>
        public bool RefreshPK(List<Change> from_server)
        {
            if (from_server != null)
            {
                if (PK?.DBValue?.ToString()?.StartsWith("\u2000New\u2001") == true)   // generated new record and saved changes
                {
                    Change cnew = from_server.FirstOrDefault(cc => cc.Status == Status.INCOMING && cc.TableName == TableName && cc.ColumnName == PK.ColumnName
                                                                        && cc.OrigValue != null && cc.OrigValue.Equals(PK.DBValue.ToString()));
                    if (cnew != null) // refresh key value of record
                    {
                        PK.Value = cnew.Value;
                        PK.PendingValue = null;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void UpdateSearchText()
        {
        }

        /// <summary>
        /// Defaults to Description, which is empty in this base type.
        /// </summary>
        public virtual string MapDescription => Description;

        public virtual string Description => String.Empty;

        /// <summary>
        /// Requires a position strictly inside ±90 latitude and ±180 longitude, with a latitude
        /// other than 0. Positions that GeoPosition zeroed for being out of range therefore count
        /// as invalid.
        /// </summary>
        public bool GeoPositionIsValid()
        {
            return GeoPosition!=null && GeoPosition.HasValue &&is_Geo_outRange(GeoPosition.Value.Latitude,GeoPosition.Value.Longitude);
        }
        private bool is_Geo_outRange(double lati, double logi)
        {
            return (lati >-90 && lati<90 && logi>-180 && logi<180 && lati != 0);
        }
        /// <summary>
        /// Built from the Longitude and Latitude fields on first access and cached until Refresh
        /// clears it. If either field is missing or empty, the result stays null.
        /// </summary>
        public Position? GeoPosition
        {
            get
            {
                if (geoPosition == null || !geoPosition.HasValue)
                {
                    try
                    {
                        var fLongitude = this.FindField("Longitude");
                        var fLatitude = this.FindField("Latitude");
                        if (fLongitude != null && fLatitude != null && !fLongitude.IsEmpty && !fLatitude.IsEmpty)
                        {
                            // DOUBLE fields are used directly. Only when both fields are STRING
                            // are the values parsed. Mixed types leave the non-DOUBLE coordinate
                            // at 0.
                            double lati = fLatitude.Type == ColType.DOUBLE ? (double)fLatitude.FieldValue : 0;
                            double logi = fLongitude.Type == ColType.DOUBLE ? (double)fLongitude.FieldValue : 0;
                            if (fLatitude.Type == ColType.STRING && fLongitude.Type == ColType.STRING)
                            {
                                double.TryParse(fLatitude.FieldValue as string, out lati);
                                double.TryParse(fLongitude.FieldValue as string, out logi);
                            }
                            // An out-of-range latitude or longitude zeroes both coordinates. A
                            // failed cast falls back to (0,0) in the catch block below.
                            if (lati > 90 || lati < -90 || logi > 180 || logi < -180)
                                lati = logi = 0;
                            geoPosition = new Position(lati, logi);
                        }
                    }
                    catch (Exception)
                    {
                        geoPosition = new Position(0, 0);
                    }
                }
                return geoPosition;
            }
        }

        /// <summary>
        /// The GeoPosition cache; null means the position must be computed again.
        /// </summary>
        protected Position? geoPosition = null;
    }
}
