// Stands in for the ERP application server behind /validate and /sync: applies the client's
// changes, answers with full rebuilds or deltas, and runs the actions the app asks for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Start;
using static PriraLix.MobileErp.ErpServer.Documents;

namespace PriraLix.MobileErp.ErpServer
{
    public class ActionDef
    {
        public string Kind { get; set; }
        public Dictionary<string, string> Set { get; set; } = new Dictionary<string, string>();
        public string Table { get; set; }
        public string Group { get; set; }
        public string Sum { get; set; }
    }

    public class Erp
    {
        readonly Store store;
        readonly Documents docs;
        string baseUrl;

        public Erp(Store store, Documents docs)
        {
            this.store = store;
            this.docs = docs;
        }

        public ErpConnectionHandler Validate(SyncData sd, string bearer)
        {
            lock (store)
            {
                var err = store.Authenticate(sd?.ConnParams, bearer, out var conn);
                if (err != null)
                    return new ErpConnectionHandler { RetVal = false, ErrorMsg = err };
                var s = store.Set.Settings;
                string get(string k, string d) => s.TryGetValue(k, out var v) ? v : d;
                // An empty server type leaves the app's default type.
                return new ErpConnectionHandler
                {
                    RetVal = true,
                    ErrorMsg = string.Join(";", get("MaxFileSize", "10485760"), get("Timeout", "60"),
                        StringCrypto.EncryptString(conn.IdToRunFromURL), get("ImageMaxFileSize", "25600"), get("ServerType", ""))
                };
            }
        }

        /// <summary>
        /// baseUrl is the address the request came in on, where the payment page is served;
        /// bearer the token the request carries.
        /// </summary>
        public SyncData Sync(SyncData sd, string baseUrl = "", string bearer = null)
        {
            lock (store)
            {
                this.baseUrl = baseUrl;
                var started = DateTime.Now;
                var reply = new SyncData { ServerVersion = store.Set.ServerVersion };
                var err = store.Authenticate(sd.ConnParams, bearer, out var conn);
                if (err != null)
                {
                    reply.ServerMessage = new ServerMessage(err);
                    return reply;
                }
                var req = sd.ActionRequest;
                var name = req?.ActionName ?? "";
                if (name.StartsWith("_") && name != "_AutoFetch")
                {
                    reply.ServerMessage = docs.Internal(conn, name, sd.ServerMessage?.Message ?? "");
                    return debug(conn, reply);
                }
                if (req != null && req.ReportOnly)
                {
                    reply.ServerMessage = Report(conn, sd, reply.Tables);
                    return debug(conn, reply);
                }
                var stamp = store.Tick();
                reply.ClientChanges = Apply(conn, sd, stamp);
                // Definitions changed through a sync, or through the design tables that show them,
                // are a schema change as well: every client rebuilds at its next sync.
                if (reply.ClientChanges.Any(c => c.Status != Status.Error && SyncData.SystemTables.Concat(SyncData.NonMandatorySystemTables).Contains(store.Def(c.TableName)?.Of ?? c.TableName)))
                    store.St.SchemaStamp = stamp;
                if (req != null)
                    reply.ServerMessage = Run(conn, sd, stamp);
                Calculate(stamp);
                reply.RebuildRequired = store.NeedsRebuild(sd.Timestamp);
                reply.Tables = store.Tables(reply.RebuildRequired ? null : sd.Timestamp, conn.Developer);
                reply.Timestamp = store.Tick();
                store.St.SyncLog.Add(string.Join("\t", conn.Id, started.ToString("yyyy-MM-dd HH:mm:ss"),
                    (int)(DateTime.Now - started).TotalMilliseconds, reply.ClientChanges.Count,
                    reply.Tables.Sum(t => t.Rows.Count), reply.RebuildRequired ? "rebuild" : "delta", name));
                store.Save();
                return debug(conn, reply);
            }
        }

        /// <summary>
        /// A connection the ERP runs in debug mode says so in every answer.
        /// </summary>
        static SyncData debug(ConnDef conn, SyncData reply)
        {
            if (conn.Debug)
                (reply.ServerMessage ??= new ServerMessage()).DebugNeeded = true;
            return reply;
        }

        static string appliedKey(ConnDef conn, SyncData sd, Change c) =>
            string.Join("\n", conn.Id, sd.ConnParams.DeviceId, c.RowId, c.TableName, c.PrimaryKey, c.ColumnName, c.Value, c.Timestamp);

        string newKeyId(ConnDef conn, SyncData sd, string table, string key) => string.Join("\n", conn.Id, sd.ConnParams.DeviceId, table, key);

        /// <summary>
        /// Applies the changes in RowId order. A change already applied (the client re-sends what
        /// it has not seen confirmed) gets its first result again; errors are not kept, so a retry
        /// runs anew. A temporary key that a fresh PK change names again starts a new record.
        /// </summary>
        List<Change> Apply(ConnDef conn, SyncData sd, string stamp)
        {
            var changes = (sd.ClientChanges ?? new List<Change>()).OrderBy(c => c.RowId).ToList();
            foreach (var c in changes)
            {
                var t = store.Def(c.TableName);
                if (t != null && isNew(c.PrimaryKey) && c.ColumnName == t.Cols[t.Pk].Name && !c.HideInLog && !store.St.Applied.ContainsKey(appliedKey(conn, sd, c)))
                    store.St.NewKeys.Remove(newKeyId(conn, sd, t.Name, c.PrimaryKey));
                // A record the device keyed itself (an action's input, under the action's name)
                // comes into being with the change of its key column.
                else if (t != null && !isNew(c.PrimaryKey) && !c.Deleted && c.ColumnName == t.Cols[t.Pk].Name && c.Value == c.PrimaryKey && findRow(conn, sd, t, c.PrimaryKey) == null)
                    store.NewRow(t, stamp, c.PrimaryKey);
            }
            foreach (var c in changes)
            {
                var key = appliedKey(conn, sd, c);
                if (!store.St.Applied.TryGetValue(key, out var done))
                {
                    done = applyOne(conn, sd, c, stamp);
                    if (done.Status != Status.Error)
                        store.St.Applied[key] = done;
                }
                c.Status = done.Status;
                c.Message = done.Message;
            }
            return changes;
        }

        static bool isNew(string key) => key?.StartsWith(Table.NEW_RECORD_PREFIX) == true;

        static Done error(string msg) => new Done { Status = Status.Error, Message = msg };

        Row findRow(ConnDef conn, SyncData sd, TableDef t, string key)
        {
            if (key == null || isNew(key) && !store.St.NewKeys.TryGetValue(newKeyId(conn, sd, t.Name, key), out key))
                return null;
            return store.St.Rows[t.Name].TryGetValue(key, out var r) ? r : null;
        }

        /// <summary>
        /// The changes of a record created on the device come back as Deleted (the client drops
        /// its temporary row) while the new row with its real key goes out in the tables.
        /// </summary>
        Done applyOne(ConnDef conn, SyncData sd, Change c, string stamp)
        {
            if (c.ColumnName == null || c.ColumnName.StartsWith(Table.DEL_RECORD_PREFIX))
                return new Done { Status = Status.Done, Message = "" };
            var t = store.Def(c.TableName);
            if (t == null)
                return error("Unknown table " + c.TableName);
            var col = t.Col(c.ColumnName);
            if (col < 0)
                return error($"Unknown column {c.ColumnName} in table {c.TableName}");
            var row = findRow(conn, sd, t, c.PrimaryKey);
            if (row == null && isNew(c.PrimaryKey) && !c.Deleted)
            {
                string father = null;
                if (t.Fk >= 0)
                {
                    var f = store.Def(t.FatherName);
                    var frow = f == null ? null : findRow(conn, sd, f, c.FatherKey);
                    if (frow == null || frow.del)
                        return error($"The parent record {c.FatherKey} of this record does not exist");
                    father = frow.d[f.Pk];
                }
                row = store.NewRow(t, stamp);
                if (t.Fk >= 0)
                    row.d[t.Fk] = father;
                store.St.NewKeys[newKeyId(conn, sd, t.Name, c.PrimaryKey)] = row.d[t.Pk];
            }
            if (row == null || row.del)
                return c.Deleted && row != null ? new Done { Status = Status.Done, Message = "" } : error($"Record {c.PrimaryKey} does not exist in {c.TableName}");
            var done = new Done { Status = isNew(c.PrimaryKey) ? Status.Deleted : Status.Done, Message = "" };
            if (c.Deleted)
            {
                row.del = true;
                row.s = stamp;
                return done;
            }
            if (col == t.Pk || col == t.Fk || c.HideInLog && c.Value == c.OrigValue)
                return done;
            var value = c.Value;
            if (c.HasFile && !string.IsNullOrEmpty(c.FileId))
            {
                value = docs.KeepUpload(c.FileId, c.FileName);
                if (value == null)
                    return error($"The file {c.FileName} was not received");
            }
            row.d[col] = value;
            row.s = stamp;
            store.MapBack(t, row, col, stamp);
            return done;
        }

        /// <summary>
        /// The data set's rules for the rows this request changed: columns copied from a matching
        /// row of another table while empty, a product of columns, and a parent's sum over its
        /// live children.
        /// </summary>
        void Calculate(string stamp)
        {
            foreach (var (name, rule) in store.Set.Rules)
            {
                var t = store.Def(name);
                foreach (var r in store.St.Rows[name].Values.Where(r => r.s == stamp && !r.del))
                {
                    if (rule.Copy != null && store.Def(rule.Copy.From) is TableDef from)
                    {
                        var src = store.Live(from.Name).Select(x => x.r).FirstOrDefault(x => x.d[from.Col(rule.Copy.Match)] == r.d[t.Col(rule.Copy.Match)]);
                        foreach (var c in rule.Copy.Columns.Where(c => src != null && string.IsNullOrEmpty(r.d[t.Col(c)])))
                            r.d[t.Col(c)] = src.d[from.Col(c)];
                    }
                    foreach (var (target, factors) in rule.Product)
                        r.d[t.Col(target)] = factors.Aggregate(1.0, (v, f) => v * Documents.Number(r.d[t.Col(f)])).ToString(CultureInfo.InvariantCulture);
                }
                foreach (var (target, sum) in rule.Sum)
                {
                    var child = store.Def(sum[0]);
                    var parents = store.St.Rows[child.Name].Values.Where(c => c.s == stamp).Select(c => c.d[child.Fk]).ToHashSet();
                    foreach (var p in store.St.Rows[name].Values.Where(p => !p.del && (p.s == stamp || parents.Contains(p.d[t.Pk]))))
                    {
                        var total = store.Live(child.Name).Where(x => x.r.d[child.Fk] == p.d[t.Pk]).Sum(x => Documents.Number(x.r.d[child.Col(sum[1])])).ToString(CultureInfo.InvariantCulture);
                        if (p.d[t.Col(target)] != total)
                        {
                            p.d[t.Col(target)] = total;
                            p.s = stamp;
                        }
                    }
                }
            }
        }

        ActionDef def(string name) => store.Set.ServerActions.TryGetValue(name ?? "", out var a) ? a : null;

        (TableDef, Row) record(ConnDef conn, SyncData sd, ActionRequest req)
        {
            var t = store.Def(req.TableName);
            var r = t == null ? null : findRow(conn, sd, t, req.PrimaryKey);
            return (t, r == null || r.del ? null : r);
        }

        /// <summary>
        /// A non-report action runs after the changes, so it sees a record created in the same
        /// request under its real key. Only "Set" actions change data; the others answer as their
        /// report-only form does.
        /// </summary>
        ServerMessage Run(ConnDef conn, SyncData sd, string stamp)
        {
            var req = sd.ActionRequest;
            if (req.ActionName == "ChangePassword")
                return changePassword(conn, req);
            if (def(req.ActionName)?.Kind == "Payment" && input(req, "creditcardurl") is string paid)
                return payment(conn, sd, stamp, paid);
            if (req.ActionName != "_AutoFetch" && def(req.ActionName)?.Kind != "Set")
                return Report(conn, sd, null);
            var (t, r) = record(conn, sd, req);
            if (r == null)
                return message($"Record {req.PrimaryKey} does not exist in {req.TableName}");
            // _AutoFetch asks for one record the device lacks: stamping it puts it in this delta.
            r.s = stamp;
            if (req.ActionName == "_AutoFetch")
                return message("");
            foreach (var kv in def(req.ActionName).Set)
                if (t.Col(kv.Key) >= 0)
                    r.d[t.Col(kv.Key)] = fill(req, kv.Value);
            return message("OK");
        }

        /// <summary>
        /// The page the card company sent the device to at the end of a payment: ok.html with the
        /// transaction, which is kept as a row of the action's table for the record, or fail.html.
        /// </summary>
        ServerMessage payment(ConnDef conn, SyncData sd, string stamp, string url)
        {
            var (t, r) = record(conn, sd, sd.ActionRequest);
            var tx = url.Contains("ok.html") ? System.Text.RegularExpressions.Regex.Match(url, "PelecardTransactionId=([^&]*)").Groups[1].Value : "";
            if (r == null || tx.Length == 0)
                return message("The payment was not completed");
            var p = store.Def(def(sd.ActionRequest.ActionName).Table);
            var row = store.NewRow(p, stamp);
            row.d[p.Col("DocNo")] = r.d[t.Id];
            row.d[p.Col("TransactionId")] = tx;
            return message($"Payment {tx} received for {r.d[t.Id]}");
        }

        ServerMessage changePassword(ConnDef conn, ActionRequest req)
        {
            var old = store.PasswordOf(conn);
            if (!string.IsNullOrEmpty(old) && old != (input(req, "OldPassword") ?? ""))
                return message("The current password is wrong");
            var pwd = input(req, "NewPassword") ?? "";
            if (pwd != (input(req, "ConfirmPassword") ?? ""))
                return message("The new passwords do not match");
            store.St.Passwords[conn.Id] = pwd;
            return message("OK");
        }

        /// <summary>
        /// Report-only actions change nothing: a document of the current record (a signature
        /// document names the PDF first; asked with the list's fields as parameters, as a list
        /// prepares its documents to sign, the PDF alone), rows found by a search in their Text
        /// columns (those the list matches) sent back under the search table's name, a chart, a card
        /// payment page, or an online list query.
        /// </summary>
        ServerMessage Report(ConnDef conn, SyncData sd, List<Table> tables)
        {
            var req = sd.ActionRequest;
            if (req.ActionName.StartsWith("@LQ/"))
                return docs.ListQuery(req.ActionName.Substring(4), req);
            var a = def(req.ActionName);
            var (t, r) = record(conn, sd, req);
            switch (a?.Kind)
            {
                case "Document":
                case "Signature":
                    if (r == null)
                        return message($"Record {req.PrimaryKey} does not exist in {req.TableName}");
                    var (html, pdf) = docs.Document(docs.ActionTitle(req.ActionName), t, r);
                    if (a.Kind == "Signature" && req.HasParameter)
                        return message(pdf, 1);
                    return message(a.Kind == "Signature" ? pdf + "\n" + html : html + "\n" + pdf, 1);
                case "Search":
                    var text = (input(req, "LastSearchText") ?? req.InputFields?.FirstOrDefault()?.Value ?? "").ToLowerInvariant();
                    var found = store.Live(a.Table).Where(x => x.r.d.Where((v, i) => x.t.Cols[i].Type == ColType.Text).Any(v => v != null && v.ToLowerInvariant().Contains(text)));
                    tables?.Add(Store.ToTable(store.Def(a.Table), found.Select(x => new TableRow { RawData = (string[])x.r.d.Clone(), Op = CrudOp.Insert }),
                        string.IsNullOrEmpty(req.SearchTable) ? a.Table : req.SearchTable));
                    return message("OK");
                case "Chart":
                    return message(docs.Chart(docs.ActionTitle(req.ActionName), a), 1);
                case "Payment":
                    if (r == null)
                        return message($"Record {req.PrimaryKey} does not exist in {req.TableName}");
                    return message(baseUrl + "/payment?doc=" + Uri.EscapeDataString(r.d[t.Id]), 1);
            }
            return message("Unknown action " + req.ActionName);
        }
    }
}
