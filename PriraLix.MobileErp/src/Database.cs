/*
 * Keeps the app's single local SQLite connection, which is opened once by the static constructor.
 * It creates the schema on a fresh file, or runs a chain of version-gated migrations on an
 * existing one. The file also stores favorites, location fixes and a timestamped Log table, and
 * reads the Connection table into Connection objects. Nearly every method goes through the shared
 * dbConnection field, so it has to be open first; Close nulls it and a later OpenDatabase call
 * reopens it. During migration, ReKeyDatabase decrypts stored column values, creates the Log
 * table, imports log files and then calls Rekey.
 */
namespace PriraLix.MobileErp {
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime;
    using System.Text;
    using System.Threading.Tasks;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public static class Database {
        /// <summary>
        /// Fixed-width fields run from year down to ten-thousandths of a second, so string order
        /// matches time order. The Log queries depend on that when they compare Timestamp with &lt;
        /// and &gt;=. Each value is also the Log table's primary key.
        /// </summary>
        static private string LogTimestampFormat = "yyyy-MM-dd HH:mm:ss:ffff";
        /// <summary>
        /// Cached answer to whether the Log table can be used. Null means not yet checked;
        /// LogExists fills it in and createLog sets it to true.
        /// </summary>
        static private bool? logExists = null;
        /// <summary>
        /// Suffix added to a connection name to form the Preference key that records that
        /// UpdateFilesPath has already run for that connection.
        /// </summary>
        public const string FilesPathUpdated = "FilesPathUpdated";
        /// <summary>
        /// Set by OpenDatabase and cleared by Close. The wrappers and several other members use
        /// null checks so they do nothing while it is unset, but many private helpers call it
        /// directly.
        /// </summary>
        private static PriraLix.MobileErp.ISQLite dbConnection { get; set; }

        public static void ClearQueryCache() {
            dbConnection?.ClearQueryCache();
        }

        public static void DeleteDB(string dbName) {
            dbConnection?.DeleteDB(dbName);

        }

        public static bool DBExists(string filename) {
            // Returns false when no connection has been created yet, not only when the file is
            // absent.
            return dbConnection?.DBExists(filename) ?? false;
        }

        /// <summary>
        /// Runs the first time any member of the class is used, so the database is opened before
        /// any query.
        /// </summary>
        static Database() {
            OpenDatabase();
        }

        /// <summary>
        /// Reads SQLite's user_version header value, which SetSchemaVersion writes. No row, a null
        /// result or any exception all give 0.
        /// </summary>
        public static int GetSchemaVersion() {
            try {
                var schemaVersionResult = dbConnection.ExecuteQuery("pragma user_version", typeof(Int32));
                List<List<Object>> res = null;
                if (schemaVersionResult != null) {
                    res = schemaVersionResult.ToList();
                }
                if (res != null && res.Count > 0) {
                    // The query returns one row with one column; the first cell is the version
                    // number.
                    return res.Select(v => (int)v[0]).FirstOrDefault();
                }
                return 0;
            }
            catch (Exception) {
                return 0;
            }
        }

        /// <summary>
        /// Always writes 29, the version at which the migration chain in OpenDatabase stops running
        /// steps. A database left at 29 skips every branch on the next open.
        /// </summary>
        public static void SetSchemaVersion() {
            dbConnection.ExecuteNonQuery("pragma user_version = " + 29.ToString());
        }

        /// <summary>
        /// Uses "if not exists", so it can run on a database that already has the table. Setting
        /// the cache to true lets logging start at once, even before the schema version reaches 25.
        /// </summary>
        private static void createLog() {
            dbConnection.ExecuteNonQuery("create table if not exists \"Log\"(\"Timestamp\" varchar primary key not null, \"Id\" varchar , \"Name\" varchar , \"Message\" varchar, \"Type\" varchar, \"LastMessage\" boolint)");
            logExists = true;
        }

        /// <summary>
        /// With no open connection the answer is false and is not cached. After that, schema
        /// version 25 or higher counts as having the table, because the migration branches below 25
        /// call createLog through ReKeyDatabase.
        /// </summary>
        private static bool LogExists() {
            if (dbConnection == null) {
                return false;
            }
            if (logExists == null) {
                logExists = GetSchemaVersion() >= 25;
            }
            return logExists.Value;

        }

        /// <summary>
        /// Uses the current local time as the row key; Files2Log calls the private overload with
        /// times read from a file.
        /// </summary>
        public static void AddLog(string type, string message, bool lastmessage) {
            AddLog(type, message, lastmessage, DateTime.Now);
        }

        /// <summary>
        /// With no Log table the message goes to a crash file instead. Otherwise a row is keyed by
        /// the timestamp, and a second message at the same ten-thousandth of a second is joined
        /// onto that row rather than creating a new one.
        /// </summary>
        private static void AddLog(string type, string message, bool lastmessage, DateTime dt) {
            if (!LogExists()) {
                DependencyService.Get<IFileManagement>().CreateCrashFile("crashlog.txt", message);
                return;
            }
            String name = string.Empty;
            string Id = string.Empty;
            // Two calls inside the same 0.1 ms tick format to the same string, so the second one
            // takes the update path below.
            string ts = dt.ToString(LogTimestampFormat);
            // Id and Name stay empty strings when there is no valid active connection.
            if (Connection.IsActiveAndValid) {
                name = Connection.ActiveConnection.Name; Id = Connection.ActiveConnection.Id;
            }
            List<List<object>> oldrecords = null;
            var res = dbConnection?.ExecuteQuery("select Message from Log where Timestamp = ?", ts, typeof(string));
            if (res != null) {
                oldrecords = res.ToList();
            }
            // If a row with this timestamp exists, the new text is appended after a newline. For
            // example, "A" then "B" in the same tick leave one row reading "A\nB".
            if (oldrecords != null && oldrecords.Count() > 0) {
                string OldMessage = oldrecords[0].ElementAt(0) as string;
                dbConnection.ExecuteNonQuery("update Log set message = ? where Timestamp= ?", OldMessage + "\n" + message, ts);
                return;
            }
            // "insert or replace" keeps the primary key unique if a row with this timestamp
            // appears between the select and the insert.
            dbConnection?.ExecuteNonQuery("insert or replace into Log (Timestamp, Id, Name, Message, Type, LastMessage) values (?, ?, ?, ?, ?, ?)", ts, Id, name, message, type, lastmessage);
        }
        /// <summary>
        /// Keeps the whole previous calendar month and the current month. It takes the first day of
        /// this month, steps back one month, and deletes every row older than that.
        /// </summary>
        private static void CleanLog() {
            if (!LogExists()) {
                return;
            }
            DateTime dt = DateTime.Now;
            DateTime dt2 = new DateTime(dt.Year, dt.Month, 1);
            dt2 = dt2.AddMonths(-1);
            string caldt = dt2.ToString(LogTimestampFormat);
            dbConnection.ExecuteNonQuery("delete from Log where Timestamp < ?", caldt);
        }

        /// <summary>
        /// Only rows flagged LastMessage from the last ten minutes are included, oldest first, each
        /// followed by CRLF. With no table or no rows the result is an empty string.
        /// </summary>
        public static string LastMinutesLog() {
            if (!LogExists()) {
                return string.Empty;
            }
            DateTime dt = DateTime.Now.AddMinutes(-10);
            string caldt = dt.ToString(LogTimestampFormat);
            // The string comparison works because both sides use LogTimestampFormat.
            List<List<object>> oldrecords = dbConnection.ExecuteQuery("select Message from Log where LastMessage = 1 and Timestamp >= ? order by TimeStamp", caldt, typeof(string)).ToList();
            if (oldrecords != null && oldrecords.Count() > 0) {
                StringBuilder sb = new StringBuilder();
                foreach (List<object> record in oldrecords) {
                    sb.Append((record.ElementAt(0) as string) + "\r\n");
                }
                return sb.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// current=true takes rows from the first day of this month onward; false takes only the
        /// previous calendar month. The text is returned and, when filename is non-empty, also
        /// written to that file, replacing its contents.
        /// </summary>
        public static string Log2File(bool current, string filename) {
            if (!LogExists()) {
                return string.Empty;
            }
            DateTime dt = DateTime.Now;
            // Midnight on the first day of this month is the lower bound for current=true and the
            // upper, exclusive bound for the previous month.
            DateTime dt2 = new DateTime(dt.Year, dt.Month, 1);
            string firstDayOfCurrentMonth = dt2.ToString(LogTimestampFormat);
            DateTime dt1 = dt2.AddMonths(-1);
            string firstDayOfPreviousMonth = dt1.ToString(LogTimestampFormat);

            IEnumerable<List<Object>> records = null;
            if (current) {
                records = dbConnection.ExecuteQuery("select Message from Log where Timestamp >= ? order by TimeStamp", firstDayOfCurrentMonth, typeof(string)).ToList();
            }
            else {
                records = dbConnection.ExecuteQuery("select Message from Log where Timestamp >= ? and Timestamp < ? order by TimeStamp", firstDayOfPreviousMonth, firstDayOfCurrentMonth, typeof(string)).ToList();
            }

            if (records != null && records.Count() > 0) {
                StringBuilder sb = new StringBuilder();
                foreach (List<object> record in records) {
                    sb.Append((record.ElementAt(0) as string) + "\r\n");
                }
                // A row whose Message is not a string still adds CRLF, so this check only catches
                // a builder that is truly empty.
                if (String.IsNullOrEmpty(sb.ToString())) {
                    return string.Empty;
                }
                if (!String.IsNullOrEmpty(filename)) {
                    File.WriteAllText(filename, sb.ToString());
                }
                return sb.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Imports the current and previous log files into the Log table, then deletes the
        /// last-client-messages file without importing it.
        /// </summary>
        private static void Files2Log() {
            Files2Log(Logger.CurrentLogFileName);
            Files2Log(Logger.PreviousLogFileName);
            var fm = DependencyService.Get<IFileManagement>();
            // LogsPath comes from the platform's IFileManagement service, which is also used to
            // delete the file.
            String lastClientMessagesFile = Path.Combine(fm.LogsPath, Logger.LastClientMessagesFileName);
            fm.DeleteFile(lastClientMessagesFile);
        }


        /// <summary>
        /// Moves one log file into the Log table and then deletes the file. Without the table it
        /// does nothing. Any exception is swallowed and the file is kept, so a later call can try
        /// again.
        /// </summary>
        private static void Files2Log(String logname) {
            if (!LogExists()) {
                return;
            }
            try {
                IFileManagement fm = DependencyService.Get<IFileManagement>();
                var filename = Path.Combine(fm.LogsPath, logname);
                if (!File.Exists(filename)) {
                    return;
                }
                // A file with no lines has nothing to import and is removed at once.
                var oldLines = File.ReadAllLines(filename);
                if (oldLines.Length == 0) {
                    fm.DeleteFile(filename);
                    return;
                };
                // All rows for one file are written in one transaction, and the file is deleted
                // only after the transaction returns.
                RunInTransaction(() => {
                    StringBuilder sb = new StringBuilder();
                    DateTime dt = DateTime.MinValue;
                    foreach (var l in oldLines) {

                        // A line that Logger.IsTimeLine recognises as a time line starts a new
                        // entry; it returns DateTime.MinValue for any other line. Following lines
                        // are added to the current entry until the next time line.
                        DateTime t = Logger.IsTimeLine(l);
                        if (t != DateTime.MinValue) {
                            // Text gathered before the first time line is not written; sb.Clear
                            // below discards it when the first time line is found.
                            if (dt != DateTime.MinValue) {
                                if (!String.IsNullOrEmpty(sb.ToString())) {
                                    AddLog("Log", sb.ToString(), true, dt);
                                }
                            }
                            // Entries are keyed by the time read from the file, not by the import
                            // time. Entries with the same time are merged by AddLog.
                            dt = t;
                            sb.Clear();
                        }
                        sb.Append(l + "\r\n");
                    }
                    // Writes the last entry. If the file had no time line at all, this row gets
                    // DateTime.MinValue as its timestamp.
                    if (!String.IsNullOrEmpty(sb.ToString())) {
                        AddLog("Log", sb.ToString(), true, dt);
                    }
                });
                fm.DeleteFile(filename);
            }
            catch (Exception) {
            }

        }

        /// <summary>
        /// Migration step. It decrypts stored columns, creates the Log table, imports log files,
        /// and then calls Rekey with encrypted set to false. The order matters, because Files2Log
        /// needs the Log table that createLog makes.
        /// </summary>
        public static void ReKeyDatabase(int version = 0) {
            ClearText();
            createLog();
            Files2Log();
            Rekey(encrypted: false);
        }



        /// <summary>
        /// Rewrites each listed column in place with its Decrypt result inside one transaction.
        /// Rows are found by their old stored values, so each update's where clause uses the values
        /// that were just read.
        /// </summary>
        private static void ClearText() {
            RunInTransaction(() => {
                var cpResults = dbConnection.ExecuteQuery("select ConnectionName, PageName from ConnectionPages", typeof(String), typeof(String)).ToList();
                if (cpResults != null && cpResults.Count() > 0) {
                    foreach (var cp in cpResults) {
                        var cnName = cp.ElementAt(0) as string;
                        var pgName = cp.ElementAt(1) as string;
                        // The unique index on ConnectionName and PageName lets the old pair
                        // identify exactly one row.
                        dbConnection.ExecuteNonQuery("update ConnectionPages set ConnectionName = ?, PageName = ? where ConnectionName = ? and PageName = ?",
                            Decrypt(cnName), Decrypt(pgName), cnName, pgName);
                    }
                }
                var locLogResults = dbConnection.ExecuteQuery("select Longitude, Latitude, Timestamp from LocationLog", typeof(String), typeof(String), typeof(String)).ToList();
                if (locLogResults != null && locLogResults.Count() > 0) {
                    foreach (var ll in locLogResults) {
                        var longt = ll.ElementAt(0) as string;
                        var latt = ll.ElementAt(1) as string;
                        var tstamp = ll.ElementAt(2) as string;
                        // Timestamp is used as the key and is not passed through Decrypt; the
                        // unique LocationLog_Idx makes it identify one row.
                        dbConnection.ExecuteNonQuery("update LocationLog set Longitude = ?, Latitude = ? where Timestamp = ?",
                            Decrypt(longt), Decrypt(latt), tstamp);
                    }
                }
                // Phones is emptied instead of rewritten. This also switches the journal to WAL
                // inside this transaction.
                recreatePhones();

                var favResults = dbConnection.ExecuteQuery("select ConnectionName, CommandName, Title from Favorites", typeof(String), typeof(String), typeof(String)).ToList();
                if (favResults != null && favResults.Count() > 0) {
                    foreach (var fv in favResults) {
                        var cnName = fv.ElementAt(0) as string;
                        var cmName = fv.ElementAt(1) as string;
                        var title = fv.ElementAt(2) as string;
                        // Title is decrypted too but is not part of the where clause;
                        // ConnectionName and CommandName form the unique key.
                        dbConnection.ExecuteNonQuery("update Favorites set ConnectionName = ?, CommandName = ?, Title = ? where ConnectionName = ? and CommandName = ?",
                            Decrypt(cnName), Decrypt(cmName), Decrypt(title), cnName, cmName);
                    }
                }
                var connResults = dbConnection.ExecuteQuery("select URL, Login, Password, Name, PasswordHint, IdToRunFromURL, AppName, Id from Connection",
                    typeof(String), typeof(String), typeof(String), typeof(String), typeof(String), typeof(String), typeof(String), typeof(String)).ToList();
                if (connResults != null && connResults.Count() > 0) {
                    foreach (var cn in connResults) {
                        var url = cn.ElementAt(0) as string;
                        var login = cn.ElementAt(1) as string;
                        var password = cn.ElementAt(2) as string;
                        var cnName = cn.ElementAt(3) as string;
                        var passwordHint = cn.ElementAt(4) as string;
                        var idtoRunFromUrl = cn.ElementAt(5) as string;
                        var appName = cn.ElementAt(6) as string;
                        var id = cn.ElementAt(7) as string; // not encrypted
                        // A null Password stays null instead of being passed to Decrypt.
                        dbConnection.ExecuteNonQuery("update Connection set URL = ?, Login = ?, Password = ?, Name = ?, PasswordHint = ?, IdToRunFromURL = ?, AppName = ? where Id = ?",
                            Decrypt(url), Decrypt(login), password == null ? null : Decrypt(password), Decrypt(cnName), Decrypt(passwordHint), Decrypt(idtoRunFromUrl), Decrypt(appName), id);
                    }
                }
                var sortResults = dbConnection.ExecuteQuery("select ConnectionName, LIstName, ColumnName from ListSortFields",
                    typeof(String), typeof(String), typeof(String)).ToList();
                if (sortResults != null && sortResults.Count() > 0) {
                    foreach (var cn in sortResults) {
                        var cnName = cn.ElementAt(0) as string;
                        var lName = cn.ElementAt(1) as string;
                        var cName = cn.ElementAt(2) as string;
                        // Only ConnectionName and LIstName identify the row, so if two rows share
                        // that pair, every one of them gets the first row's decrypted ColumnName.
                        dbConnection.ExecuteNonQuery("update ListSortFields set ConnectionName = ?, LIstName = ?, ColumnName = ? where ConnectionName = ? and LIstName = ?",
                            Decrypt(cnName), Decrypt(lName), Decrypt(cName), cnName, lName);
                    }
                }
                var filterResults = dbConnection.ExecuteQuery("select ConnectionName, ListName from ListFilterFields",
                    typeof(String), typeof(String)).ToList();
                if (filterResults != null && filterResults.Count() > 0) {
                    foreach (var cn in filterResults) {
                        var cnName = cn.ElementAt(0) as string;
                        var lName = cn.ElementAt(1) as string;
                        dbConnection.ExecuteNonQuery("update ListFilterFields set ConnectionName = ?, ListName = ? where ConnectionName = ? and LIstName = ?",
                            Decrypt(cnName), Decrypt(lName), cnName, lName);
                    }
                }
                // Only the WorkingNowInConnection preference has its value decrypted; the key
                // itself is used unchanged.
                var prefResults = dbConnection.ExecuteQuery("select Key, Value from Preference where Key = ?",
                    "WorkingNowInConnection", typeof(String), typeof(String)).ToList();
                if (prefResults != null && prefResults.Count() > 0) {
                    foreach (var cn in prefResults) {
                        var key = cn.ElementAt(0) as string;
                        var value = cn.ElementAt(1) as string;
                        dbConnection.ExecuteNonQuery("update Preference set Value = ? where Key = ?",
                            Decrypt(value), key);
                    }
                }
            }
                   );
        }

        /// <summary>
        /// Gets the password from the platform's ISystemMethods service and does nothing when none
        /// is stored. The meaning of the encrypted flag belongs to the ISQLite implementation.
        /// </summary>
        public static void Rekey(bool encrypted = true) {
            string password = DependencyService.Get<ISystemMethods>().GetDBPassword();
            if (!String.IsNullOrEmpty(password)) {
                dbConnection.Rekey(password, encrypted);
            }

        }

        /// <summary>
        /// Returns true only on the call that actually creates and opens the connection; if it is
        /// already open it returns false and changes nothing.
        /// </summary>
        public static bool OpenDatabase() {
            if (dbConnection == null) {
                // NewInstance asks DependencyService for a fresh ISQLite object instead of a
                // shared one, so each reopen after Close gets its own connection object.
                dbConnection = DependencyService.Get<ISQLite>(DependencyFetchTarget.NewInstance);

                // Checked before OpenConnection, which can create the file, so it tells whether
                // the file existed before this call.
                bool wasPreviouslyOpened = DBExists("priralix.db3");
                // The first run stores a new random 32-hex-digit GUID as the password. Later runs
                // read the same value back.
                string password = DependencyService.Get<ISystemMethods>().GetDBPassword();
                if (String.IsNullOrEmpty(password)) {
                    password = Guid.NewGuid().ToString("N");
                    DependencyService.Get<ISystemMethods>().StoreDBPassword(password);
                }
                // An existing file whose header is plain SQLite is opened without a password. A
                // new file, or one that does not look plain, gets the stored password.
                dbConnection.OpenConnection("priralix.db3", wasPreviouslyOpened && !IsEncrypted() ? null : password);

                // Each branch below runs the steps needed from its version up to 29 and then
                // stamps 29. For example, version 19 takes the "< 20" branch: phones, sort and
                // filter tables, the two Connection columns, ReKeyDatabase, OAuth columns,
                // companies and CompanyCode.
                if (wasPreviouslyOpened) {
                    int schemaVersion = GetSchemaVersion();
                    // Below 15 the Themes tables are created from scratch; the "< 16" branch only
                    // updates their structure.
                    if (schemaVersion < 15) {
                        createThemes();
                        createLocationLog();
                        addServerVersion();
                        recreatePhones();
                        ListSortItems.CreateTable(dbConnection);
                        ListFilterItems.CreateTable(dbConnection);
                        addFullTraceFlag();
                        addServerType();
                        ReKeyDatabase(schemaVersion);
                        addOauthInfo();
                        createConnectionCompanies();
                        addCompanyCode();
                        SetSchemaVersion();
                    }
                    else if (schemaVersion < 16) {
                        updateThemeTableStructure();
                        createLocationLog();
                        addServerVersion();
                        recreatePhones();
                        ListSortItems.CreateTable(dbConnection);
                        ListFilterItems.CreateTable(dbConnection);
                        addFullTraceFlag();
                        addServerType();
                        ReKeyDatabase(schemaVersion);
                        addOauthInfo();
                        createConnectionCompanies();
                        addCompanyCode();
                        SetSchemaVersion();
                    }
                    else if (schemaVersion < 17) {
                        createLocationLog();
                        addServerVersion();
                        recreatePhones();
                        ListSortItems.CreateTable(dbConnection);
                        ListFilterItems.CreateTable(dbConnection);
                        addFullTraceFlag();
                        addServerType();
                        ReKeyDatabase(schemaVersion);
                        addOauthInfo();
                        createConnectionCompanies();
                        addCompanyCode();
                        SetSchemaVersion();
                    }
                    else if (schemaVersion < 18) {
                        createLocationLog();
                        recreatePhones();
                        ListSortItems.CreateTable(dbConnection);
                        ListFilterItems.CreateTable(dbConnection);
                        addFullTraceFlag();
                        addServerType();
                        ReKeyDatabase(schemaVersion);
                        addOauthInfo();
                        createConnectionCompanies();
                        addCompanyCode();
                        SetSchemaVersion();
                    }
                    else if (schemaVersion < 20) {
                        recreatePhones();
                        ListSortItems.CreateTable(dbConnection);
                        ListFilterItems.CreateTable(dbConnection);
                        addFullTraceFlag();
                        addServerType();
                        ReKeyDatabase(schemaVersion);
                        addOauthInfo();
                        createConnectionCompanies();
                        addCompanyCode();
                        SetSchemaVersion();
                    }
                    else if (schemaVersion < 21) {
                        recreatePhones();
                        ListSortItems.CreateTable(dbConnection);
                        ListFilterItems.CreateTable(dbConnection);
                        addFullTraceFlag();
                        addServerType();
                        ReKeyDatabase(schemaVersion);
                        addOauthInfo();
                        createConnectionCompanies();
                        addCompanyCode();
                        SetSchemaVersion();
                    }
                    else if (schemaVersion < 22) {
                        ListFilterItems.CreateTable(dbConnection);
                        addFullTraceFlag();
                        addServerType();
                        ReKeyDatabase(schemaVersion);
                        addOauthInfo();
                        createConnectionCompanies();
                        addCompanyCode();
                        SetSchemaVersion();
                    }
                    else if (schemaVersion < 23) {
                        addFullTraceFlag();
                        addServerType();
                        ReKeyDatabase(schemaVersion);
                        addOauthInfo();
                        createConnectionCompanies();
                        addCompanyCode();
                        SetSchemaVersion();
                    }
                    else if (schemaVersion < 24) {
                        addServerType();
                        ReKeyDatabase(schemaVersion);
                        addOauthInfo();
                        createConnectionCompanies();
                        addCompanyCode();
                        SetSchemaVersion();
                    }
                    else if (schemaVersion < 25) {
                        ReKeyDatabase(schemaVersion);
                        addOauthInfo();
                        createConnectionCompanies();
                        addCompanyCode();
                        SetSchemaVersion();
                    }
                    else if (schemaVersion < 26) {
                        updateThemeTableStructure();
                        addOauthInfo();
                        createConnectionCompanies();
                        addCompanyCode();
                        SetSchemaVersion();
                    }
                    else if (schemaVersion < 27) {
                        addOauthInfo();
                        createConnectionCompanies();
                        addCompanyCode();
                        SetSchemaVersion();
                    }
                    else if (schemaVersion < 28) {
                        createConnectionCompanies();
                        addCompanyCode();
                        SetSchemaVersion();
                    }
                    else if (schemaVersion < 29) {
                        addCompanyCode();
                        SetSchemaVersion();
                    }
                }
                else {
                    // A fresh file gets the Connection table with every column that the
                    // alter-table migrations add, so no add-column step is needed here.
                    dbConnection.ExecuteNonQuery("create table if not exists \"Connection\"(\"Id\" varchar primary key not null , \"Name\" varchar , \"URL\" varchar , \r\n                        \"IsCurrent\" integer , \"Login\" varchar , \"Password\" varchar, \"PasswordHint\" varchar , \"HasPassword\" boolint, \r\n                        \"PasswordHash\" varchar, \"SyncTimestamp\" varchar , \"MaxFileSize\" integer, \"ChecksumHash\" varchar, \"Timeout\" integer, \r\n                        \"IdToRunFromURL\" varchar, \"AppName\" varchar, \"ServerVersion\" varchar, \"NeedsFullChangeTrace\" boolint, \"ServerType\" varchar,\r\n                        \"OidcUserId\" varchar, \"OauthBaseUrl\" varchar, \"OauthScopes\" varchar, \"OidcIdentClaimType\" varchar, \"OauthClientId\" varchar, \"OauthTokenType\" integer,\r\n                        \"CompanyCode\" varchar\r\n                        )");
                    dbConnection.ExecuteNonQuery("create table if not exists \"Preference\"( \"Key\" varchar primary key not null, \"Value\" varchar )");
                    createFavoritesTable();
                    createPhoneTable();
                    createConnectionPages();
                    createThemes();
                    createLocationLog();
                    createLog();
                    recreatePhones();
                    createConnectionCompanies();
                    ListSortItems.CreateTable(dbConnection);
                    ListFilterItems.CreateTable(dbConnection);
                    // A new database is stamped 29 directly; the migration branches are only for
                    // files that already existed.
                    SetSchemaVersion();
                }
                // Runs after either path: the WAL checkpoint, then trimming of Log rows older than
                // the previous month.
                Checkpoint();
                CleanLog();
                return true;

            }
            return false;
        }

        /// <summary>
        /// Runs once per active connection, tracked by the Preference flag. It changes stored file
        /// values in pending changes and errors to bare file names.
        /// </summary>
        public static void UpdateFilesPath() {
            if (PriraLix.MobileErp.Connection.IsActiveAndValid && !Preference.GetState(Connection.ActiveConnection.Name + FilesPathUpdated, false)) {
                try {
                    // Union removes duplicates between errors and pending changes. A null
                    // AllErrors leaves the sequence null, so nothing is rewritten and the flag is
                    // not set.
                    var allErrorsAndChanges = Connection.ActiveConnection.AllErrors?.Union(Connection.ActiveConnection.AllPendingChanges)?.Where(ch => ch.HasFile);
                    if (allErrorsAndChanges != null) {
                        foreach (var change in allErrorsAndChanges) {
                            // For example, a stored value of "dir/sub/photo.jpg" becomes
                            // "photo.jpg". The change row is matched by its rowid.
                            change.Value = Path.GetFileName(change.Value);
                            Connection.ActiveConnection.ExecuteNonQuery("update Change set Value = ? where rowid = ?", change.Value, change.RowId);
                        }
                        // The flag is set only after every change was rewritten. If an exception
                        // skips this line, the next call tries again.
                        Preference.UpdateState(Connection.ActiveConnection.Name + FilesPathUpdated, true);
                    }
                }
                catch (Exception e) {
                    Logger.AddErrorToLog(e);
                }
            }

        }



        /// <summary>
        /// Creates both theme tables with unique indexes, then adds ColorNo and the ThemeIcons
        /// table, so a new database has the full theme structure.
        /// </summary>
        private static void createThemes() {
            dbConnection.ExecuteNonQuery("create table if not exists \"Themes\" (\"ThemeNo\" varchar, \"ThemeName\" varchar)");
            dbConnection.ExecuteNonQuery("create unique index if not exists \"Themes_Idx\" on \"Themes\" (\"ThemeNo\")");
            dbConnection.ExecuteNonQuery("create table if not exists \"ThemeItems\" (\"FatherKey\" varchar, \"Name\" varchar, \"Value\" varchar)");
            dbConnection.ExecuteNonQuery("create unique index if not exists \"ThemeItems_Idx\" on \"ThemeItems\" (\"FatherKey\", \"Name\")");
            updateThemeTableStructure();
        }

        /// <summary>
        /// The alter-table goes through the static ExecuteNonQuery wrapper, not dbConnection
        /// directly. The two create statements use "if not exists" and can be repeated.
        /// </summary>
        private static void updateThemeTableStructure() {
            ExecuteNonQuery("alter table \"Themes\" add column \"ColorNo\" varchar");
            dbConnection.ExecuteNonQuery("create table if not exists \"ThemeIcons\" (\"FatherKey\" varchar, \"Name\" varchar, \"Value\" varchar)");
            dbConnection.ExecuteNonQuery("create unique index if not exists \"ThemeIcons_Idx\" on \"ThemeIcons\" (\"FatherKey\", \"Name\")");
        }


        private static void createConnectionPages() {
            dbConnection.ExecuteNonQuery("create table if not exists \"ConnectionPages\" (\"ConnectionName\" varchar, \"PageName\" varchar)");
            dbConnection.ExecuteNonQuery("create unique index if not exists \"ConnectionPages_Idx\" on \"ConnectionPages\" (\"ConnectionName\", \"PageName\")");
        }

        private static void createConnectionCompanies() {
            dbConnection.ExecuteNonQuery("create table if not exists \"ConnectionCompanies\" (\"ConnectionId\" varchar, \"Company\" varchar)");
            dbConnection.ExecuteNonQuery("create unique index if not exists \"ConnectionCompanies_Idx\" on \"ConnectionCompanies\" (\"ConnectionId\", \"Company\")");
        }

        /// <summary>
        /// Wraps the delegate in one database transaction. ClearText and Files2Log use it so their
        /// writes are grouped.
        /// </summary>
        internal static void RunInTransaction(System.Action a) {
            dbConnection.RunInTransaction(a);
        }

        private static void transferSyncPhones() {
            var results = dbConnection.ExecuteQuery("select Key, Value from Preference where Key like 'PhoneSync_%'", typeof(String), typeof(String)).ToList();
            if (results != null) {
                foreach (List<object> pref in results) {
                    var b = true.ToString().Equals(pref.ElementAt(1));
                    var cn = (pref.ElementAt(0) as string).Replace("PhoneSync_", String.Empty);
                    Preference.UpdateState("CallerPopup" + cn, b);
                    Preference.UpdateState("Incoming" + cn, b);
                    Preference.UpdateState("Outgoing" + cn, b);

                }

            }

        }

        private static void encryptPhonesTable() {
        }

        /// <summary>
        /// The index on PhoneNum is not unique, so several rows can share one number.
        /// </summary>
        private static void createPhoneTable() {
            dbConnection.ExecuteNonQuery("create table if not exists \"Phones\" (\"ConnectionName\" varchar, \"PageName\" varchar, \"PrimaryKey\" varchar, \"PhoneNum\" varchar, \"RecordTitle\" varchar, \"CommandName\" varchar, \"CommandTitle\" varchar)");
            dbConnection.ExecuteNonQuery("create index if not exists \"Phones_NumIdx\" on \"Phones\" (\"PhoneNum\")");
        }

        /// <summary>
        /// The unique index on ConnectionName and CommandName lets the "insert or replace" in
        /// inserNewFavorite overwrite an existing favorite instead of duplicating it.
        /// </summary>
        private static void createFavoritesTable() {
            ExecuteNonQuery("create table if not exists \"Favorites\"( \"ConnectionName\" varchar, \"CommandName\" varchar, \"Title\" varchar)");
            ExecuteNonQuery("create unique index if not exists \"Favorites_ConnectionName_CommandName\" on \"Favorites\" (\"ConnectionName\", \"CommandName\")");
        }


        private static void addChecksumCol() {
            try {
                ExecuteNonQuery("alter table \"Connection\" add column \"Timeout\" integer");
                ExecuteNonQuery("alter table \"Connection\" add column \"ChecksumHash\" varchar");
            }
            catch (Exception) {
            }
        }

        private static void addIdToRunFromURL() {
            ExecuteNonQuery("alter table \"Connection\" add column \"IdToRunFromURL\" varchar");
        }

        private static void addServerVersion() {
            ExecuteNonQuery("alter table \"Connection\" add column \"ServerVersion\" varchar");
        }

        private static void addFullTraceFlag() {
            ExecuteNonQuery("alter table \"Connection\" add column \"NeedsFullChangeTrace\" boolint");
        }
        private static void addServerType() {
            ExecuteNonQuery("alter table \"Connection\" add column \"ServerType\" varchar");
        }

        private static void addCompanyCode() {
            ExecuteNonQuery("alter table \"Connection\" add column \"CompanyCode\" varchar");
        }

        /// <summary>
        /// Adds six columns for OAuth and OIDC details. The fresh-schema create statement in
        /// OpenDatabase declares OauthTokenType as integer.
        /// </summary>
        private static void addOauthInfo() {
            ExecuteNonQuery("alter table \"Connection\" add column \"OidcUserId\" varchar");
            ExecuteNonQuery("alter table \"Connection\" add column \"OauthBaseUrl\" varchar");
            ExecuteNonQuery("alter table \"Connection\" add column \"OauthScopes\" varchar");
            ExecuteNonQuery("alter table \"Connection\" add column \"OidcIdentClaimType\" varchar");
            ExecuteNonQuery("alter table \"Connection\" add column \"OauthClientId\" varchar");
            ExecuteNonQuery("alter table \"Connection\" add column \"OauthTokenType\" varchar");
        }

        private static void addAppName() {
            ExecuteNonQuery("alter table \"Connection\" add column \"AppName\" varchar");
        }


        /// <summary>
        /// A null name shows a translated error, sends a crash report and saves nothing. Otherwise
        /// the favorite is inserted or replaces the one with the same connection and command.
        /// </summary>
        public async static Task AddFavorites(string connectionName, string commandName, string customTitle) {
            if (connectionName == null || commandName == null) {
                await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("empty_favorite_command"));
                await Logger.SendCrashReport();
                return;
            }
            inserNewFavorite(connectionName, commandName, customTitle);
        }

        private static void inserNewFavorite(string connectionName, string commandName, string customTitle) {
            ExecuteNonQuery("insert or replace into Favorites (ConnectionName, CommandName, Title)  values (?, ?, ?)", connectionName, commandName, customTitle);
        }

        /// <summary>
        /// Favorites are read back in ROWID order, so deleting all rows and reinserting them in the
        /// order of items makes that the new display order. A null list leaves the table unchanged.
        /// </summary>
        internal static void ReorderFavorite(IEnumerable<FavoriteCommand> items) {
            if (items == null) {
                Logger.AddMessageToLog("Trying to reorder favorites with null items");
                return;
            }
            RemoveFavorites();
            foreach (var p in items) {
                inserNewFavorite(p.ConnectionName, p.CommandName, p.Title);
            }
        }

        internal static void RemoveFavorites() {
            ExecuteNonQuery("delete from Favorites");
        }

        /// <summary>
        /// Returns null, not an empty list, when the table has no rows or there is no connection.
        /// Only the last returned favorite gets AddSeparatorAfter set.
        /// </summary>
        public static IEnumerable<FavoriteCommand> GetFavorites() {
            var records = ExecuteQuery("select ConnectionName, CommandName, Title from Favorites order by ROWID", typeof(String), typeof(String), typeof(String));
            if (records == null || records.Count() == 0) {
                return null;
            }

            var resp = new List<FavoriteCommand>();
            // The order counter advances for every row, including rows that createFavoriteCommand
            // skips. Rows 0, 1 and 2 with row 1 invalid give orders 0 and 2.
            int order = 0;
            foreach (var record in records) {
                FavoriteCommand fc = createFavoriteCommand(record, order++);
                if (fc != null) {
                    resp.Add(fc);
                }
            }
            if (resp.Count > 0) {
                resp.LastOrDefault().AddSeparatorAfter = true;
            }
            return resp;

        }

        /// <summary>
        /// Cells that are not strings count as empty. A row without a command or connection name
        /// gives null and is left out. Title may stay empty.
        /// </summary>
        private static FavoriteCommand createFavoriteCommand(List<Object> item, int order) {
            string cmdName = item[1] is string ? item[1] as string : string.Empty;
            string connectionName = item[0] is string ? item[0] as string : string.Empty;
            string customTitle = item[2] is string ? item[2] as string : string.Empty;
            if (String.IsNullOrEmpty(cmdName) || String.IsNullOrEmpty(connectionName)) {
                return null;
            }
            // The command captures the names and order, so running it later switches to that
            // connection and runs that command.
            var fc = new FavoriteCommand(connectionName, cmdName, customTitle, order) {
                MenuItemCommand = new Xamarin.Forms.Command(async () => { await actualCommand(connectionName, cmdName, order); })
            };
            return fc;
        }

        /// <summary>
        /// Makes the named connection active when it is not already active and valid, then returns
        /// to the home screen and runs the command unless it is the start command.
        /// </summary>
        private static async Task actualCommand(string connectionName, string cmdName, int order) {
            var conList = Connections;
            var activeCon = PriraLix.MobileErp.Connection.ActiveConnection;

            if (conList != null && conList.Count > 0) {
                // A switch happens when there is no active connection, when another connection is
                // active, or when this one is invalid and UpdateValidation(false) does not make it
                // valid.
                if (activeCon == null || !activeCon.Name.Equals(connectionName) || (activeCon.Name.Equals(connectionName) && !activeCon.IsValid && !activeCon.UpdateValidation(false))) {
                    var newActiveCon = conList.FirstOrDefault(c => c?.Name != null && c.Name.Equals(connectionName));
                    // The favorite names a connection that is no longer stored. Confirming the
                    // warning opens the favorites page; the command is not run in either case.
                    if (newActiveCon == null) {
                        if (await App.INSTANCE.ShowWarningAndWait(string.Format(Translate.getTranslation("non_existing_favorite"), connectionName), "warning_title")) {
                            await App.INSTANCE.NavigateTo<FavoritesViewModel>();
                        }
                        return;
                    }
                    // A failed Connect ends here without going home.
                    if (newActiveCon != null && !(await newActiveCon?.Connect())) {
                        return;
                    }
                }
            }

            // Read again because Connect may have changed the active connection.
            activeCon = PriraLix.MobileErp.Connection.ActiveConnection;
            // In the design app the command runs even when the active connection's name does not
            // match.
            if ((activeCon != null && activeCon.Name != null && activeCon.Name.Equals(connectionName)) || App.IsDesignApp) {
                var home = Command.GetStartCommand(true);
                await ToolbarView.GoHome();
                if (!String.IsNullOrEmpty(cmdName)) {
                    // The home screen is already shown by GoHome, so running the start command
                    // again is skipped.
                    if (!String.IsNullOrEmpty(home?.Name) && !cmdName.Equals(home.Name)) {
                        var command = new CommandLink(cmdName);
                        if (command != null) {
                            await command.Execute();
                        }
                        else {
                            Logger.AddMessageToLog("Favorite command - " + cmdName + ", is not in database for connection - " + connectionName, true, false, true);
                        }
                    }
                }
            }
        }

        private static void createLocationLog() {
            dbConnection.ExecuteNonQuery("create table if not exists \"LocationLog\" (\"Longitude\" varchar, \"Latitude\" varchar, \"Timestamp\" varchar)");
            dbConnection.ExecuteNonQuery("create unique index if not exists \"LocationLog_Idx\" on \"LocationLog\" (\"Timestamp\")");

        }

        /// <summary>
        /// Called during migration, on fresh creation and from ClearText. Every call empties Phones
        /// completely.
        /// </summary>
        private static void recreatePhones() {
            //Quering pragma command has to be by itself
            dbConnection.ExecuteQuery("pragma journal_mode=WAL");
            dbConnection.ExecuteNonQuery("delete from Phones;");
        }

        public static void DeleteLocationLogByTimestamp(string timestamp) {
            ExecuteNonQuery("delete from LocationLog where Timestamp = ?", timestamp);
        }

        /// <summary>
        /// Returns the newest fix by Timestamp string order. With no rows the Position keeps its
        /// defaults, and a value that fails to parse leaves that coordinate at its default.
        /// </summary>
        public static PriraLix.MobileErp.Models.Position GetLastLoggedLocation() {
            PriraLix.MobileErp.Models.Position pos = new PriraLix.MobileErp.Models.Position();
            var rec = ExecuteQuery("select Latitude,Longitude,Timestamp from LocationLog order by Timestamp desc limit 1", typeof(String), typeof(String), typeof(String));
            if (rec != null && rec.Count() == 1) {
                var record = rec.First().ToArray();
                pos.Timestamp = (string)record[2];
                double lat, lon;
                if (Double.TryParse((string)record[0], out lat)) {
                    pos.Latitude = lat;
                }
                if (Double.TryParse((string)record[1], out lon)) {
                    pos.Longitude = lon;
                }
            }
            return pos;
        }

        /// <summary>
        /// Coordinates are stored as strings using the current culture's ToString. A second fix
        /// with the same Timestamp replaces the first because of the unique index.
        /// </summary>
        public static void LogLocation(PriraLix.MobileErp.Models.Position p) {
            ExecuteNonQuery("insert or replace into LocationLog(Latitude,Longitude,Timestamp) values(?,?,?)", p.Latitude.ToString(), p.Longitude.ToString(), p.Timestamp);
        }

        /// <summary>
        /// Returns all fixes oldest first. Unlike GetLastLoggedLocation it uses double.Parse, so a
        /// value that does not parse throws instead of being skipped.
        /// </summary>
        internal static List<PriraLix.MobileErp.Models.Position> getLocationLog() {
            return ExecuteQuery("select Latitude, Longitude, Timestamp from LocationLog order by Timestamp", typeof(String), typeof(String), typeof(String)).Select(res => new PriraLix.MobileErp.Models.Position() {
                Latitude = double.Parse((string)res[0]),
                Longitude = double.Parse((string)res[1]),
                Timestamp = (string)res[2]
            }).ToList();
        }

        /// <summary>
        /// On Android the position file kept by App is also cleared before the table is emptied.
        /// </summary>
        public static void DeleteOldLocationLogs() {
            if (Device.RuntimePlatform == Device.Android) {
                App.RemovePositionsFromFile();
            }
            ExecuteNonQuery("delete from LocationLog"); // truncate might not work in SqlCipher
        }

        /// <summary>
        /// Asks SQLite to copy the WAL contents into the main database file. OpenDatabase runs it
        /// after migration and Close runs it before closing.
        /// </summary>
        public static void Checkpoint() {
            ExecuteQuery("pragma wal_checkpoint");
        }

        public static string GetDBDirectory() {
            return dbConnection.GetDBDirectory();
        }

        /// <summary>
        /// Nulls the field after closing, which lets OpenDatabase open again. If an exception is
        /// thrown first, it is logged and the field stays set.
        /// </summary>
        public static void Close() {
            try {
                if (dbConnection == null) {
                    return;
                }
                Checkpoint();
                dbConnection.ClearQueryCache();
                dbConnection.CloseConnection();
                dbConnection = null;
            }
            catch (Exception e) {
                Logger.AddErrorToLog(e);
            }

        }

        /// <summary>
        /// Returns null when no connection is open, so callers have to handle null as well as an
        /// empty result.
        /// </summary>
        public static IEnumerable<List<Object>> ExecuteQuery(string query, params object[] args) {
            return dbConnection?.ExecuteQuery(query, args);
        }

        /// <summary>
        /// False when there is no connection; otherwise whatever the connection reports.
        /// </summary>
        public static bool ExecuteNonQuery(string query, params object[] args) {
            return dbConnection != null && dbConnection.ExecuteNonQuery(query, args);
        }

        /// <summary>
        /// Extension methods that pass straight to the open connection. Calling them with no
        /// connection throws NullReferenceException.
        /// </summary>
        public static string Decrypt(this string src) {
            return dbConnection.DecryptString(src);
        }
        public static string Encrypt(this string src) {
            return dbConnection.EncryptString(src);
        }

        public static string ComputeHash(this string src) {
            return dbConnection.ComputeHash(src);
        }

        /// <summary>
        /// An empty code gives an empty list. A connection must contain userName in its Name when
        /// userName is given. If company codes are given they decide alone, by exact CompanyCode
        /// match. Otherwise the URL must contain "/code/" for one of the ';'-separated customer
        /// codes.
        /// </summary>
        public static List<Connection> GetConnectionsByCode(string code, string userName, string companyCode) {
            if (String.IsNullOrEmpty(code)) {
                return new List<Connection>();
            }

            string[] customerCodes = String.IsNullOrEmpty(code) ? null : code.Split(';');
            string[] companyCodes = String.IsNullOrEmpty(companyCode) ? null : companyCode.Split(';');

            // Returns null when Connections is null, that is, when no database connection is open.
            var conns = Connections?.Where(c => {
                if (!String.IsNullOrEmpty(userName)) {
                    if (c?.Name?.Contains(userName) != true) {
                        return false;
                    }
                }
                // With companyCode "X;Y", a connection whose CompanyCode is "Y" matches even if
                // its URL contains none of the customer codes.
                if(companyCodes != null && companyCodes.Count() > 0) {
                    return companyCodes.Any(cpCode => c?.CompanyCode?.Equals(cpCode)??false);
                }
                if (customerCodes != null && customerCodes.Count() > 0) {
                    foreach (string custCode in customerCodes) {
                        if (c?.URL?.Contains($"/{custCode}/") == true) {
                            return true;
                        }
                    }
                }
                return false;
            });
            return conns?.ToList();
        }

        /// <summary>
        /// Queries the table on every access and builds new Connection objects each time, so
        /// changes to one returned list do not affect another.
        /// </summary>
        public static List<Connection> Connections {
            get {
                var conGroupsResults = ExecuteQuery(
                    "select Id,Name,URL,IsCurrent,Login, Password, PasswordHint, PasswordHash, HasPassword, SyncTimestamp,\r\n                                        MaxFileSize,Timeout,ChecksumHash,IdToRunFromURL,ServerVersion, AppName, NeedsFullChangeTrace, ServerType, CompanyCode,\r\n                                        OauthBaseUrl , OauthScopes , OidcIdentClaimType , OauthClientId, OidcUserId, OauthTokenType\r\n                                        from Connection",
                            typeof(String), typeof(String), typeof(String), typeof(bool), typeof(String), typeof(String), typeof(String), typeof(String), typeof(bool), typeof(String), typeof(int), typeof(int), typeof(String), typeof(String), typeof(String), typeof(String), typeof(bool), typeof(String), typeof(String), typeof(String), typeof(String), typeof(String), typeof(String), typeof(String), typeof(int));
                if (conGroupsResults == null) {
                    return null;
                }
                // Casts follow the column types listed above by position, so changing the select
                // list requires changing both the type list and these indexes.
                return conGroupsResults.Select(res => {
                    PriraLix.MobileErp.Connection c = new PriraLix.MobileErp.Connection() {
                        Id = (string)res[0],
                        Name = (string)res[1],
                        URL = (string)res[2],
                        IsCurrent = (bool)res[3],
                        Login = (string)res[4],
                        Password = (string)res[5],
                        PasswordHint = (string)res[6],
                        PasswordHash = (string)res[7],
                        HasPassword = (bool)res[8],
                        SyncTimestamp = (string)res[9],
                        MaxFileSize = (int)res[10],
                        Timeout = (int)res[11],
                        ChecksumHash = (string)res[12],
                        IdToRunFromURL = (string)res[13],
                        ServerVersion = (string)res[14],
                        AppName = (string)res[15],
                        NeedsFullChangeTrace = (bool)res[16],
                        ServerType = Enum.TryParse((string)res[17], out PriraLix.MobileErp.Models.ServerTypes val) ? val : PriraLix.MobileErp.Models.ServerTypes.SmartV2,
                        CompanyCode = (string)res[18]
                    };
                    // A stored timeout of zero or less is read as 60.
                    if (c.Timeout <= 0) { c.Timeout = 60; }
                    OauthInfo oid = new OauthInfo();
                    // OAuth details are attached only when OauthBaseUrl is non-empty; otherwise
                    // OauthInfo is null.
                    if (!string.IsNullOrEmpty((string)res[19])) {
                        oid.BaseUrl = (string)res[19];
                        oid.Scopes = (string)res[20];
                        oid.IdentClaimType = (string)res[21];
                        oid.ClientId = (string)res[22];
                        oid.OidcId = (string)res[23];
                        oid.TokenType = (int)res[24];
                        c.OauthInfo = oid;
                    }
                    else {
                        c.OauthInfo = null;
                    }
                    // The value returned is the result of Connection.Decrypt, not c itself.
                    return c.Decrypt();
                }).ToList();
            }
        }

        /// <summary>
        /// Compares the first 14 bytes of the file with "SQLite format ", the start of the standard
        /// unencrypted SQLite header. Any difference counts as encrypted, and any error opening or
        /// reading the file counts as not encrypted.
        /// </summary>
        private static bool IsEncrypted() {
            byte[] someBytes = new byte[14];
            try {
                using (var os = new System.IO.FileStream(Path.Combine(GetDBDirectory(), "priralix.db3"), System.IO.FileMode.Open, System.IO.FileAccess.Read)) {
                    os.Read(someBytes, 0, someBytes.Length);
                    os.Close();
                }
                return !System.Text.Encoding.Default.GetString(someBytes).Equals("SQLite format ");
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// An exact URL match is tried first. Only if none matches are connections whose URL is a
        /// prefix of uri considered. Null or empty uri, or no stored connections, give null.
        /// </summary>
        internal static Connection GetConnectionByUrl(string uri) {
            var cons = Connections;
            if (String.IsNullOrEmpty(uri) || cons == null || cons.Count == 0) {
                return null;
            }
            var conns = cons.Where(c => uri.Equals(c?.URL));
            if (conns == null || conns.Count() == 0) {
                conns = cons.Where(c => uri.StartsWith(c?.URL));
            }
            if (conns == null || conns.Count() == 0) {
                return null;
            }
            // With several matches the one with the greatest ServerVersion by ordinal string
            // comparison wins. That compares character by character, so "9.1" ranks above "10.0".
            if (conns.Count() == 1) {
                return conns.First();
            }
            //we have more than one connection with matching URL.
            return conns.OrderByDescending(c => c.ServerVersion, Comparer<string>.Create((v1, v2) => string.CompareOrdinal(v1, v2))).First();

        }
    }
}
