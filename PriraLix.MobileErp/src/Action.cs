/*
 * Runs a named server action for a record and turns the reply into follow-up UI: an input page
 * before the call, then a report to open or mail, a signature page, a card payment or a next
 * command. The main constructor reads the action's title, input command, next command and flags
 * from the local Actions table and builds an ActionRequest. Present gathers input fields, logs the
 * call through Connection.RecordActionStart and RecordActionEndClient, sends it with
 * WebServiceClient.ExecuteAction and hands the ServerMessage to ProcessResult. When a signature
 * template exists, the next command is an offline signature, or an online signature cannot reach
 * the server, Present builds a local PDF and HTML summary of the record and its child lists
 * instead. The fields rec, request, signatureTemplateName, isOfflineSignature and
 * sendToMailAddress carry state between these steps.
 */
#define isdbg
#define isniku

using Newtonsoft.Json;

using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public partial class Action : Entity
    {
        /// <summary>
        /// The record the action runs for; null for list-level triggers and for the title-only
        /// constructor. The main constructor replaces it with the parent record when a PDF
        /// attachment is being signed.
        /// </summary>
        internal Record rec;
        /// <summary>
        /// Built by every constructor except the main one when the action row is missing. In that
        /// case it stays null, which ChartAction checks and which makes Present hide the loading
        /// popup and return without calling the server.
        /// </summary>
        protected ActionRequest request;

        /// <summary>
        /// Static, so one flag covers all instances: when set, the next Present that reaches the
        /// end of the server path clears it and restarts the app after the result has been
        /// processed.
        /// </summary>
        internal static bool RebuildAfterActionFinished { get; set; }

        /// <summary>
        /// Set only when the record is a PDF attachment with a parent and the next command is a
        /// signature command. The request then targets the parent record, while the attachment's
        /// URL supplies the document to sign.
        /// </summary>
        public Record AttachmentSignRecord { get; internal set; }

        /// <summary>
        /// Cleared in Present when the input page has hasActivate, which stops the input record
        /// from being written through SaveChanges. The input values are still read into the
        /// request.
        /// </summary>
        protected virtual bool SaveInput { get; private set; } = true;

        public string InputCmdName { get; set; }
        public string NextCmd { get; set; }
        public int Order { get; set; }

        private const string htmlStartCode = "<!DOCTYPE html><html><head><meta charset='utf-8' name='viewport' content='width=device-width, initial-scale=0.01'><style>table {font-family: arial, sans-serif;border-collapse: collapse;width: 100%;}td, th {border: 1px solid #000000;padding: 8px;} th {background-color: #E0F8FF;} tr:nth-child(odd) {background-color: #F0F8FF;}</style>";
        /// <summary>
        /// Injected into the head by createHtmlContent. setViewPort divides the screen width by the
        /// body's right edge plus 20 and clamps the result to 0.6..1. For example, a 360 wide
        /// screen and a 580 wide body at x 0 give 360 / 600 = 0.6. The scale is applied one second
        /// after load.
        /// </summary>
        const string htmlscript = "<script> function setViewPort() { var vp = document.querySelector('meta[name = viewport]'); if (typeof(vp) != 'undefined' && vp != null) { var scale = 1.0 * screen.width / (20 + document.body.getBoundingClientRect().width + document.body.getBoundingClientRect().x); if (scale > 1) scale = 1; else if (scale < 0.6) scale = 0.6; setTimeout(function() { vp.setAttribute('content', 'width=device-width, initial-scale=' + scale + ', user-scalable=yes'); }, 1000); } } </script></head>";

        const string htmlEndCode = "</body></html>";

        /// <summary>
        /// Names of command items read through GetItemExpr in openSignaturePage to place and size
        /// the signature. They give the X and Y position, the border, whether only the last page is
        /// signed, the size percentage and whether the pad sits at the bottom.
        /// </summary>
        internal const string signatureX = "SignatureX";
        internal const string signatureY = "SignatureY";
        internal const string signatureBorder = "SignatureBorder";
        internal const string signatureLastPage = "SignatureLastPage";
        internal const string signatureSize = "SignatureSize";
        internal const string signaturePadBottom = "SignaturePadBottom";

        /// <summary>
        /// Trigger constructor for a record. It skips the Actions table lookup, so the title is
        /// fixed, the request is report-only and has no parameter. Table and key come from r when
        /// present; a record without a PK gives a null key rather than an empty one.
        /// </summary>
        public Action(Record r, string trigger)
        {
            Title = "Run External Trigger";
            // Empty strings make the later IsNullOrEmpty checks in Present and ProcessResult skip
            // both the input page and the next command.
            NextCmd = SearchTable = InputCmdName = string.Empty;
            ReportOnly = true;
            HasParameter = false;
            request = new ActionRequest
            {
                TableName = (r != null && r.TableName != null) ? r.TableName : string.Empty,
                ActionName = trigger,
                PrimaryKey = (r != null) ? r.PK?.ToString() : string.Empty,
                ReportOnly = ReportOnly,
                HasParameter = HasParameter,
                SearchTable = SearchTable
            };
            rec = r;
        }

        /// <summary>
        /// List-level trigger with no record. The key is empty and the lookup table is carried to
        /// the server as SearchTable.
        /// </summary>
        public Action(bool listtrigger, string tablename, string trigger, string lookuptable)
        {
            Title = "Run External Trigger";
            NextCmd = SearchTable = InputCmdName = string.Empty;
            ReportOnly = true;
            HasParameter = false;
            request = new ActionRequest
            {
                TableName = tablename,
                ActionName = trigger,
                PrimaryKey = string.Empty,
                ReportOnly = ReportOnly,
                HasParameter = HasParameter,
                SearchTable = lookuptable
            };
            rec = null;
        }

        /// <summary>
        /// ReportOnly is copied into the request when the request is built, so it must be changed
        /// through SetReportOnly afterwards to keep both values equal.
        /// </summary>
        public bool ReportOnly { get; set; }
        /// <summary>
        /// Set only by the title constructor. It makes Present return the first input value
        /// straight after the input page, without contacting the server.
        /// </summary>
        bool SyncReport { get; set; }
        public bool HasParameter { get; set; }
        public bool NonExistingAction { get; private set; }

        string SearchTable { get; set; }

        /// <summary>
        /// Read in ProcessResult: when it is an UpdateOrganization command and no mail address was
        /// captured, the result document is not opened.
        /// </summary>
        internal Command signatureEditPageCmd { get; set; }

        /// <summary>
        /// Loads the action definition by name. The title comes from the translation for the
        /// current short locale and falls back to Actions.ActionTitle. The query yields six columns
        /// in a fixed order: title, input command, next command, report-only, has-parameter and
        /// search table.
        /// </summary>
        public Action(string name, Record r, bool showerror = true, System.Collections.Concurrent.ConcurrentDictionary<string, TableField> localvars = null) : base(EntityType.Action, name, string.Empty, localvars)
        {
            List<object> par = null;
            // On schemas without these columns the select list substitutes constants 0, 1 and '',
            // so the positional reads below still find six values. Without ReportOnly, for
            // example, the action becomes non-report with a parameter.
            bool hasReportActionColumn = BaseTable.TableHasColumnName("Actions", "ReportOnly");
            bool hasSearchTableColumn = BaseTable.TableHasColumnName("Actions", "SearchTable");
            var ret = Connection.ActiveConnection.ExecuteQuery("select coalesce(Translations.Title, Actions.ActionTitle), Actions.InputCmdName, Actions.NextCmd, " +
                (hasReportActionColumn ? "Actions.ReportOnly, Actions.HasParameter " : "0, 1 ") +
                (hasSearchTableColumn ? ", Actions.SearchTable " : ", '' ") +
                @" from Actions left outer join Translations on (Translations.EntityName = Actions.ActionName and Translations.ColumnName = '' and Translations.Language = ?)
                          where Actions.ActionName = ?",
                                                                 Translate.LocaleShort, Name, typeof(string), typeof(string), typeof(string), typeof(bool), typeof(bool), typeof(string));
            // Only the first row is used. A missing row marks the action as non-existing,
            // optionally shows an error and returns before rec and request are set.
            par = ret?.FirstOrDefault();
            if (par == null || par.Count == 0)
            {
                NonExistingAction = true;
                if (showerror)
                {
                    App.INSTANCE.ShowError("Action " + Name + " does not exist", true, "message_title");
                }
                return;
            }
            // The i++ reads must follow the select list order exactly; the casts assume the column
            // types passed to ExecuteQuery.
            int i = 0;
            Title = (string)par[i++];
            InputCmdName = (string)par[i++];
            NextCmd = (string)par[i++];
            ReportOnly = (bool)par[i++];
            HasParameter = (bool)par[i++];
            SearchTable = (string)par[i++];
            rec = r;
            // Signing a PDF attachment: the attachment is kept for its URL, while the action and
            // its request are pointed at the parent record.
            if (rec != null && rec.ParentRecord != null && isPdfAttachment(rec) && Command.nextCmdIsSignatureCommand(this))
            {
                AttachmentSignRecord = rec;
                rec = rec.ParentRecord;
            }
            request = new ActionRequest
            {
                TableName = (rec != null && rec.TableName != null) ? rec.TableName : string.Empty,
                ActionName = Name,
                PrimaryKey = (rec != null) ? rec.PK?.ToString() : string.Empty,
                ReportOnly = ReportOnly,
                HasParameter = HasParameter,
                SearchTable = SearchTable
            };
        }

        /// <summary>
        /// True only when the record belongs to an attachment list, or is a page record with a file
        /// description field, and its URL field ends in ".pdf". For example, an attachment list row
        /// with ".../a.pdf" gives true, while ".docx" or an empty URL gives false.
        /// </summary>
        private bool isPdfAttachment(Record r)
        {
            if (r == null)
                return false;

            var url = r?.UrlField?.ValueToString(r.UrlField);
            string ext = WebServiceClient.getUriExtension(url);

            ListRecord listRec = r as ListRecord;

            if ((listRec == null || !isAttachmentList(listRec.ParentList)) &&
                (!(r is PageRecord) || r.Fields?.Any(f => f.IsFileDesc) != true))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(url) && ext.Equals(".pdf"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the property and the already built request together, since the request took its
        /// own copy at construction.
        /// </summary>
        public void SetReportOnly(bool reponly)
        {
            request.ReportOnly = ReportOnly = reponly;
        }

        /// <summary>
        /// Chooses between a local signature document and a server call. Before the call it may
        /// show an input page and collect fields. Returns null when the user cancels input, a
        /// catalog fill fails or the server is unreachable without an online signature; otherwise
        /// returns ReturnValue, or the first input value in SyncReport mode.
        /// </summary>
        public override async Task<object> Present()
        {
            bool useSignatureTemplate = false;
            bool isOnlineSignShown = false;
            bool isOfflineSignCommand = false;
            Command signCmd = null;

            // The next command is resolved first because a following signature command decides
            // whether a template or a local document replaces the server call. New records never
            // get a template; existing ones are looked up by table, key and attachment key.
            if (string.IsNullOrEmpty(NextCmd) == false)
            {
                Command cmd = new Command(NextCmd, true, rec, LocalVars);
                signCmd = cmd;

                isOnlineSignShown = cmd?.CmdType.IsOnlineSignature() == true;
                isOfflineSignCommand = cmd?.CmdType.IsOfflineSignature() == true;

                if (isOnlineSignShown || isOfflineSignCommand)
                {
                    signatureTemplateName = rec?.IsNewRecord == true ? null : Templates.TemplatePath(rec?.TableName, rec?.PK?.DBValue as string, AttachmentSignRecord?.PK?.DBValue as string);
                    if (!string.IsNullOrEmpty(signatureTemplateName))
                    {
                        useSignatureTemplate = true;
                    }
                }
            }


            // The item order and font size are needed only to lay out local signature documents,
            // so they are computed just for signature commands.
            List<string> itemsOrder = (isOnlineSignShown || isOfflineSignCommand) ? getSignItems(signCmd) : null;
            int fontSize = (isOnlineSignShown || isOfflineSignCommand) ? getOfflineSignatureFontSize(signCmd) : 0;

            // A template or an offline signature command goes straight to the local document and
            // skips input fields and the server entirely.
            if (useSignatureTemplate || isOfflineSignCommand)
            {
                await showOfflineSignature(fontSize, itemsOrder);
            }
            else
            {
                // When this returns true, the server is not called. An online signature falls back
                // to the local document; any other action returns null.
                if (await WebServiceClient.ErrorIfNotConnected(true))
                {
                    if (isOnlineSignShown)
                    {
                        await showOfflineSignature(fontSize, itemsOrder);
                        return ReturnValue;
                    }
                    return null;
                }

                PageRecord pageRecord = null;
                // Read before any input page is shown. It is sent later as the "LastSearchText"
                // input field.
                string title = App.INSTANCE.getLastSearchedText();
                // Input fields come from one of three sources: a catalog fill record whose table
                // matches the input page, the action's own record when its table matches the page,
                // or the page itself shown to the user as a text page.
                if (string.IsNullOrEmpty(InputCmdName) == false)
                {
                    bool truncate = false;
                    Command cmd = new Command(InputCmdName, true, rec, LocalVars);
                    Page p = cmd.CreateNewEntity(rec, 1) as Page;

                    ListRecord list = rec as ListRecord;
                    if (list != null && list?.CatalogFillRecord != null && p?.TableName != null && p.TableName.Equals(list?.CatalogFillRecord?.TableName))
                    {
                        List<ActionInputField> fields = null;
                        var maxposRecord = list.CatalogFillRecord;
                        // A catalog record with no ActionParamValue on any field is first filled
                        // from the list's fill page into a fresh PageRecord. isConstructing
                        // brackets that fill, and a failed fill aborts the action with null.
                        if (NeedsFilling(list.CatalogFillRecord))
                        {
                            list.isConstructing = true;
                            var maxpos = list.Parent?.FillPage;
                            maxposRecord = new PageRecord(maxpos, list);

                            bool ret = list.Parent?.FillPage != null && await list.Parent.FillPage.FillCatalogRecord(rec, maxposRecord);

                            list.isConstructing = false;
                            if (!ret)
                            {
                                return null;
                            }
                        }
                        fields = getInputFields(maxposRecord)?.ToList();

                        // Parent fields whose names the record already supplies are dropped, so
                        // the record's own value wins. For example, with Qty on both, the request
                        // keeps the record's Qty plus ParentRecord.Qty.
                        if (list.CatalogFillRecord?.ParentRecord != null)
                        {
                            var parfields = addParentFields(list.CatalogFillRecord.ParentRecord)?.ToList();
                            if (parfields != null && fields != null)
                            {
                                parfields = parfields.Where(f => !fields.Any(ff => ff.Name?.Equals(f.Name) == true))?.ToList();
                                fields = fields.Union(parfields)?.ToList();
                            }
                        }
                        if (request != null)
                        {
                            request.InputFields = fields?.ToList();
                        }
                    }
                    else if (p?.TableName != null && rec != null && p.TableName.Equals(rec.TableName))
                    {
                        // The record already matches the input page's table, so its values are
                        // sent as they are and no page is shown.
                        var fields = getInputFields(rec, p)?.ToList();

                        if (rec?.ParentRecord != null)
                        {
                            var parfields = addParentFields(rec.ParentRecord)?.ToList();
                            if (parfields != null)
                            {
                                if (fields != null)
                                {
                                    parfields = parfields.Where(f => !fields.Any(ff => ff.Name?.Equals(f.Name) == true))?.ToList();
                                }
                                fields = fields != null ? fields.Union(parfields)?.ToList() : parfields?.ToList();
                            }
                        }

                        if (request != null)
                        {
                            request.InputFields = fields?.ToList();
                        }
                    }
                    else if (p != null)
                    {
                        // The page view model hands a text page's record back to the awaiting
                        // caller and leaves navigation to it, as this input page needs.
                        p.PageType = PageType.Text;
                        p.HasReturnTask = true;
                        // The input record is keyed by the action's name, so each action keeps its
                        // own saved input row.
                        if (p.Rec?.PK != null)
                        {
                            p.Rec.PK.Value = Name;
                        }
                        p.Title = Title;
                        inputPage = p;

                        // The page is shown only when it has a visible field or is an
                        // UpdateOrganization command. Otherwise only the mail address is captured
                        // from its record.
                        if (p.Rec?.PageFields?.Any(f => f != null && f.ToShow) == true || p.MyCmdType == CommandType.UpdateOrganization)
                        {
                            if (p.MyCmdType != CommandType.UpdateOrganization)
                            {
                                // truncate becomes true when a stored input row was found and
                                // loaded; it is later passed to SaveChanges.
                                truncate = fillInputRecord(p.Rec);
                            }
                            else if (rec?.PK != null)
                            {
                                // look if record exists
                                string sql = $"select {rec.PK.ColumnName} from {rec.TableName} where {rec.PK.ColumnName} = ?;";
                                // For UpdateOrganization, truncate tells whether the current
                                // record already exists in its table.
                                truncate = Connection.ActiveConnection?.ExecuteQuery(sql, new object[] { rec.PK, rec.PK.Type })?.Any() == true;
                            }
                            else
                            {
                                truncate = false;
                            }
                            if (p.hasActivate)
                                SaveInput = false;

                            // A null result means the user left the page without confirming.
                            pageRecord = await p.Present() as PageRecord;

                            if (pageRecord == null)
                            {
                                // The input page is popped only while it is still on top: the phone's back
                                // key and Home have already left it.
                                if (p.MyCmdType != CommandType.UpdateOrganization && App.INSTANCE.MainPage.Navigation.NavigationStack.LastOrDefault()?.BindingContext is PageViewModel pvm && pvm.myPage == p)
                                {
                                    await App.INSTANCE.NavigateBack();
                                }
                                return null;
                            }

                            if (request != null)
                            {
                                // Replaces any earlier InputFields with visible fields that have a
                                // pending value, plus any field with a non-empty ActionParamValue.
                                // Each is sent as column name and parameter value.
                                request.InputFields = pageRecord.PageFields?.Where(f => f != null && (f.ToShow && f.PendingValue != null || !string.IsNullOrEmpty(f.ActionParamValue)))
                                    .Select(f => new ActionInputField { Name = f.ColumnName, Value = f.ActionParamValue }).ToList();
                            }

                            if (SyncReport)
                            {
                                return request?.InputFields?.Count > 0 ? request.InputFields[0].Value : null;
                            }

                            // The key's value is cleared and the action name set as its pending
                            // value, so the saved row carries the action name as its key.
                            Field pk1 = pageRecord.PK;
                            if (pk1 != null)
                            {
                                pk1.Value = null;
                                pk1.PendingValue = Name;
                            }

                            if (SaveInput)
                            {
                                pageRecord.SaveChanges(false, true, truncate);
                            }
                            SaveInputValues(pageRecord);
                            // UpdateOrganization pages are not navigated back from here.
                            if (p.MyCmdType != CommandType.UpdateOrganization)
                            {
                                await App.INSTANCE.NavigateBack();
                            }
                        }
                        else
                        {
                            SaveInputValues(p.Rec);
                        }

                        p = null;
                    }
                }

                // The search text is appended after any input fields, creating the list when no
                // input was gathered.
                if (!string.IsNullOrEmpty(title) && request != null)
                {
                    if (request.InputFields == null)
                    {
                        request.InputFields = new List<ActionInputField>();
                    }
                    request.InputFields.Add(new ActionInputField() { Name = "LastSearchText", Value = title });
                }
                addIdColumnToInputFields();
                // From here the loading popup is visible; every exit below hides it, directly or
                // through ProcessResult.
                PopupMenu.ShowLoading(Title + "...");
                ServerMessage msg = null;
                Exception ex = null;
                int rowid = 0;

                try
                {
                    if (request != null)
                    {
                        // Signing an attachment in report-only mode needs no server document: a
                        // local message with the attachment's display text and ReturnValue 1 sends
                        // ProcessResult down the document path.
                        if (AttachmentSignRecord != null && ReportOnly && Command.nextCmdIsSignatureCommand(this))
                        {
                            rowid = Connection.RecordActionStart(request, getInputString(request, pageRecord));
                            msg = new ServerMessage { Message = AttachmentSignRecord.UrlField.DisplayText + "\n", ReturnValue = 1 };
                        }
                        else
                        {
                            // When the parent command marks an offline document, or an offline PDF
                            // while no connection is available, an unsigned local PDF is built and
                            // opened directly, and the server is not called.
                            Command cmd = new Command(ParentCommandName, true, rec, null);
                            if (cmd != null && cmd.CheckIsOfflineDocument())
                            {
                                string res1 = await createPdfOfflineSign(fontSize, itemsOrder, false);
                                await App.INSTANCE.OpenUri(res1, Title);
                                PopupMenu.HideLoading();
                                return ReturnValue;
                            }
                            else if (DependencyService.Get<ISystemMethods>().ConnectionAvaliable == false && cmd?.CheckIsOflinePdf() == true)
                            {
                                string res1 = await createPdfOfflineSign(fontSize, itemsOrder, false);
                                await App.INSTANCE.OpenUri(res1, Title);
                                PopupMenu.HideLoading();
                                return ReturnValue;
                            }
                            else
                            {
                                // A new record with errors in a non-report action has its related
                                // changes reset before the request is sent.
                                if (rec?.HasError == true && !ReportOnly && rec.IsNewRecord)
                                {
                                    rec.ResetAllRelatedChanges(true);
                                }

                                // The returned row id links this start entry with
                                // RecordActionEndClient below, and it is also passed to
                                // ExecuteAction.
                                rowid = Connection.RecordActionStart(request, getInputString(request, pageRecord));

                                // The third argument is true whenever any next command exists, not
                                // only a signature command.
                                msg = await WebServiceClient.INSTANCE.ExecuteAction(request, ReportOnly, signCmd != null, false, rowid);

                                if (AttachmentSignRecord != null && msg?.Message != null && Command.nextCmdIsSignatureCommand(this))
                                {
                                    msg.Message = replaceUrlsForAttachment(msg.Message);
                                }
                            }
                        }
                    }
                    else
                    {
                        PopupMenu.HideLoading();
                        return ReturnValue;
                    }
                }
                catch (Exception e)
                {
                    // The exception is kept rather than thrown, so the end of the action is still
                    // recorded and the popup is hidden before the error is shown.
                    ex = e;
                }

                Connection.RecordActionEndClient(rowid, ex?.Message);

                if (ex != null)
                {
                    PopupMenu.HideLoading();
                    Logger.AddErrorToLog(ex);
                    if (App.INSTANCE != null)
                    {
                        await App.INSTANCE?.ShowExceptionAndWait(ex, true);
                    }
                    else
                    {
                        Logger.AddMessageToLog("App.INSTANCE is null!!");
                    }

                    // An online signature that failed on the server still falls back to the local
                    // document.
                    if (isOnlineSignShown)
                    {
                        // in case of exception, show the signature page
                        await showOfflineSignature(fontSize, itemsOrder);
                    }
                }
                else
                {
                    await ProcessResult(msg);
                }

                if (RebuildAfterActionFinished)
                {
                    RebuildAfterActionFinished = false;
                    await App.Restart();
                }
            }
            return ReturnValue;
        }

        /// <summary>
        /// Appends the record's id column as "_IDCOLUMN_", using the first table column flagged
        /// IsId and the record field of the same name. It does nothing when the request, record, id
        /// column or field is missing; a null field value is sent as null.
        /// </summary>
        private void addIdColumnToInputFields()
        {
            if (request == null || rec == null)
                return;

            Column idcol = rec.Table?.Columns?.FirstOrDefault(c => c != null && c.IsId);
            if (idcol == null)
                return;

            var field = rec.Fields?.FirstOrDefault(f => f != null && f.ColumnName?.Equals(idcol?.Name) == true);
            if (field == null)
                return;

            if (request.InputFields == null)
            {
                request.InputFields = new List<ActionInputField>();
            }
            request.InputFields.Add(new ActionInputField() { Name = "_IDCOLUMN_", Value = field.Value?.ToString() });
        }

        /// <summary>
        /// Default point size for local signature documents. createHtmlContent treats exactly 8 as
        /// "use h3/h4 headings".
        /// </summary>
        internal const int offlineSignFontSize = 8;
        internal const string fontSizeCommandItem = "FontSize";

        /// <summary>
        /// Reads the "FontSize" item of a signature command and evaluates it against rec. For
        /// example, an expression giving 12 yields 12; 0, a negative value or a non-signature
        /// command keeps 8.
        /// </summary>
        private int getOfflineSignatureFontSize(Command cmd)
        {
            int fontSize = offlineSignFontSize;
            if (cmd != null)
            {
                CommandItem fontCmd = cmd.CmdType.IsSignature() ? cmd.Items.FirstOrDefault(c => fontSizeCommandItem.Equals(c.ToCol)) : null;
                int size;
                if (fontCmd != null && (size = Command.parseIntExpr(fontCmd, rec)) > 0)
                {
                    fontSize = size;
                }
            }
            return fontSize;
        }

        /// <summary>
        /// Returns the target column names of all items except FontSize, sorted by each item's
        /// evaluated order. Orders of zero or less sort as 99. For example, A=2, B=0, C=1 gives C,
        /// A, B; OrderBy is stable, so ties keep command order.
        /// </summary>
        private List<string> getSignItems(Command cmd)
        {
            return cmd?.Items?.Where(c => !string.IsNullOrEmpty(c.ToCol) && !fontSizeCommandItem.Equals(c.ToCol))
                .OrderBy(c =>
                {
                    int order;
                    if ((order = Command.parseIntExpr(c, rec)) <= 0)
                        return 99;
                    return order;
                })
                .Select(c => c.ToCol)
                .ToList();
        }

        /// <summary>
        /// When the server returns a PDF line and a non-empty HTML line, the PDF is swapped for the
        /// attachment's URL and the HTML line is emptied. For example, "srv.pdf\nsrv.html" becomes
        /// "attach.pdf\n"; a shorter message is returned unchanged.
        /// </summary>
        private string replaceUrlsForAttachment(string msg)
        {
            string[] res = msg?.Split('\n');
            if (res != null && res.Length > 1 && AttachmentSignRecord != null)
            {
                if (!string.IsNullOrEmpty(res[1]))
                {
                    res[0] = AttachmentSignRecord.UrlField.ValueToString(AttachmentSignRecord.UrlField);
                    res[1] = string.Empty;
                    return string.Join("\n", res);
                }
            }
            return msg;
        }

        /// <summary>
        /// Set by createPdfOfflineSign and handed to the signature page as IsOffLine. The template
        /// name is set in Present and also decides HasTemplates there.
        /// </summary>
        bool isOfflineSignature = false;
        string signatureTemplateName = null;

        /// <summary>
        /// Wraps the local file names in a ServerMessage with ReturnValue 1, so ProcessResult
        /// treats them like a document returned by the server.
        /// </summary>
        private async Task showOfflineSignature(int fontSize, List<string> itemsOrder = null)
        {
            string res1 = await createPdfOfflineSign(fontSize, itemsOrder);
            await ProcessResult(new ServerMessage { Message = res1, ReturnValue = 1 });
        }


        /// <summary>
        /// With a template, the result is its path twice, as PDF and HTML line. Otherwise a temp
        /// PDF is written, and for signatures an HTML file too. The result is "pdf\nhtml", or just
        /// the PDF path when signature is false.
        /// </summary>
        private async Task<string> createPdfOfflineSign(int fontSize, List<string> itemsOrder = null, bool signature = true)
        {
            isOfflineSignature = signature;

            if (signature && !string.IsNullOrEmpty(signatureTemplateName))
                return signatureTemplateName + "\n" + signatureTemplateName;

            var fileManagement = DependencyService.Get<IFileManagement>();
            string htmlFilename = null;
            string pdfName = fileManagement.TempFileName() + ".pdf";

            string str = await createSignatureContent(fontSize, pdfName, itemsOrder);

            htmlFilename = signature ? DependencyService.Get<IFileManagement>().CreateFileWithContent(".html", str) : string.Empty;

            var res1 = pdfName;
            if (signature)
                res1 = res1 + "\n" + htmlFilename;
            return res1;
        }

        /// <summary>
        /// Finds the list that describes the record: its own parent list, the list of a page's
        /// reference record, or a list whose visible command opens this page. It then writes the
        /// PDF and returns the HTML. An empty string is returned when no list is found.
        /// </summary>
        private async Task<string> createSignatureContent(int fontSize, string pdfName, List<string> itemsOrder = null)
        {
            var list = rec is ListRecord ? rec as ListRecord :
                (rec is PageRecord ? (rec as PageRecord)?.ReferenceRecord as ListRecord : null);

            RecordList recList = null;

            string title = rec?.Description;
            CommandLinkType? cmdLinkType = CommandLinkType.List;

            if (list != null)
            {
                recList = list.Parent;
            }
            else
            {
                var page = rec as PageRecord;
                if (page != null)
                {
                    // CmdTypeOrder puts List links before other link types. The first row wins
                    // after sorting by that, then by command order and list name.
                    var ret = Connection.ActiveConnection?.ExecuteQuery(@"select Lists.ListName, EntityCommands.LinkType, 
                            (case when EntityCommands.LinkType = ? then 1 else 2 end) as CmdTypeOrder
                            from Lists 
                            inner join EntityCommands on (EntityCommands.EntityName = Lists.ListName and EntityCommands.ToShow = 1)
                            inner join Commands on(Commands.CommandName = EntityCommands.CommandName)
                            where Commands.TargetEntityName = ? order by CmdTypeOrder, EntityCommands.""Order"", Lists.ListName;",
                        (int)CommandLinkType.List, page.Page?.Name, typeof(string), typeof(int), typeof(int));
                    List<object> par = ret?.FirstOrDefault();
                    if (par == null)
                    {
                        recList = null;
                    }
                    else
                    {
                        var first = par?.FirstOrDefault();
                        string listName = first as string;
                        // The link type is taken only when the list name has more than one
                        // character; otherwise List is kept.
                        if (listName != null && listName.Count() > 1)
                        {
                            var obj = par[1];
                            if (obj is int)
                            {
                                int val = (int)obj;
                                cmdLinkType = (CommandLinkType)val;
                            }
                        }
                        RecordList rl = string.IsNullOrEmpty(listName) ? null : new RecordList(listName);
                        recList = rl;
                    }
                }
            }

            if (recList == null)
            {
                Logger.AddMessageToLog("Couldn't create offline signature. RecordList is null");
                return string.Empty;
            }

            // Awaited before the list's commands are read here and in LoopOverChildren.
            await recList.listActivateQuery(false);

            // For a list record, the title is taken from the page its matching command would open.
            if (rec is ListRecord)
            {
                var listcmd = recList.OriginalCommands?.FirstOrDefault(c => c != null && c.LinkType == cmdLinkType && c.IsValidForRecord(rec));
                Page page = listcmd?.CreateNewEntity(rec, 0) as Page;
                if (page != null)
                {
                    title = page.Rec?.Description;
                }
            }

            // Both outputs come from the same fields and child lists: the PDF is written to
            // pdfName and the HTML is returned as a string.
            await createPDFContent(fontSize, pdfName, title, list?.ListFields, (rec as PageRecord)?.PageFields, recList, itemsOrder);
            return await createHtmlContent(fontSize, title, list?.ListFields, (rec as PageRecord)?.PageFields, recList, itemsOrder);
        }

        /// <summary>
        /// A list counts as attachments when it has both a file description column and a URL
        /// column.
        /// </summary>
        internal static bool isAttachmentList(RecordList recordList)
        {
            if (recordList != null)
            {
                if ((recordList.Columns?.Any(c => c.IsFileDesc) == true) && (recordList?.Columns?.Any(c => c.IsUrl) == true))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Chat lists are recognised by "pushmsg" anywhere in the table name, ignoring case.
        /// </summary>
        private bool isChatList(RecordList recordList)
        {
            if (recordList == null)
                return false;

            return recordList.TableName?.ToLower()?.Contains("pushmsg") == true;
        }

        /// <summary>
        /// Font sizes outside 1..100 fall back to 8. The title font is 1.5 times the size and the
        /// margin is the mean of both; for example, 8 gives a 12 point title and a 10 point margin.
        /// Errors are logged and swallowed, so the file may be missing.
        /// </summary>
        private async Task createPDFContent(int fontSize, string filename, string title, List<ListField> listFields, List<PageField> pageFields, RecordList recList, List<string> itemsOrder = null)
        {
            try
            {
                if (fontSize <= 0 || fontSize > 100)
                    fontSize = offlineSignFontSize;

                using (var pdfContent = new Syncfusion.Pdf.PdfDocument())
                {
                    var page = pdfContent.Pages.Add();
                    Syncfusion.Pdf.Graphics.PdfStringFormat format = new Syncfusion.Pdf.Graphics.PdfStringFormat(Translate.RTL ? Syncfusion.Pdf.Graphics.PdfTextAlignment.Right : Syncfusion.Pdf.Graphics.PdfTextAlignment.Left);
                    format.WordWrap = Syncfusion.Pdf.Graphics.PdfWordWrapType.WordOnly;
                    format.LineAlignment = Syncfusion.Pdf.Graphics.PdfVerticalAlignment.Top;
                    int bigFontSize = (int)(fontSize * 1.5);
                    int margin = (bigFontSize + fontSize) / 2;

                    var bigfont = SignatureViewModel.GetPdfFont(SignatureViewModel.GetFontStream(), bigFontSize);
                    var font = SignatureViewModel.GetPdfFont(SignatureViewModel.GetFontStream(), fontSize);

                    // Each drawing call returns a layout result whose page and bottom edge place
                    // the next element, so this result is threaded through every step.
                    var result = PdfDrawTitle(page, title, bigfont, new Syncfusion.Drawing.RectangleF(new Syncfusion.Drawing.PointF(margin, margin), new Syncfusion.Drawing.SizeF(page.Graphics.ClientSize.Width - margin * 3, page.Graphics.ClientSize.Height - margin * 2)));

                    appendPDFFieldItems(font, ref result, listFields, pageFields, recList);

                    StringBuilder build = null;
                    // In PDF mode only Item1 is used, so no StringBuilder is needed.
                    result = (await LoopOverChildren(true, recList, recList.TableName, build, result, bigfont, font, itemsOrder)).Item1;

                    using (var fstream = DependencyService.Get<IFileManagement>().CreateFileStream(filename))
                    {
                        pdfContent.Save(fstream);
                    }
                    pdfContent.Close(true);
                }
            }
            catch (Exception ex)
            {
                Logger.AddErrorToLog(ex);
            }
        }

        /// <summary>
        /// Draws text into the bounds, right-aligned and right-to-left when the app language is
        /// RTL. Callers use the returned bounds to place the next element below.
        /// </summary>
        private Syncfusion.Pdf.Graphics.PdfLayoutResult PdfDrawTitle(Syncfusion.Pdf.PdfPage page, string title, Syncfusion.Pdf.Graphics.PdfFont bigfont, Syncfusion.Drawing.RectangleF bounds)
        {
            Syncfusion.Pdf.Graphics.PdfTextElement aa = new Syncfusion.Pdf.Graphics.PdfTextElement(title, bigfont, Syncfusion.Pdf.Graphics.PdfBrushes.Black);
            aa.StringFormat = new Syncfusion.Pdf.Graphics.PdfStringFormat(Translate.RTL ? Syncfusion.Pdf.Graphics.PdfTextAlignment.Right : Syncfusion.Pdf.Graphics.PdfTextAlignment.Left);
            if (Translate.RTL)
            {
                aa.StringFormat.TextDirection = Syncfusion.Pdf.Graphics.PdfTextDirection.RightToLeft;
            }
            return aa.Draw(page, bounds);
        }

        /// <summary>
        /// Shared by PDF and HTML output, chosen by pdf. It takes the list's child list, text page
        /// and signature commands, one per name, optionally ordered by itemsOrder. It creates each
        /// entity for rec, ignoring creation errors, and renders only the children of
        /// parentTableName.
        /// </summary>
        async Task<Tuple<Syncfusion.Pdf.Graphics.PdfLayoutResult, StringBuilder>> LoopOverChildren(bool pdf, RecordList recList, string parentTableName, StringBuilder build,
            Syncfusion.Pdf.Graphics.PdfLayoutResult result, Syncfusion.Pdf.Graphics.PdfFont bigfont = null, Syncfusion.Pdf.Graphics.PdfFont font = null, List<string> itemsOrder = null, string htmlFontSize = null)
        {
            var cmds = recList.Commands?.Where(cmd => cmd.CmdType.IsList() || cmd.CmdType == CommandType.TextPage ||
                cmd.CmdType == CommandType.SignaturePage).DistinctBy(cmd => cmd.Name);

            if (itemsOrder != null && itemsOrder.Count > 0)
            {
                cmds = sortSignItems(cmds, itemsOrder);
            }

            if (cmds == null)
                return new Tuple<Syncfusion.Pdf.Graphics.PdfLayoutResult, StringBuilder>(result, build);

            // The IgnoreNavigationOnce value seen on entry is restored after the loop, undoing any
            // change made while child entities were created.
            bool prevValue = App.INSTANCE.IgnoreNavigationOnce;

            foreach (var cmd in cmds)
            {
                Entity ent = null;
                try
                {
                    ent = cmd.CreateNewEntity(rec, 0);
                }
                catch (Exception) { }

                if (ent == null)
                {
                    continue;
                }

                if (ent is RecordList || ent is TextPage)
                {
                    string tableName = string.Empty;

                    if (ent is RecordList)
                    {
                        await (ent as RecordList).listActivateQuery(false);
                        tableName = (ent as RecordList).TableName;
                    }
                    else if (ent is TextPage)
                    {
                        tableName = (ent as TextPage).TableName;
                    }

                    // A null parent name keeps every child; otherwise children of other tables are
                    // skipped. For example, with parent "Orders", a list whose father table is
                    // "Orders" is kept.
                    if (parentTableName?.Equals(BaseTable.GetFatherName(tableName)) == false)
                        continue;

                    htmlFontSize = string.IsNullOrEmpty(htmlFontSize) ? h4Size : htmlFontSize;
                    if (!skipEntity(ent))
                    {
                        if (ent is RecordList)
                        {
                            if (pdf)
                            {
                                result = addPDFRecListToContent(font, result, bigfont, ent as RecordList);
                            }
                            else
                            {
                                build = addRecListToContent(ent as RecordList, build, htmlFontSize);
                            }
                        }
                        else if (ent is TextPage)
                        {
                            if (pdf)
                            {
                                addPDFTextPageToContent(ref result, bigfont, font, ent as TextPage);
                            }
                            else
                            {
                                build = addTextPageToContent(ent as TextPage, build, htmlFontSize);
                            }
                        }
                        ent = null;
                    }
                }
            }

            if (App.INSTANCE.IgnoreNavigationOnce != prevValue)
            {
                App.INSTANCE.IgnoreNavigationOnce = prevValue;
            }

            return new Tuple<Syncfusion.Pdf.Graphics.PdfLayoutResult, StringBuilder>(result, build);
        }

        /// <summary>
        /// With matches, only commands named in itemsOrder remain, in that order. For example,
        /// [Lines, Notes] with commands Notes, Lines and Payments yields Lines, Notes. When nothing
        /// matches, the commands are returned unfiltered.
        /// </summary>
        private IEnumerable<CommandLink> sortSignItems(IEnumerable<CommandLink> cmds, List<string> itemsOrder)
        {
            if (cmds == null || itemsOrder == null)
                return null;

            List<CommandLink> sortedList = cmds.Where(c => itemsOrder.Contains(c.TargetEntityName))?.ToList();
            if (sortedList == null || sortedList.Count == 0)
            {
                return cmds;
            }

            sortedList.Sort((c1, c2) => compareSort(c1, c2, itemsOrder));
            return sortedList;
        }

        /// <summary>
        /// Both names are present in the list after sortSignItems filtered the commands, so the
        /// index difference orders them by list position.
        /// </summary>
        private int compareSort(CommandLink c1, CommandLink c2, List<string> lst)
        {
            string s1 = lst.FirstOrDefault(s => s.Equals(c1.TargetEntityName));
            string s2 = lst.FirstOrDefault(s => s.Equals(c2.TargetEntityName));
            int index2 = lst.IndexOf(s2);
            int index1 = lst.IndexOf(s1);
            return index1 - index2;
        }

        private void addPDFTextPageToContent(ref Syncfusion.Pdf.Graphics.PdfLayoutResult result, Syncfusion.Pdf.Graphics.PdfFont bigfont, Syncfusion.Pdf.Graphics.PdfFont font, TextPage textPage)
        {
            if (textPage == null || string.IsNullOrEmpty(textPage.getHtmlText()))
            {
                return;
            }

            var lines = HtmlToText.ConvertHtml(textPage.getHtmlText()).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines == null || lines.Length == 0)
            {
                return;
            }

            string title = (textPage?.Rec as Record)?.SubstituteParams(textPage?.Title);

            result = PdfDrawTitle(result.Page, title, bigfont, new Syncfusion.Drawing.RectangleF(new Syncfusion.Drawing.PointF(result.Bounds.X, result.Bounds.Bottom + 20), new Syncfusion.Drawing.SizeF(result.Page.Graphics.ClientSize.Width - 30, result.Bounds.Height + 20)));

            foreach (var line in lines)
            {
                result = PdfDrawTitle(result.Page, line, font, new Syncfusion.Drawing.RectangleF(new Syncfusion.Drawing.PointF(result.Bounds.X, result.Bounds.Bottom + 5), new Syncfusion.Drawing.SizeF(result.Page.Graphics.ClientSize.Width - 30, result.Bounds.Height + 20)));
            }
        }

        /// <summary>
        /// Black text with light gray borders on the given background, mirrored for RTL languages.
        /// </summary>
        private Syncfusion.Pdf.Tables.PdfCellStyle tableStyle(Syncfusion.Pdf.Graphics.PdfFont font, Syncfusion.Pdf.Graphics.PdfBrush bgcolor)
        {
            Syncfusion.Pdf.Tables.PdfCellStyle cellStyle = new Syncfusion.Pdf.Tables.PdfCellStyle(font, Syncfusion.Pdf.Graphics.PdfBrushes.Black, Syncfusion.Pdf.Graphics.PdfPens.LightGray);
            cellStyle.BackgroundBrush = bgcolor;
            cellStyle.StringFormat = new Syncfusion.Pdf.Graphics.PdfStringFormat(Translate.RTL ? Syncfusion.Pdf.Graphics.PdfTextAlignment.Right : Syncfusion.Pdf.Graphics.PdfTextAlignment.Left);
            if (Translate.RTL)
            {
                cellStyle.StringFormat.TextDirection = Syncfusion.Pdf.Graphics.PdfTextDirection.RightToLeft;
            }
            return cellStyle;
        }

        /// <summary>
        /// Draws the list title and a table of its rows, skipping empty lists. Column widths are
        /// proportional to each column's longest text, with at least 8 characters. For example,
        /// longest lengths 4 and 24 become 8 and 24, giving a quarter and three quarters of the
        /// page width minus 10.
        /// </summary>
        private Syncfusion.Pdf.Graphics.PdfLayoutResult addPDFRecListToContent(Syncfusion.Pdf.Graphics.PdfFont font, Syncfusion.Pdf.Graphics.PdfLayoutResult result, Syncfusion.Pdf.Graphics.PdfFont bigfont, RecordList recList)
        {
            if (recList == null || recList.Items == null || recList.Items?.Count == 0)
            {
                return result;
            }

            string title = recList.ParentRecord?.SubstituteParams(recList.Title);

            result = PdfDrawTitle(result.Page, title, bigfont, new Syncfusion.Drawing.RectangleF(new Syncfusion.Drawing.PointF(result.Bounds.X, result.Bounds.Bottom + 20), new Syncfusion.Drawing.SizeF(result.Page.Graphics.ClientSize.Width - 30, result.Bounds.Height + 20)));

            Syncfusion.Pdf.Tables.PdfLightTable table = new Syncfusion.Pdf.Tables.PdfLightTable();

            table.Style.ShowHeader = true;
            table.Style.CellPadding = 1;
            table.Style.AlternateStyle = tableStyle(font, Syncfusion.Pdf.Graphics.PdfBrushes.LightGray);
            table.Style.HeaderStyle = tableStyle(font, Syncfusion.Pdf.Graphics.PdfBrushes.LightBlue);
            table.Style.DefaultStyle = tableStyle(font, Syncfusion.Pdf.Graphics.PdfBrushes.White);

            string[] titles = null;
            string[,] fields = null;

            TitlesAndFields(recList, ref titles, ref fields);

            int[] maxsizes = new int[titles.Length];

            for (int i = 0; i < titles.Length; i++)
            {
                // In RTL the column order is reversed, for headers here and for each row below, so
                // the first field appears at the right.
                var pos = Translate.RTL ? titles.Length - i - 1 : i;
                int comparesize = (titles[pos]).Length;
                if (comparesize > maxsizes[pos])
                {
                    maxsizes[pos] = comparesize;
                }
                table.Columns.Add(new Syncfusion.Pdf.Tables.PdfColumn(titles[pos]));
            }

            for (int i = 0; i < fields.GetLength(0); i++)
            {
                int dsize = fields.GetLength(1);
                string[] dataRow = new string[dsize];
                for (int j = 0; j < dsize; j++)
                {
                    var pos = Translate.RTL ? dsize - j - 1 : j;
                    int comparesize = (fields[i, j]).Length;
                    if (comparesize > maxsizes[pos])
                    {
                        maxsizes[pos] = comparesize;
                    }
                    dataRow[pos] = fields[i, j];
                }
                table.Rows.Add(dataRow);
            }

            float fsize = 0;
            for (int i = 0; i < titles.Length; i++)
            {
                fsize += maxsizes[i] = maxsizes[i] < 8 ? 8 : maxsizes[i];
            }
            for (int i = 0; i < titles.Length; i++)
            {
                table.Columns[i].Width = (float)(maxsizes[i] * (result.Page.Graphics.ClientSize.Width - 10) / fsize);
            }
            // The table starts 10 points below the title at its left edge.
            return table.Draw(result.Page, new Syncfusion.Drawing.PointF(result.Bounds.Left, result.Bounds.Bottom + 10));
        }

        /// <summary>
        /// Lays visible, searchable fields with text into two columns: the first half goes left and
        /// the rest right. For example, 5 fields give 3 rows: (f0,f3), (f1,f4), (f2, empty). List
        /// fields win; page fields are used only without them, ordered by the list's column layout.
        /// </summary>
        private void TitlesAndFields(List<ListField> listFields, List<PageField> pageFields, RecordList recList, ref string[,] titles, ref string[,] fields)
        {
            if (listFields != null)
            {
                List<ListField> flds = listFields?.Where(c => c != null && c.ToShow && c.IsForSearch && !string.IsNullOrEmpty(c.DisplayText))
                .OrderBy(c => c.Line).ThenBy(c => c.ColumnNumber).ThenBy(c => c.OrderInLine)?.ToList();
                int num = flds != null ? (flds.Count / 2) + ((flds.Count % 2 == 0) ? 0 : 1) : 0;

                titles = new string[num, 2];
                fields = new string[num, 2];

                for (int i = 0; i < num; i++)
                {
                    titles[i, 0] = flds?[i]?.Title;
                    fields[i, 0] = flds?[i]?.DisplayText;

                    titles[i, 1] = (i + num >= flds.Count) ? string.Empty : flds?[i + num]?.Title;
                    fields[i, 1] = (i + num >= flds.Count) ? string.Empty : flds?[i + num]?.DisplayText;
                }
                return;
            }

            if (pageFields != null)
            {
                List<PageField> items = recList?.Columns?.Where(c => c != null && c.ToShow && c.IsForSearch)
                    .OrderBy(c => c.Line).ThenBy(c => c.Col).ThenBy(c => c.OrderInLine)
                    .Select(l => pageFields.FirstOrDefault(pf => pf != null && pf.ColumnName.Equals(l.Name)))
                    .Where(pf => pf != null && !string.IsNullOrEmpty(pf.DisplayText))?.ToList();

                if (items == null)
                    return;

                int num = items != null ? (items.Count / 2) + ((items.Count % 2 == 0) ? 0 : 1) : 0;

                titles = new string[num, 2];
                fields = new string[num, 2];

                for (int i = 0; i < num; i++)
                {
                    titles[i, 0] = recList.Columns?.FirstOrDefault(c => c != null && c.Name.Equals(items?[i]?.ColumnName))?.Title;
                    fields[i, 0] = items?[i]?.DisplayText;

                    titles[i, 1] = (i + num >= items.Count) ? string.Empty : recList.Columns?.FirstOrDefault(c => c != null && c.Name.Equals(items?[i + num]?.ColumnName))?.Title;
                    fields[i, 1] = (i + num >= items.Count) ? string.Empty : items?[i + num]?.DisplayText;
                }
            }
        }

        /// <summary>
        /// Headers come from the first item's sorted fields. The value grid is sized from the first
        /// item's field count and the number of items, with one row per item.
        /// </summary>
        private void TitlesAndFields(RecordList recList, ref string[] titles, ref string[,] fields)
        {
            List<string> flds = getSortedFields(recList.Items?[0])?.Select(c => c.Title)?.ToList();

            titles = new string[flds.Count];
            for (int i = 0; i < flds.Count; i++)
            {
                titles[i] = flds[i];
            }
            for (int i = 0; i < recList.Items.Count; i++)
            {
                List<string> record = getSortedFields(recList.Items[i])?.Select(c => c.DisplayText)?.ToList();
                if (fields == null)
                {
                    fields = new string[recList.Items.Count, record.Count];
                }
                for (int j = 0; j < record.Count; j++)
                {
                    fields[i, j] = record[j];
                }
            }
        }

        /// <summary>
        /// Gives headers and rows the same order: visible searchable fields by line, column and
        /// order in line.
        /// </summary>
        private IEnumerable<ListField> getSortedFields(ListRecord rec)
        {
            if (rec == null)
                return null;

            var flds = rec.ListFields?.Where(c => c.ToShow && c.IsForSearch)?.OrderBy(c => c.Line)?.ThenBy(c => c.ColumnNumber)?.ThenBy(c => c.OrderInLine)
                ?? null;
            return flds;
        }

        /// <summary>
        /// Builds the HTML page. It uses right-to-left direction when the title or the list
        /// record's text is RTL. Size 8 uses h3 and h4 headings; other sizes use point sizes, for
        /// example 10 gives 15pt for the title and 10pt for child lists.
        /// </summary>
        private async Task<string> createHtmlContent(int fontSize, string title, List<ListField> listFields, List<PageField> pageFields, RecordList recList, List<string> itemsOrder = null)
        {
            StringBuilder build = new StringBuilder();

            // The same head and styles as the PDF-free view, followed by htmlscript, with
            // setViewPort called when the body loads.
            string s = $"<!DOCTYPE html><html><head><meta charset='utf-8' name='viewport' content='width=device-width, initial-scale=0.01'><style>table {{font-family: arial, sans-serif;border-collapse: collapse;width: 100%;}}td, th {{border: 1px solid #000000;padding: 8px;}} th {{background-color: #E0F8FF;}} tr:nth-child(odd) {{background-color: #F0F8FF;}}</style>{htmlscript}<body onload='javascript:setViewPort()' {(title.IsRTLString() ? @" style='direction:rtl'" : ((rec as ListRecord)?.TextHasRtl == true ? @" style='direction:rtl'" : string.Empty))}>";
            build.Append(s);

            string titleFontSize = (fontSize == 8) ? h3Size : $"p style = 'font-size:{(int)(fontSize * 1.5)}pt;'";
            appendHtmlTitle(build, title, titleFontSize);
            build.Append("<table>");

            appendFieldItems(listFields, pageFields, recList, build);

            build.Append("</table>");
            Syncfusion.Pdf.Graphics.PdfLayoutResult result = null;
            string listFontSize = (fontSize == 8) ? h4Size : $"p style = 'font-size:{fontSize}pt;'";
            build = (await LoopOverChildren(false, recList, recList.TableName, build, result, null, null, itemsOrder, listFontSize)).Item2;

            build.Append(htmlEndCode);
            return build.ToString();
        }

        /// <summary>
        /// Attachment lists, chat lists and internal text pages are left out of both the PDF and
        /// the HTML output.
        /// </summary>
        bool skipEntity(Entity ent)
        {
            return isAttachmentList(ent as RecordList) || isChatList(ent as RecordList) || isInternalPage(ent as TextPage);
        }

        /// <summary>
        /// A text page counts as internal when "internal" appears, ignoring case, in its table name
        /// or in its IdInUrl.
        /// </summary>
        private bool isInternalPage(TextPage textPage)
        {
            if (textPage?.TableName?.ToLower()?.Contains("internal") == true || textPage?.IdInUrl?.ToLower()?.Contains("internal") == true)
                return true;
            return false;
        }

        /// <summary>
        /// Each cell reads "Title: value", or just the value when there is no title. Each cell is
        /// HTML-encoded and aligned right-to-left when its text is RTL.
        /// </summary>
        private string getTableText(string title, string value, string secondTitle, string secondValue)
        {
            string fulltitle = !string.IsNullOrEmpty(title) ? title + ": " + value : value;
            string secondFullTitle = !string.IsNullOrEmpty(secondTitle) ? secondTitle + ": " + secondValue : secondValue;
            return $"<tr><td {rtlCellAdd(fulltitle)}>{WebUtility.HtmlEncode(fulltitle)}</td><td {rtlCellAdd(secondFullTitle)}>{WebUtility.HtmlEncode(secondFullTitle)}</td></tr>";
        }

        /// <summary>
        /// Writes one table row per row pair from the two-column layout; nothing is written when
        /// there are no fields.
        /// </summary>
        private void appendFieldItems(List<ListField> listFields, List<PageField> pageFields, RecordList recList, StringBuilder build)
        {
            string[,] titles = null;
            string[,] fields = null;

            TitlesAndFields(listFields, pageFields, recList, ref titles, ref fields);

            if (titles == null)
                return;

            for (int i = 0; i < titles.GetLength(0); i++)
            {
                string str = getTableText(titles[i, 0], fields[i, 0], titles[i, 1], fields[i, 1]);
                build.Append(str);
            }
        }

        /// <summary>
        /// The HTML twin of addPDFRecListToContent: a title, a header row of centred th cells and
        /// one encoded td row per item. Empty lists add nothing.
        /// </summary>
        private StringBuilder addRecListToContent(RecordList recList, StringBuilder build, string htmlFontSize)
        {
            if (recList == null || build == null || recList.Items == null || recList.Items?.Count == 0)
            {
                return build;
            }
            string title = recList.ParentRecord?.SubstituteParams(recList.Title);
            appendHtmlTitle(build, title, htmlFontSize);

            string[] titles = null;
            string[,] fields = null;
            TitlesAndFields(recList, ref titles, ref fields);

            int[] maxsizes = new int[titles.Length];

            build.Append("<table><tr>");

            for (int i = 0; i < titles.Length; i++)
            {
                build.Append("<th " + rtlCellAdd(titles[i], true) + ">" + WebUtility.HtmlEncode(titles[i]) + "</th>");
            }

            build.Append("</tr>");

            for (int i = 0; i < fields.GetLength(0); i++)
            {
                build.Append("<tr>");

                for (int j = 0; j < fields.GetLength(1); j++)
                {
                    build.Append("<td " + rtlCellAdd(fields[i, j]) + ">" + WebUtility.HtmlEncode(fields[i, j]) + "</td>");
                }
                build.Append("</tr>");
            }
            build.Append("</table>");
            return build;
        }

        const string h4Size = "h4";
        const string h3Size = "h3";

        /// <summary>
        /// size is used as the tag name on both sides; the title is HTML-encoded.
        /// </summary>
        private void appendHtmlTitle(StringBuilder build, string title, string size)
        {
            if (build == null)
                return;
            build.Append("<" + size + " " + rtlCellAdd(title) + ">" + WebUtility.HtmlEncode(title) + "</" + size + ">");
        }

        /// <summary>
        /// RTL text gets right alignment and rtl direction. Otherwise only header cells are
        /// centred, and plain cells get no attribute.
        /// </summary>
        private string rtlCellAdd(string str, bool alignToCenter = false)
        {
            if (!string.IsNullOrEmpty(str) && str.IsRTLString())
            {
                return "align ='right' dir='rtl'";
            }

            if (alignToCenter)
            {
                return "align='center'";
            }

            return string.Empty;
        }

        /// <summary>
        /// Adds the substituted page title and then the page's own HTML as it is; pages without
        /// HTML add nothing.
        /// </summary>
        private StringBuilder addTextPageToContent(TextPage textPage, StringBuilder build, string htmlFontSize)
        {
            if (textPage == null || build == null || string.IsNullOrEmpty(textPage.getHtmlText()))
            {
                return build;
            }

            string title = (textPage?.Rec as Record)?.SubstituteParams(textPage?.Title);
            appendHtmlTitle(build, title, htmlFontSize);
            build.Append(textPage.getHtmlText());
            return build;
        }

        private Syncfusion.Pdf.PdfPage getPdfPage(Syncfusion.Pdf.PdfDocument pdfContent)
        {
            if (pdfContent == null || pdfContent.PageCount == 0)
                return pdfContent.Pages.Add();
            return pdfContent.Pages[0];
        }

        /// <summary>
        /// True when the record has fields and none carries an ActionParamValue; a record without
        /// fields needs no filling.
        /// </summary>
        private bool NeedsFilling(PageRecord rec)
        {
            if (rec.Fields == null || rec.Fields.Count <= 0)
                return false;
            for (int i = 0; i < rec.Fields.Count; i++)
            {
                if (!string.IsNullOrEmpty(rec.Fields[i].ActionParamValue))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Adds fields from the record, or its parent with prefixed names, skipping names the
        /// existing set already holds, so the first source wins.
        /// </summary>
        private IEnumerable<ActionInputField> addRecordFields(IEnumerable<ActionInputField> fields, Record record, bool parent)
        {
            var names = fields?.Select(f => f.Name);
            IEnumerable<ActionInputField> parentFields = null;
            if (parent)
            {
                parentFields = names == null ? addParentFields(record) : addParentFields(record)?.Where(f => names?.Contains(f.Name) != true);
            }
            else
            {
                parentFields = names == null ? getInputFields(record) : getInputFields(record)?.Where(f => names?.Contains(f.Name) != true);
            }

            if (fields == null)
            {
                fields = parentFields;
            }
            else if (parentFields != null)
            {
                fields = fields.Union(parentFields);
            }
            return fields;
        }

        /// <summary>
        /// Builds the log summary as "Name:Value" pairs joined by commas. It takes only non-key
        /// fields with a value that exist on r and differ from their type's default text; for
        /// example, Qty 5 against a default of "0" gives "Qty:5". A null r or any exception yields
        /// an empty string.
        /// </summary>
        private string getInputString(ActionRequest request, Record r)
        {
            try
            {
                var fields = request?.InputFields
                    ?.Where(f => f?.Name != null && !f.Name.Equals(r?.PK?.ColumnName) && !string.IsNullOrEmpty(f.Value) 
                        && r?.Fields?.FirstOrDefault(pf => pf != null && pf.ColumnName.Equals(f.Name)) is Field rfield
                        && !rfield.Type.ToString(rfield.Type.defaultValue(), rfield.Decimal).Equals(f.Value))
                    .Select(f => f.Name + ":" + f.Value);
                if (fields == null)
                    return string.Empty;
                return string.Join(",", fields);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Non-interactive run used from triggers. It sends the record's parameter values plus its
        /// parent's fields, with no input page, signature or ProcessResult. The loading popup
        /// appears only if the call takes over 1.5 seconds. Returns the server message, or null
        /// after showing any error.
        /// </summary>
        public async Task<ServerMessage> ExecuteActionInTrigger(Record rec)
        {
            var fields = rec?.Fields?.Where(f => !string.IsNullOrEmpty(f.ActionParamValue)).Select(f => new ActionInputField { Name = f.ColumnName, Value = f.ActionParamValue });
            if (rec?.ParentRecord != null)
            {
                fields = addRecordFields(fields, rec?.ParentRecord, true);
            }
            request.InputFields = fields != null ? fields.ToList() : null;

            addIdColumnToInputFields();

            System.Threading.CancellationTokenSource cancel = new System.Threading.CancellationTokenSource();
            PopupMenu.ShowLoadingDelayed(Title + "...", 1500, cancel.Token);

            ServerMessage msg = null;
            Exception ex = null;
            int rowid = 0;
            try
            {
                rowid = Connection.RecordActionStart(request, getInputString(request, rec));
                msg = await WebServiceClient.INSTANCE.ExecuteAction(request, ReportOnly, false, false, rowid);

            }
            catch (Exception e)
            {
                ex = e;
            }

            Connection.RecordActionEndClient(rowid, ex?.Message);

            // Run on success and on failure alike, so the delayed popup never appears after the
            // call has ended.
            PopupMenu.LoadingCanceled = true;
            cancel.Cancel();
            cancel.Dispose();

            PopupMenu.DontShow();
            PopupMenu.HideLoading();

            if (ex != null)
            {
                await App.INSTANCE.ShowExceptionAndWait(ex, true);
            }
            return msg == null ? null : msg;
        }

        /// <summary>
        /// Each parent field is returned twice, prefixed and unprefixed. For example, Customer=17
        /// yields ParentRecord.Customer=17 and Customer=17.
        /// </summary>
        private IEnumerable<ActionInputField> addParentFields(Record rec)
        {
            var lst = getInputFields(rec);
            var parFields = lst?.Select(actn => new ActionInputField { Name = "ParentRecord." + actn.Name, Value = actn.Value });
            if (parFields != null && lst != null)
            {
                return parFields.Union(lst);
            }
            return parFields ?? lst;
        }

        /// <summary>
        /// A list record holds only its list columns, so when its table has a page, the full page
        /// record is loaded by the list record's key and its fields are used instead. Only fields
        /// with an ActionParamValue are returned, optionally prefixed.
        /// </summary>
        private IEnumerable<ActionInputField> getInputFields(Record rec, Page page = null, string prefix = null)
        {
            Page p = page;
            Record recForFields = rec;
            if (rec is ListRecord)
            {
                if (p == null)
                {
                    string pageName = BaseTable.GetPageName(rec.TableName);
                    if (!string.IsNullOrEmpty(pageName))
                    {
                        p = new Page(pageName, CommandType.Organization, null, rec);
                    }
                }

                if (p?.Rec?.PK != null && rec.PK != null)
                {
                    p.Rec.PK.AssignValue(rec.PK.ActionParamValue);
                    p.Rec.Refresh(false);
                    recForFields = p.Rec;
                }
            }
            if (recForFields == null)
                return null;

            return recForFields.Fields?.Where(f => f != null && !string.IsNullOrEmpty(f.ActionParamValue)).Select(f => new ActionInputField { Name = (prefix ?? String.Empty) + f.ColumnName, Value = f.ActionParamValue });
        }

        /// <summary>
        /// Taken from the first email field of the input record and passed to OpenUri when a
        /// document is opened.
        /// </summary>
        string sendToMailAddress { get; set; }
        public virtual void SaveInputValues(PageRecord r)
        {
            if (r != null)
            {
                PageField pf = r?.PageFields?.FirstOrDefault(pf => pf != null && pf.IsEmail);
                if (pf != null)
                {
                    sendToMailAddress = pf.DisplayText;
                }
            }
        }

        /// <summary>
        /// Parameters are substituted from rec on every read, so the title follows the record's
        /// current values.
        /// </summary>
        public override string Title
        {
            get
            {
                return rec != null ? rec.SubstituteParams(base.Title) : base.Title;
            }
            set
            {
                base.Title = value;
            }
        }

        /// <summary>
        /// Handles the server reply. A null reply shows a server error. Input fields become local
        /// variables for the next command. A positive ReturnValue opens a document, signature or
        /// payment; "OK" runs the next command; a warning parent command asks first. Returns false
        /// only when nothing handled the reply.
        /// </summary>
        protected virtual async Task<bool> ProcessResult(ServerMessage sm)
        {
            PopupMenu.HideLoading();
            if (sm == null)
            {
                if (App.INSTANCE != null)
                {
                    await App.INSTANCE.ShowErrorAndWait(App.INSTANCE.GetServerErrorMessage(), false, Title);
                }
                else
                {
                    Logger.AddMessageToLog("Action process result: message is null, application instance is null");
                }
                return true;
            }

            Command cmd = null;
            if (!string.IsNullOrEmpty(NextCmd))
            {
                if (request?.InputFields != null)
                {
                    if (LocalVars == null)
                        LocalVars = new ConcurrentDictionary<string, TableField>();
                    foreach (var fld in request.InputFields)
                    {
                        if (fld == null)
                            continue;
                        // Names are lowercased with the "Local." prefix; for example, field CustNo
                        // becomes "local.custno", stored as text.
                        string fldname = string.Concat("Local.", fld.Name).ToLower();
                        LocalVars[fldname] = new TableField() { ColumnName = fldname, Type = ColType.Text, FieldValue = fld.Value };
                    }
                }
                cmd = new Command(NextCmd, true, rec, LocalVars);

                // A next command that cannot be resolved ends processing without showing the
                // reply.
                if (string.IsNullOrEmpty(cmd?.Name))
                    return true;

                bool signcmd = (sm.ReturnValue > 0 || cmd.CmdType == CommandType.CCPayment || cmd.CmdType.IsSignature());

                if (rec != null && rec.Fields == null)
                    return true;

                // A document, signature or payment result has nothing to attach to without a
                // record, so processing stops.
                if ((signcmd && rec == null) || (rec != null && rec.Fields == null))
                    return true;
            }

            string sendToMail = string.Empty;
            string title = Title;

            if (sm?.ReturnValue > 0)
            {
                if (sm.Message == null && App.INSTANCE != null)
                    await App.INSTANCE.ShowErrorAndWait(TranslateExtensions.translateDictKey("empty_report"), false, "message_title");
                else if (cmd != null && cmd.CmdType.IsSignature())
                    sendToMail = await openSignaturePage(cmd, sm);
                else if (cmd != null && cmd.CmdType == CommandType.CCPayment)
                    await executeCCPaymentAction(cmd, sm);
                else
                    sendToMail = sm.Message;

                // The document is opened when there is a mail address, or when the signature edit
                // command is not UpdateOrganization. The record's description serves as the title,
                // falling back to the action title, and the id text serves as the subject.
                if (!string.IsNullOrEmpty(sendToMail) &&
                    (!string.IsNullOrEmpty(sendToMailAddress) || signatureEditPageCmd?.CmdType != CommandType.UpdateOrganization))
                {
                    string subject = string.Empty;
                    string documentno = tryToFindTitle(rec, out subject);
                    if (string.IsNullOrEmpty(documentno))
                    {
                        documentno = Title;
                    }
                    await App.INSTANCE?.OpenUri(sendToMail, documentno, sendToMailAddress, subject);
                }
                return true;
            }
            else if (sm?.Message != null && (sm.Message?.Trim()?.Equals("OK") ?? false))
            {
                try
                {
                    if (cmd != null)
                    {
                        await ExecuteNextCmd(cmd);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.AddErrorToLog(ex);
                    return true;
                }
            }
            else if (!string.IsNullOrEmpty(ParentCommandName))
            {
                // A warning parent command turns the reply into a question: confirming runs the
                // next command, declining drops the reply so no error is shown.
                Command parCmd = new Command(ParentCommandName, false, null,LocalVars);
                if (parCmd != null && parCmd.CheckIsWarning())
                {
                    if (await App.INSTANCE?.ShowWarningAndWait(sm?.Message, "warning_title"))
                    {
                        if (cmd != null)
                        {
                            await ExecuteNextCmd(cmd);
                        }
                        return true;
                    }
                    else
                    {
                        sm = null;
                    }
                }
            }

            // A next command that opens this same action runs again after the reply is shown.
            bool sameAsInput = Name?.Equals(cmd?.TargetEntityName) == true;

            if (sm != null)
            {
                await (Sync.ShowServerErrorWithShare(sm, Title, !string.IsNullOrEmpty(sm.Message), !sameAsInput));
            }

            if (sameAsInput)
            {
                await ExecuteNextCmd(cmd);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The record is refreshed so the next command sees the values the server action changed.
        /// </summary>
        private async Task ExecuteNextCmd(Command cmd)
        {
            cmd.HasReturnTask = false;
            rec?.Refresh(false);
            await cmd.Execute(rec);
        }

        /// <summary>
        /// Returns the record's description and puts the id field's display text in docno. It
        /// returns null when the record has no id field or is null.
        /// </summary>
        private string tryToFindTitle(Record rec, out string docno)
        {
            docno = string.Empty;
            if (rec is ListRecord)
            {
                ListRecord lr = rec as ListRecord;
                ListField id = lr.ListFields == null ? null : lr.ListFields.FirstOrDefault(f => f.IsId);
                if (id == null)
                    return null;
                docno = id.DisplayText;
            }
            else if (rec is PageRecord)
            {
                PageRecord pr = rec as PageRecord;
                PageField pf = pr.PageFields == null ? null : pr.PageFields.FirstOrDefault(f => f.IsId);
                if (pf == null)
                    return null;
                docno = pf.DisplayText;
            }
            if (rec == null)
                return null;
            return rec.Description;
        }

        Page inputPage { get; set; }

        /// <summary>
        /// The server message is the payment URL; the payment page's result is returned as a
        /// string.
        /// </summary>
        private async Task<string> executeCCPaymentAction(Command cmd, ServerMessage sm)
        {
            App.INSTANCE.AddDebugMessage("Action: executeCCPaymentAction, cmd name: " + cmd?.Name + ", server message: " + sm?.Message);

            CCPayment p = cmd.CreateNewEntity(rec, 0) as CCPayment;
            if (p == null)
            {
                App.INSTANCE.ShowError(Translate.getTranslation("payment_action_error"), true, "message_title");
                return string.Empty;
            }
            p.Url = sm.Message;
            return await p.Present() as string;
        }

        /// <summary>
        /// The message lines are the PDF, an optional HTML page and a "1" flag. For example,
        /// "a.pdf\nb.html\n1" sets isEng; "a.pdf\n1" sets isEng with no HTML; "a.pdf" alone has no
        /// HTML. When there is no HTML page, the PDF also serves as the page's HtmlUrl.
        /// </summary>
        private async Task<string> openSignaturePage(Command cmd, ServerMessage sm)
        {
            string pdf = null;
            string html = null;
            bool isEng = false;
            bool hasHtml = false;
            Exception ex = null;

            try
            {
                var urlList = sm.Message.Split('\n');
                pdf = urlList[0];
                if (urlList.Length > 1)
                    html = urlList[1];
                else
                    hasHtml = true;

                if (urlList.Length > 2)
                {
                    isEng = urlList[2].Equals("1");
                }
                else if (urlList.Length == 2 && html?.Length == 1)
                {
                    isEng = html.Equals("1");
                    html = null;
                    hasHtml = true;
                }
            }
            catch (Exception e)
            {
                ex = e;
            }

            // A PDF line that is missing, not a PDF, or unreadable shows a server error and
            // cancels the signature.
            if (ex != null || pdf == null
                || !WebServiceClient.getUriExtension(pdf).Equals(".pdf"))
            {
                if (ex != null)
                {
                    Logger.AddErrorToLog(ex);
                }
                else
                {
                    Logger.AddMessageToLog(string.Format("URL {0} is empty or does not represent valid pdf document", pdf));
                }

                await App.INSTANCE.ShowErrorAndWait(App.INSTANCE.GetServerErrorMessage(), false, Title);
                return null;
            }

            bool useSignatureTemplate = !string.IsNullOrEmpty(signatureTemplateName);
            string ext = WebServiceClient.getUriExtension(html);

            // An HTML page is required only without a template, without an attachment and when an
            // HTML line was expected.
            if (!useSignatureTemplate && AttachmentSignRecord == null && !hasHtml && (html == null || !ext.Equals(".htm") && !ext.Equals(".html")))
            {
                Logger.AddMessageToLog(string.Format("URL {0} is empty or does not represent valid html document", html));
                await App.INSTANCE.ShowErrorAndWait(App.INSTANCE.GetServerErrorMessage(), false, Title);
                return null;
            }

            SignaturePage p = cmd.CreateNewEntity(rec, 0) as SignaturePage;
            if (p == null)
                return null;

            // The border is drawn unless the item is exactly "0". LastPageOnly is set only when
            // the item has a value, and only "1" enables it.
            string border = cmd.GetItemExpr(signatureBorder);
            p.HasBorder = (string.IsNullOrEmpty(border) || !"0".Equals(border)) ? true : false;

            string lastPageOnly = cmd.GetItemExpr(signatureLastPage);
            if (!string.IsNullOrEmpty(lastPageOnly))
            {
                p.LastPageOnly = "1".Equals(lastPageOnly);
            }
            string size;
            // The size is a percentage in (0, 100], stored as a fraction; for example, 40 gives
            // 0.4. X and Y are accepted in (0, 1000].
            if ((size = cmd.GetItemExpr(signatureSize)) != null && double.TryParse(size, out double sizePercentage) && sizePercentage > 0 && sizePercentage <= 100)
            {
                p.SignaturePercentageSize = sizePercentage / 100;
            }
            if ((size = cmd.GetItemExpr(signatureX)) != null && double.TryParse(size, out double X) && X > 0 && X <= 1000)
            {
                p.SignatureCustomX = X;
            }
            if ((size = cmd.GetItemExpr(signatureY)) != null && double.TryParse(size, out double Y) && Y > 0 && Y <= 1000)
            {
                p.SignatureCustomY = Y;
            }
            // Any non-empty value puts the pad at the bottom.
            if (!string.IsNullOrEmpty(size = cmd.GetItemExpr(signaturePadBottom)))
            {
                p.signaturePadBottom = true;
            }

            p.IsOffLine = isOfflineSignature;
            p.HasTemplates = useSignatureTemplate;
            inputPage = p;
            p.HtmlUrl = html;
            p.PdfUrl = pdf;

            if (hasHtml || (!useSignatureTemplate && AttachmentSignRecord != null && !string.IsNullOrEmpty(pdf)))
            {
                p.HtmlUrl = pdf;
            }
            p.IsEng = isEng;
            p.parentAction = this;

            var res = await p.Present();

            return res == null ? null : res.ToString();
        }

        /// <summary>
        /// Loads the stored row for the input record's key. It selects columns in Fields order so
        /// row[i] fills Fields[i], and keeps pending values the user already set. Returns true when
        /// a row was found; errors are logged and give false.
        /// </summary>
        private bool fillInputRecord(Record rec)
        {
            if (rec?.Fields == null)
                return false;
            bool ret = false;
            try
            {
                string sql = "select " +
                    string.Join(",", rec.Fields.Select(f => rec.TableName + "." + f.ColumnName)?.ToArray()) +
                    " from " + rec.TableName + " where " + rec.PK?.ColumnName + " = ?;";
                var rows = Connection.ActiveConnection.ExecuteQuery(sql, rec.Fields.Where(f => f.IsPK), rec.Fields.Select(f => f.Type));
                foreach (var row in rows)
                {
                    ret = true;
                    for (int i = 0; row != null && i < row.Count; i++)
                    {
                        rec.Fields[i].PendingValue = rec.Fields[i].PendingValue ?? row[i];
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddErrorToLog(ex);
            }
            return ret;
        }

        /// <summary>
        /// Title-only action that shows the InputEmail1 page and, through SyncReport, returns its
        /// first input value without a server call.
        /// </summary>
        public Action(string title) : base(EntityType.Action, title, title)
        {
            Title = title;
            NextCmd = string.Empty;
            HasParameter = false;
            InputCmdName = "InputEmail1";
            SyncReport = ReportOnly = true;
            request = new ActionRequest
            {
                TableName = string.Empty,
                ActionName = string.Empty,
                PrimaryKey = string.Empty,
                ReportOnly = ReportOnly,
                HasParameter = HasParameter
            };
            rec = null;
        }

        /// <summary>
        /// Runs a named action as a report and returns an http URL, converting server file names
        /// first. Otherwise it returns a local HTML page showing the empty-report icon and the
        /// server text or a translated "empty report". A row id of -1 is passed instead of a logged
        /// start row. Returns null for an empty name, a missing action or an error.
        /// </summary>
        public static async Task<string> ChartAction(string name)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                    return null;
                // showerror false keeps a missing action silent; its request then stays null.
                Action act = new Action(name, null, false);
                if (act.request == null)
                    return null;
                act.request.ReportOnly = true;
                act.addIdColumnToInputFields();
                var msg = await WebServiceClient.INSTANCE.ExecuteAction(act.request, true, false, false, -1);
                if (msg != null && !string.IsNullOrEmpty(msg.Message))
                {
                    string url = msg.Message;
                    if (WebServiceClient.IsServerFile(msg.Message))
                    {
                        url = await WebServiceClient.buildServerUriAsync(msg.Message);
                    }
                    if (url.StartsWith("http"))
                    {
                        return url;
                    }
                }
                string res = DependencyService.Get<IFileManagement>().CreateFileWithContent(".html",
                        string.Format(@"
                            <html><body><head><meta name='viewport' content='width=device-width, initial-scale=1, user-scalable=no'><meta http-equiv='Content-Type' content='text/html; charset=utf-8'></head>
                            <table height='100%' width='100%'><tr><td align='center' valign='center'><table style='width=100px; height=100px; text-align: center; vertical-align: middle;font-family:Arial; font-size:14px'><tr><td>
                            {0}
                            </td></tr><tr><td>
                            {1}
                            </td></tr></table></td></tr></table></body></html>",
                        SystemIcons.GetIcon("emptyReport"), string.IsNullOrEmpty(msg?.Message) ? Translate.getTranslation("empty_report") : msg?.Message));
                // On UWP the local file path is turned into a temporary URL before it is returned.
                if (Device.RuntimePlatform == "UWP")
                {
                    res = DependencyService.Get<IFileManagement>().GetTempUrl(res);
                }
                return res;
            }
            catch (Exception ex)
            {
                Logger.AddErrorToLog(ex);
                return null;
            }
        }
    }
}
