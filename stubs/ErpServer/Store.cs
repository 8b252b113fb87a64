// Stands in for the ERP server's database: the company data the replacement server keeps in
// files of its own (state.json in the data directory), seeded from the shipped data set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Start;

namespace PriraLix.MobileErp.ErpServer
{
    public class ColumnDef
    {
        public string Name { get; set; }
        public string Type { get; set; } = "Str";
        public bool IsPK { get; set; }
        public bool IsFK { get; set; }
        public bool IsUrl { get; set; }
        public bool IsFileDesc { get; set; }
        public bool IsDeletionMarker { get; set; }
        public bool IsId { get; set; }
        public bool IncludeAlways { get; set; }
        public bool IsLongitude { get; set; }
        public bool IsLatitude { get; set; }
        public int Decimal { get; set; }
        public bool HideInTableMode { get; set; }
    }

    public class TableDef
    {
        public string Name { get; set; }
        public string FatherName { get; set; } = "";
        public List<ColumnDef> Columns { get; set; } = new List<ColumnDef>();
        public List<TableKey> Keys { get; set; } = new List<TableKey>();
        public List<string[]> Rows { get; set; } = new List<string[]>();
        /// <summary>
        /// A design table (Sys*) shows the rows of the definition table Of: a row's key joins its
        /// Key columns with Join, and Map names the definition column behind each of its columns.
        /// </summary>
        public string Of { get; set; }
        public List<string> Key { get; set; }
        public string Join { get; set; } = ":";
        public Dictionary<string, string> Map { get; set; } = new Dictionary<string, string>();
        internal List<TableColumn> Cols;
        internal int Pk, Fk, Id;
        internal int Col(string name) => Cols.FindIndex(c => c.Name == name);
    }

    public class ConnDef
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Login { get; set; }
        public string Password { get; set; } = "";
        public string PasswordHint { get; set; } = "";
        public string AppName { get; set; } = "";
        public string CustomerCode { get; set; } = "";
        /// <summary>
        /// "company:ini": how links to the ERP's pages name this connection.
        /// </summary>
        public string IdToRunFromURL { get; set; } = "";
        /// <summary>
        /// Single sign-on by the sign-in stand-in (SignIn), whose BaseUrl is this server's address.
        /// </summary>
        public UserOidcDefs OidcDefs { get; set; }
        /// <summary>
        /// The ERP runs this connection in debug mode: every sync says so (DebugNeeded).
        /// </summary>
        public bool Debug { get; set; }
        /// <summary>
        /// A developer connection gets the rows of the design tables (Sys*), which offers the app's
        /// designer; the others get those tables empty.
        /// </summary>
        public bool Developer { get; set; }
    }

    /// <summary>
    /// The newest version of an app for a platform, as the version check names them, and the
    /// address it is installed from.
    /// </summary>
    public class VersionDef
    {
        public string App { get; set; }
        public string Platform { get; set; }
        public string Name { get; set; }
        public string Date { get; set; }
        public string Url { get; set; }
    }

    public class UserDef
    {
        public string Phone { get; set; }
        public string Email { get; set; }
        public bool Enterprise { get; set; }
        public List<ConnDef> Connections { get; set; } = new List<ConnDef>();
    }

    public class ListQueryDef
    {
        public string Table { get; set; }
        public List<string> Columns { get; set; }
        public Dictionary<string, string> Where { get; set; } = new Dictionary<string, string>();
    }

    public class CopyRule
    {
        public string From { get; set; }
        public string Match { get; set; }
        public List<string> Columns { get; set; }
    }

    public class RuleDef
    {
        public CopyRule Copy { get; set; }
        public Dictionary<string, List<string>> Product { get; set; } = new Dictionary<string, List<string>>();
        public Dictionary<string, List<string>> Sum { get; set; } = new Dictionary<string, List<string>>();
    }

    public class Dataset
    {
        public string ServerVersion { get; set; } = "4.1.0.0";
        public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();
        public List<UserDef> Users { get; set; } = new List<UserDef>();
        public string[] Sns { get; set; }
        public List<VersionDef> Versions { get; set; } = new List<VersionDef>();
        public Dictionary<string, ListQueryDef> ListQueries { get; set; } = new Dictionary<string, ListQueryDef>();
        public Dictionary<string, ActionDef> ServerActions { get; set; } = new Dictionary<string, ActionDef>();
        public Dictionary<string, RuleDef> Rules { get; set; } = new Dictionary<string, RuleDef>();
        public List<TableDef> Tables { get; set; } = new List<TableDef>();
    }

    public class Row
    {
        public string[] d { get; set; }
        public string s { get; set; }
        public string c { get; set; }
        public bool del { get; set; }
    }

    public class Done
    {
        public Status Status { get; set; }
        public string Message { get; set; }
    }

    public class State
    {
        public string DatasetHash { get; set; }
        public string SchemaStamp { get; set; }
        public string Clock { get; set; }
        public Dictionary<string, Dictionary<string, Row>> Rows { get; set; } = new Dictionary<string, Dictionary<string, Row>>();
        public Dictionary<string, long> NextKey { get; set; } = new Dictionary<string, long>();
        public Dictionary<string, string> NewKeys { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, Done> Applied { get; set; } = new Dictionary<string, Done>();
        public Dictionary<string, string> Devices { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Passwords { get; set; } = new Dictionary<string, string>();
        public List<string> SyncLog { get; set; } = new List<string>();
    }

    /// <summary>
    /// The data set's definitions plus the rows as they stand now. Every row carries the stamp of
    /// the request that last changed it, and deleted rows stay as tombstones, so a sync can send
    /// exactly what changed after the client's timestamp. Callers lock the store.
    /// </summary>
    public class Store
    {
        public const string Format = SyncData.TimestampFormat;
        public readonly string DataDir, SetDir;
        public readonly Dataset Set;
        public readonly State St;
        readonly string statePath;
        static readonly JsonSerializerOptions jsonOpts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        public Store(string datasetPath, string dataDir)
        {
            DataDir = dataDir;
            SetDir = Path.GetDirectoryName(Path.GetFullPath(datasetPath));
            Directory.CreateDirectory(dataDir);
            var text = File.ReadAllText(datasetPath);
            Set = JsonSerializer.Deserialize<Dataset>(text, jsonOpts);
            foreach (var t in Set.Tables)
                prepare(t);
            var hash = StringCrypto.ComputeHash(text);
            statePath = Path.Combine(dataDir, "state.json");
            if (File.Exists(statePath))
                St = JsonSerializer.Deserialize<State>(File.ReadAllText(statePath), jsonOpts);
            // A changed data set is a schema change: the rows are seeded anew and every client
            // gets a full rebuild at its next sync.
            if (St == null || St.DatasetHash != hash)
            {
                var clock = St?.Clock;
                St = new State { DatasetHash = hash, Clock = clock };
                St.SchemaStamp = Tick();
                foreach (var t in Set.Tables)
                {
                    var rows = St.Rows[t.Name] = new Dictionary<string, Row>();
                    foreach (var r in t.Rows)
                    {
                        var d = new string[t.Cols.Count];
                        for (int i = 0; i < d.Length; i++)
                            d[i] = i < r.Length ? resolveEnum(r[i]) : t.Cols[i].IsDeletionMarker ? "0" : null;
                        rows[d[t.Pk]] = new Row { d = d, s = St.SchemaStamp, c = St.SchemaStamp };
                    }
                }
                foreach (var t in Set.Tables.Where(t => t.Of != null))
                    foreach (var src in St.Rows[t.Of].Values)
                    {
                        var d = t.Cols.Select(c => c.IsDeletionMarker ? "0" : t.Map.TryGetValue(c.Name, out var m) ? src.d[Def(t.Of).Col(m)] : null).ToArray();
                        d[t.Pk] = designKey(t, src);
                        St.Rows[t.Name][d[t.Pk]] = new Row { d = d, s = St.SchemaStamp, c = St.SchemaStamp };
                    }
                Save();
            }
        }

        /// <summary>
        /// Turns the data set's column list into the models' columns. Every table gets the
        /// _DeletionMarker_ column the client adds anyway, so streamed rows keep their width.
        /// </summary>
        static void prepare(TableDef t)
        {
            if (!t.Columns.Any(c => c.Name == "_DeletionMarker_"))
                t.Columns.Add(new ColumnDef { Name = "_DeletionMarker_", Type = "Bool", IsDeletionMarker = true });
            t.Cols = t.Columns.Select(column).ToList();
            t.Pk = t.Cols.FindIndex(c => c.IsPK);
            t.Fk = t.Cols.FindIndex(c => c.IsFK);
            t.Id = t.Cols.FindIndex(c => c.IsId);
        }

        /// <summary>
        /// A cell written "$ListType.ListTable" in the data set stands for that member's number in
        /// the models' enum, so the data set never fixes enum numbers of its own.
        /// </summary>
        static string resolveEnum(string v)
        {
            if (v == null || !v.StartsWith("$") || !v.Contains('.'))
                return v;
            var parts = v.Substring(1).Split('.');
            var type = typeof(SyncData).Assembly.GetType("PriraLix.MobileErp.Models." + parts[0]);
            return type == null ? v : Convert.ToInt64(Enum.Parse(type, parts[1])).ToString(CultureInfo.InvariantCulture);
        }

        string designKey(TableDef t, Row src) => string.Join(t.Join, t.Key.Select(k => src.d[Def(t.Of).Col(k)]));

        /// <summary>
        /// A design table's changed column goes on to the definition rows it shows. A design row
        /// that shows none yet (a command the designer added) gets its definition row, keyed as the
        /// design row is, with the Key columns its key names.
        /// </summary>
        public void MapBack(TableDef t, Row row, int col, string stamp)
        {
            if (t.Of == null || !t.Map.TryGetValue(t.Cols[col].Name, out var m) || t.Key.Contains(m))
                return;
            var rows = St.Rows[t.Of].Values.Where(r => designKey(t, r) == row.d[t.Pk]).ToList();
            if (rows.Count == 0)
            {
                var added = NewRow(Def(t.Of), stamp, row.d[t.Pk]);
                var parts = row.d[t.Pk].Split(t.Join);
                for (int i = 0; i < t.Key.Count && i < parts.Length; i++)
                    added.d[Def(t.Of).Col(t.Key[i])] = parts[i];
                rows.Add(added);
            }
            foreach (var src in rows)
            {
                src.d[Def(t.Of).Col(m)] = row.d[col];
                src.s = stamp;
            }
        }

        public void Save()
        {
            var tmp = statePath + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(St));
            File.Move(tmp, statePath, true);
        }

        /// <summary>
        /// The server clock moves at least one second per call, so a stamp given to changed rows is
        /// always later than any timestamp a client already holds, and a timestamp handed out
        /// afterwards covers them.
        /// </summary>
        public string Tick()
        {
            var now = DateTime.Now;
            now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
            if (parse(St.Clock) is DateTime last && now <= last)
                now = last.AddSeconds(1);
            return St.Clock = now.ToString(Format, CultureInfo.InvariantCulture);
        }

        static DateTime? parse(string ts) =>
            DateTime.TryParseExact(ts, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

        public TableDef Def(string name) => Set.Tables.FirstOrDefault(t => t.Name == name);

        public IEnumerable<(TableDef t, Row r)> Live(string table)
        {
            var t = Def(table);
            return t == null ? Enumerable.Empty<(TableDef, Row)>() : St.Rows[table].Values.Where(r => !r.del).Select(r => (t, r));
        }

        /// <summary>
        /// A full rebuild when the client has never synced, holds a timestamp this server never
        /// gave, or synced before the last schema change.
        /// </summary>
        public bool NeedsRebuild(string clientTs)
        {
            var ts = parse(clientTs);
            return ts == null || ts > parse(St.Clock) || ts < parse(St.SchemaStamp);
        }

        /// <summary>
        /// All tables with their live rows (rebuild), or only rows changed after the timestamp
        /// (delta: rows new to the client as Insert, changed ones as Replace, deleted ones as
        /// Delete), leaving out unchanged tables. The design tables have rows for a developer only.
        /// </summary>
        public List<Table> Tables(string since, bool developer)
        {
            var list = new List<Table>();
            foreach (var def in Set.Tables)
            {
                var rows = St.Rows[def.Name].Values.Where(r => (developer || !def.Name.StartsWith("Sys")) && (since == null ? !r.del : string.CompareOrdinal(r.s, since) > 0)).ToList();
                if (since != null && rows.Count == 0)
                    continue;
                list.Add(ToTable(def, rows.Select(r => new TableRow { RawData = (string[])r.d.Clone(), Op = r.del ? CrudOp.Delete : since == null || string.CompareOrdinal(r.c, since) > 0 ? CrudOp.Insert : CrudOp.Replace })));
            }
            return list;
        }

        static TableColumn column(ColumnDef c) => new TableColumn
        {
            Name = c.Name, Type = Enum.Parse<ColType>(c.Type), IsPK = c.IsPK, IsFK = c.IsFK, IsUrl = c.IsUrl, IsFileDesc = c.IsFileDesc,
            IsDeletionMarker = c.IsDeletionMarker, IsId = c.IsId, IncludeAlways = c.IncludeAlways,
            IsLongitude = c.IsLongitude, IsLatitude = c.IsLatitude, Decimal = c.Decimal, HideInTableMode = c.HideInTableMode
        };

        public static Table ToTable(TableDef def, IEnumerable<TableRow> rows, string name = null)
        {
            var t = new Table();
            foreach (var c in def.Columns)
                t.Columns.Add(column(c));
            t.Name = name ?? def.Name;
            t.FatherName = def.FatherName ?? "";
            t.Keys.AddRange(def.Keys);
            foreach (var r in rows)
                t.Rows.Add(r);
            return t;
        }

        ConnDef findConn(string id) => Set.Users.SelectMany(u => u.Connections).FirstOrDefault(c => c.Id == id);

        public string PasswordOf(ConnDef c) => St.Passwords.TryGetValue(c.Id, out var p) ? p : c.Password;

        /// <summary>
        /// Checks the identity a request carries (and the bearer token of a single sign-on
        /// connection); returns the error text or null.
        /// </summary>
        public string Authenticate(ConnectionParameters p, string bearer, out ConnDef conn)
        {
            conn = findConn(p?.ClientId);
            if (conn == null)
                return "Unknown connection " + p?.ClientId;
            if (!string.Equals(conn.Login, p.Login, StringComparison.OrdinalIgnoreCase))
                return "Unknown user " + p.Login;
            var pwd = PasswordOf(conn);
            if (!string.IsNullOrEmpty(pwd) && pwd != p.Password)
                return "Wrong password";
            if (conn.OidcDefs != null && !SignIn.Accepts(conn, bearer))
                return "You were not authorized to access this server. Please contact your system administrator";
            return null;
        }

        /// <summary>
        /// A new row gets the next free number as its key (above every numeric key there is) and,
        /// when it has an id column, that number as its document id too. A record the device keyed
        /// itself keeps that key.
        /// </summary>
        public Row NewRow(TableDef t, string stamp, string key = null)
        {
            if (!St.NextKey.TryGetValue(t.Name, out var next))
                next = St.Rows[t.Name].Keys.Select(k => long.TryParse(k, out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
            St.NextKey[t.Name] = next + 1;
            var d = new string[t.Cols.Count];
            for (int i = 0; i < d.Length; i++)
                d[i] = t.Cols[i].Type.sqlType() == "boolint" ? "0" : null;
            d[t.Pk] = next.ToString(CultureInfo.InvariantCulture);
            if (t.Id >= 0)
                d[t.Id] = d[t.Pk];
            if (key != null)
                d[t.Pk] = key;
            var r = new Row { d = d, s = stamp, c = stamp };
            St.Rows[t.Name][d[t.Pk]] = r;
            return r;
        }
    }
}
