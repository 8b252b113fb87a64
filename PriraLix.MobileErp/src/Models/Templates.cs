/*
 * Keeps a local Templates table that links rows of synced tables whose URL points to a signature
 * template to a downloaded copy of that file, and manages those files. After a sync,
 * UpdateTemplatesTable reads which tables have URL columns (cached in _tablesInfo), removes
 * Templates rows whose source row or URL is gone, and inserts new rows through an insert-or-ignore
 * select built for each table. DownloadSignatures fetches each row still without a Path and
 * records where the file was saved, and TemplatePath returns that path while the file still has
 * content. UpdateTableStructure upgrades an older table by adding the child columns and filling
 * them through a given database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static PriraLix.MobileErp.Command;

namespace PriraLix.MobileErp.Models
{
    [BasicCommand]
    public static class Templates
    {
        /// <summary>
        /// Each row holds the parent table name and parent id (TableName, Id), the source table and
        /// its primary key value (ChildTableName, ChildId), the file URL and the local Path; Path
        /// is null until a download succeeds.
        /// </summary>
        private const string createtQuery = "create table if not exists \"Templates\"(\"TableName\" varchar, \"ChildTableName\" varchar,  \"Id\" varchar, \"ChildId\" varchar, \"Url\" varchar , \"Path\" varchar)";
        /// <summary>
        /// Unique on child table, parent id and child id, which is what lets the insert or ignore
        /// in updateChangedTables skip rows that already exist.
        /// </summary>
        private const string indexQuery = "create unique index if not exists \"Templates_TableName_Id\" on \"Templates\"(\"ChildTableName\", \"Id\", \"ChildId\")";
        internal const string SignatureTemplateName = "SignatureTemplate";
        /// <summary>
        /// Already quoted LIKE pattern, matched against URL and description column values in
        /// getSelectQuery.
        /// </summary>
        private const string templateNameStruct = "'%SignatureTemplate%'";
        /// <summary>
        /// Derived from _tablesInfo and rebuilt together with it by the tablesInfo getter.
        /// </summary>
        private static IEnumerable<string> _tablesInfoNames;
        private static IEnumerable<TemplateTablesInfo> _tablesInfo;
        [BasicCommand]
        public static void AddBasicCommands()
        {
            BasicCommands["DownloadSignatures"] = new BaseCommandParameters((t) =>
            {
                return DownloadSignatures();
            }, true, true);
        }
        /// <summary>
        /// Looks up the stored file for a parent table and id, narrowed by child id when one is
        /// given. A stored path whose file size is not positive is cleared to an empty string and
        /// null is returned; null is also returned when tableName or id is empty.
        /// </summary>
        internal static string TemplatePath(string tableName, string id, string childId)
        {
            if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(id))
                return null;
            var where = "where TableName = '" + sqlValue(tableName) + "' and Id = '" + sqlValue(id) + "' " + (string.IsNullOrEmpty(childId) ? string.Empty : "and ChildId = '" + sqlValue(childId) + "'");
            if ((Connection.ActiveConnection.ExecuteQuery("select Path from Templates " + where, typeof(string))?.FirstOrDefault()?.FirstOrDefault() is string path) && !string.IsNullOrEmpty(path))
            {
                if (DependencyService.Get<IFileManagement>().GetFileSize(path) > 0)
                    return path;
                Connection.ActiveConnection.ExecuteNonQuery("update Templates set Path = '' " + where);
            }
            return null;
        }

        /// <summary>
        /// Same lookup keyed by URL, but a file with no content sets Path to null for every row
        /// with that URL.
        /// </summary>
        internal static string TemplatePath(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            if ((Connection.ActiveConnection.ExecuteQuery("select Path from Templates where Url = '" + sqlValue(url) + "'", typeof(string))?.FirstOrDefault()?.FirstOrDefault() is string path) && !string.IsNullOrEmpty(path))
            {
                if (DependencyService.Get<IFileManagement>().GetFileSize(path) > 0)
                    return path;
                Connection.ActiveConnection.ExecuteNonQuery("update Templates set Path = null where Url = '" + sqlValue(url) + "'");
            }
            return null;
        }
        internal static void CreateTemplatesTable(Connection c)
        {
            if (c == null)
                return;
            // The index is created after the table because it references the table's columns.
            c.ExecuteNonQuery(createtQuery);
            c.ExecuteNonQuery(indexQuery);
        }
        /// <summary>
        /// Downloads the file for every Templates row whose Path is null, showing progress and a
        /// summary with the success and error counts. Does nothing without a valid active
        /// connection and only shows a message when no rows are pending.
        /// </summary>
        internal static async Task DownloadSignatures()
        {
            if (!Connection.IsActiveAndValid)
                return;
            IFileManagement fm = DependencyService.Get<IFileManagement>();
            
            // The list is materialized first, so the total cnt used in the progress text is known
            // before any download starts.
            var rows = Connection.ActiveConnection.ExecuteQuery("select Id, TableName, Url, ChildId from Templates where Path is null", typeof(string), typeof(string), typeof(string), typeof(string)).ToList();
            var cnt = rows.Count;
            if (cnt == 0)
            {
                await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("zero_records_changed"));
                return;
            }
            try
            {
                int current = 0;
                int errors = 0;
                foreach (var row in rows)
                {
                    DependencyService.Get<IPopupMenu>().ShowLoading(String.Format(Translate.getTranslation("download_files_label"), ++current, cnt));
                    var url = row[2] as string;
                    // The random name has its dot removed and the extension that getUriExtension
                    // derives from the URL appended.
                    string filePath = Path.Combine(fm.FilesPath, Path.GetRandomFileName().Replace(".", string.Empty) + WebServiceClient.getUriExtension(url));
                    if (!String.IsNullOrEmpty(url) && !String.IsNullOrEmpty(filePath))
                        filePath = await DependencyService.Get<IHttpClient>().DownloadFile(url, filePath, false);
                    // The path is saved against the URL, so every row sharing that URL receives
                    // it; a size of zero or less counts as one error.
                    if (fm.GetFileSize(filePath) > 0)
                        Connection.ActiveConnection.ExecuteNonQuery("update Templates set Path = '" + sqlValue(filePath) + "' where Url = '" + sqlValue(url) + "'");
                    else
                        ++errors;
                }
                DependencyService.Get<IPopupMenu>().HideLoading();
                // For example, 5 rows with 2 failures report 3 successes, followed by the 2
                // errors.
                var text = String.Format(Translate.getTranslation("download_finished_with_success_label"), cnt - errors);
                if (errors > 0)
                    text += " " + String.Format(Translate.getTranslation("finished_with_errors"), errors);
                await App.INSTANCE.ShowErrorAndWait(text);
            }
            catch (Exception e)
            {
                // An exception ends the loop early; the loader is hidden and the error is logged,
                // with no summary shown.
                DependencyService.Get<IPopupMenu>().HideLoading();
                Logger.AddErrorToLog(e);
            }
        }

        /// <summary>
        /// Re-reads the column info whenever the cache is null or empty, so an empty list stored
        /// while the connection was invalid is retried on the next access; the names are refreshed
        /// at the same time.
        /// </summary>
        private static IEnumerable<TemplateTablesInfo> tablesInfo
        {
            get
            {
                if (_tablesInfo == null || _tablesInfo.Count() == 0)
                {
                    if (Connection.IsActiveAndValid)
                        _tablesInfo = getTablesInfo(Connection.ActiveConnection);
                    else
                        _tablesInfo = new List<TemplateTablesInfo>();
                    _tablesInfoNames = _tablesInfo.Select(t => t.TableName);
                }
                return _tablesInfo;
            }
        }

        private static IEnumerable<TemplateTablesInfo> getTablesInfo(Connection c)
        {
            if (c == null)
                return null;
            var ret = c.ExecuteQuery(selectAllTables, typeof(string), typeof(string), typeof(string), typeof(string));
            if (ret == null)
                return null;
            // Maps each result row by position to table name, URL column, file-description column
            // and template-flag column; the last two are '' when the table has none.
            return ret.Select(t => new TemplateTablesInfo(t.ElementAt(0) as string, t.ElementAt(1) as string, t.ElementAt(2) as string, t.ElementAt(3) as string));
        }

        /// <summary>
        /// Lists each table with a URL column, together with a file-description column and a column
        /// whose name contains SignTemplate with Type 6, each coalesced to '' when absent; grouping
        /// by table and URL column keeps one row per pair.
        /// </summary>
        private static string selectAllTables = $"select distinct C.TableName, C.Name, coalesce(C1.Name,''), coalesce(C2.Name,'') from TableColumn C left outer join TableColumn C1 on (C1.TableName = C.TableName and C1.IsFileDesc = 1) " +
            $"left outer join TableColumn C2 on (C2.TableName = C.TableName and C2.Name like '%SignTemplate%' and C2.Type = 6 ) where C.IsUrl = 1 group by 1,2;";

        /// <summary>
        /// Runs after a sync. New Templates rows come only from synced tables that also appear in
        /// the cached column info, while the deletion check covers synced tables that have URL
        /// columns and rows, or every known table when the sync requires a rebuild.
        /// </summary>
        internal static void UpdateTemplatesTable(SyncData sync)
        {
            if (!Connection.IsActiveAndValid || sync == null)
                return;
            if (_tablesInfo == null || _tablesInfoNames == null)
            {
                // Reading the property is what fills both caches.
                var t = tablesInfo;
            }
            var relevantTables = _tablesInfoNames?.Intersect(sync?.Tables?.Select(t => t.Name))?.ToList();
            if (relevantTables == null || !relevantTables.Any())
                return;
            // Stale rows are only possible in synced tables that have a URL column and at least
            // one changed row. A rebuild widens the check to every known table.
            var changedTables = sync.Tables?.Where(t => t != null && t.Columns?.Any(c => c.IsUrl) == true && t != null && t.Rows?.Any() == true)?.Select(t => t.Name)?.ToList();
            var rebuildNeeded = sync.RebuildRequired;
            
            var tablesToCheck = changedTables;
            if (rebuildNeeded)
                tablesToCheck = _tablesInfoNames.ToList();

            deleteNonExisting(tablesToCheck);

            updateChangedTables(tablesInfo.Where(t => relevantTables.Contains(t.TableName)).ToList());
        }

        /// <summary>
        /// For each table, finds Templates rows whose ChildId and Url no longer match a row of that
        /// table by primary key and URL column, then deletes those rows and, where possible, their
        /// files. A table without a primary key column is skipped.
        /// </summary>
        private static void deleteNonExisting(List<string> tables)
        {
            if (tables == null || tables.Count == 0)
                return;
            var toDelete = new List<Tuple<string, string, string>>();
            foreach (var table in tables)
            {
                BaseTable bt = BaseTable.GetTable(table);
                string id = bt.Columns.FirstOrDefault(c => c.IsPK)?.Name;
                string url = bt.Columns.FirstOrDefault(c => c.IsUrl)?.Name;
                if (String.IsNullOrEmpty(id) || String.IsNullOrEmpty(table))
                    continue;
                var tmp = Connection.ActiveConnection.ExecuteQuery($"select ChildId, ChildTableName, Path from Templates TT where ChildId is not null and ChildTableName = '{sqlValue(table)}' and not exists (select 1 from {table} where {id} = TT.ChildId and {url} = TT.Url)",
                    typeof(string), typeof(string), typeof(string))?.Select(r => new Tuple<string, string, string>(r.ElementAt(0) as string, r.ElementAt(1) as string, r.ElementAt(2) as string)).ToList();
                // Union drops tuples that have already been collected.
                toDelete = toDelete.Union(tmp).ToList();                
            }

            var fm = DependencyService.Get<IFileManagement>();
            foreach (var td in toDelete)
            {
                // The row is removed first; its file is removed only when no remaining row still
                // points to the same path.
                Connection.ActiveConnection.ExecuteNonQuery($"delete from Templates where ChildId = '{sqlValue(td.Item1)}' and ChildTableName = '{sqlValue(td.Item2)}'");
                // The ? placeholder is bound to the path; the file is deleted only when that query
                // finds no remaining row using it.
                if (!String.IsNullOrEmpty(td.Item3) && Connection.ActiveConnection.ExecuteQuery("select Path from Templates where Path = ?", td.Item3, typeof(string))?.Any() != true)
                    fm.DeleteFile(td.Item3);
            }
        }

        /// <summary>
        /// The column order must match the five values that getSelectQuery selects.
        /// </summary>
        private static string insertQuery = @"insert or ignore into Templates (TableName, Id, Url, ChildId, ChildTableName) ";

        /// <summary>
        /// When db is given, existing rows that match on parent table, parent id and URL get their
        /// ChildId and ChildTableName filled in. Without db, the select feeds the insert on the
        /// active connection. A table with no URL column name or no table name is skipped.
        /// </summary>
        private static void updateChangedTables(List<TemplateTablesInfo> tables, ISQLite db = null)
        {
            if (tables == null || tables.Count == 0)
                return;
            foreach (var t in tables)
            {
                if (!String.IsNullOrEmpty(t.UrlColumnName) && !String.IsNullOrEmpty(t.TableName))
                {
                    var selectQuery = getSelectQuery(t);
                    if (db != null)
                    {
                        if (!String.IsNullOrEmpty(selectQuery))
                        {
                            var rows = db.ExecuteQuery(selectQuery, typeof(string), typeof(string), typeof(string), typeof(string), typeof(string))?.ToList();
                            if (rows != null)
                            {
                                foreach (var row in rows)
                                {
                                    var whereCond = " where TableName = '" + sqlValue(row.ElementAt(0) as string) + "' and Id = '" + sqlValue(row.ElementAt(1) as string) + "' and Url = '" + sqlValue(row.ElementAt(2) as string) + "'";
                                    db.ExecuteNonQuery("update Templates set ChildId = '" + sqlValue(row.ElementAt(3) as string) + "', ChildTableName = '" + sqlValue(row.ElementAt(4) as string) + "'" + whereCond);
                                }
                            }
                        }
                    }
                    else if (Connection.IsActiveAndValid && !String.IsNullOrEmpty(selectQuery))
                    {
                        var query = insertQuery + selectQuery;
                        Connection.ActiveConnection.ExecuteNonQuery(query);
                    }
                }
            }
        }

        /// <summary>
        /// For example, table Lines with father Orders, foreign key OrderId, URL column DocUrl and
        /// key LineId gives: select 'Orders', OrderId, DocUrl, LineId, 'Lines' from Lines where
        /// (DocUrl like '%SignatureTemplate%'), followed by the description and flag alternatives
        /// when those columns exist.
        /// </summary>
        private static string getSelectQuery(TemplateTablesInfo t)
        {
            BaseTable bt = BaseTable.GetTable(t.TableName);
            var fk = bt.Columns.FirstOrDefault(c => c.IsFK)?.Name;
            var parrent = bt.FatherName;
            var pk = bt.Columns.FirstOrDefault(c => c.IsPK)?.Name;
            // Without a foreign key there is no parent id to store, so an empty query is returned
            // and the caller skips the table.
            if (String.IsNullOrEmpty(fk))
                return String.Empty;
            return $"select '{parrent}', " +
                $"{fk}, " +
                $"{t.UrlColumnName}, " +
                $"{pk}, " +
                $"'{t.TableName}' " +
                $"from {t.TableName} where ({t.UrlColumnName} like {templateNameStruct}) " +
                (!String.IsNullOrEmpty(t.UrlDescName) ? $" or ( {t.UrlDescName} like {templateNameStruct}) " : string.Empty) +
                " " + (!String.IsNullOrEmpty(t.TemplateFlagName) ? $" or ({t.TemplateFlagName} = 1) " : string.Empty) + " ;";
        }

        /// <summary>
        /// Deletes every stored file, but leaves the Templates rows in place.
        /// </summary>
        internal static void DeleteAllTemplates(Connection c)
        {
            if (c == null)
                return;
            var files = c.ExecuteQuery("select Path from Templates where Path is not null", typeof(string))?.Select(t => t.ElementAt(0) as string)?.ToList();
            if (files == null)
                return;
            var fm = DependencyService.Get<IFileManagement>();
            foreach (var f in files)
                fm.DeleteFile(f);
        }

        /// <summary>
        /// Only _tablesInfo is cleared; the getter rebuilds the names from it on the next read.
        /// </summary>
        internal static void ResetTableNames()
        {
            _tablesInfo = null;
        }

        /// <summary>
        /// Upgrades an existing Templates table on the given database, then backfills the child
        /// columns for rows that are already stored.
        /// </summary>
        internal static void UpdateTableStructure(ISQLite db)
        {
            db.ClearQueryCache();
            // The create statement is skipped when an index with this name exists, so the old
            // index is dropped first to let it be rebuilt on the new columns.
            db.ExecuteNonQuery("drop index if exists \"Templates_TableName_Id\"");
            db.ExecuteNonQuery("alter table \"Templates\" add column \"ChildId\" varchar");
            db.ExecuteNonQuery("alter table \"Templates\" add column \"ChildTableName\" varchar");
            db.ExecuteNonQuery(indexQuery);
            // When nothing is cached, the column info is read from db rather than from the active
            // connection.
            if (_tablesInfo == null)
            {
                var ret = db.ExecuteQuery(selectAllTables, typeof(string), typeof(string), typeof(string), typeof(string));
                _tablesInfo = ret?.Select(t => new TemplateTablesInfo(t.ElementAt(0) as string, t.ElementAt(1) as string, t.ElementAt(2) as string, t.ElementAt(3) as string));
                _tablesInfoNames = _tablesInfo?.Select(t => t.TableName);
            }
            updateChangedTables(tablesInfo.ToList(), db);
        }

        /// <summary>
        /// Doubles single quotes for use inside SQL string literals, for example O'Neil becomes
        /// O''Neil; null stays null.
        /// </summary>
        private static string sqlValue(string value)
        {
            return value?.Replace("'", "''");
        }
    }

    /// <summary>
    /// Holds the four column names that selectAllTables returns for one table with a URL column.
    /// </summary>
    struct TemplateTablesInfo
    {
        internal string TableName { get; private set; }
        internal string UrlColumnName { get; private set; }
        internal string UrlDescName { get; private set; }
        internal string TemplateFlagName { get; private set; }

        public TemplateTablesInfo(string name, string urlName, string descName, string flagName)
        {
            TableName = name;
            UrlColumnName = urlName;
            UrlDescName = descName;
            TemplateFlagName = flagName;
        }
    }
}
