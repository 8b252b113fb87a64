using System;
using System.Collections.Generic;
using System.Linq;
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// Records that a sync brought in and the user has not opened yet, kept per connection in
    /// NewListRecords (TableName, PrimaryKey). Only top-level list tables are tracked.
    /// </summary>
    public static class NewRecordsList
    {
        const string markKey = "markNewRecordsState";
        const string sortKey = "sortNewAddedRecordsFirst";

        static bool? markNew, sortFirst;

        /// <summary>
        /// The start command's NewBold / NewFirst (0 not set, 1 on, 2 off) wins unless the
        /// connection has app settings; otherwise the user's choice, on by default. Cached until
        /// ResetDefaults.
        /// </summary>
        public static bool MarkNewAddedRecords => markNew ?? (markNew = readFlag(DisplaySettings.NewRecordsKey, markKey)).Value;

        public static bool SortNewAddedRecordsFirst => sortFirst ?? (sortFirst = readFlag(DisplaySettings.NewRecordsFirstKey, sortKey)).Value;

        static bool readFlag(string startParam, string preferenceKey)
        {
            int fromStart = AppSettings.HasAppSettings ? 0 : App.getParamFromStartCommand<int>(startParam);
            return fromStart == 0 ? Preference.GetState(preferenceKey, true) : fromStart == 1;
        }

        public static void ResetDefaults()
        {
            markNew = sortFirst = null;
        }

        static Connection conn => Connection.IsActiveAndValid ? Connection.ActiveConnection : null;

        public static void CreateNewRecordsTable(Connection c)
        {
            c?.ExecuteNonQuery("create table if not exists \"NewListRecords\"( \"TableName\" varchar, \"PrimaryKey\" varchar)");
            c?.ExecuteNonQuery("create unique index if not exists \"NewListRecords_Idx\" on \"NewListRecords\" (\"TableName\", \"PrimaryKey\")");
        }

        /// <summary>
        /// Forgets every new record, e.g. when marking is switched on or off.
        /// </summary>
        public static void ResetTable()
        {
            conn?.ExecuteNonQuery("delete from NewListRecords");
        }

        /// <summary>
        /// Without a key, forgets all new records of the table.
        /// </summary>
        public static void RemoveRecordFromNewList(string tableName, string pk = null)
        {
            if (string.IsNullOrEmpty(tableName))
                return;
            if (pk == null)
                conn?.ExecuteNonQuery("delete from NewListRecords where TableName = ?", tableName);
            else
                conn?.ExecuteNonQuery("delete from NewListRecords where TableName = ? and PrimaryKey = ?", tableName, pk);
        }

        /// <summary>
        /// An incoming insert marks its record new, a delete forgets it; a replace changes an
        /// existing record and leaves the mark as it was.
        /// </summary>
        public static void UpdateNewRecordsTable(Table t, TableRow tr, CrudOp op)
        {
            var pk = t?.Columns?.FirstOrDefault(c => c.IsPK)?.Name;
            if (pk == null || tr == null)
                return;
            if (op == CrudOp.Insert)
                conn?.ExecuteNonQuery("insert or replace into NewListRecords (TableName, PrimaryKey) values(?, ?)", t.Name, tr[pk]);
            else if (op == CrudOp.Delete)
                RemoveRecordFromNewList(t.Name, tr[pk]);
        }

        /// <summary>
        /// Before a rebuild replaces the tables: the incoming records of tracked tables that are
        /// not yet in the local table are marked new. A table not there yet (first sync) marks
        /// nothing.
        /// </summary>
        public static void TakeAllThatNotExist(SyncData sd)
        {
            if (!MarkNewAddedRecords || conn == null || sd?.Tables == null)
                return;
            var listTables = BaseTable.GetListTables()?.Values;
            foreach (var t in sd.Tables.Where(t => string.IsNullOrEmpty(t.FatherName) && (listTables == null || listTables.Contains(t.Name))))
            {
                var pk = t.Columns?.FirstOrDefault(c => c.IsPK)?.Name;
                if (pk == null || !localTableExists(t.Name))
                    continue;
                foreach (var tr in t.Rows.Where(r => r.Op == CrudOp.Insert || r.Op == CrudOp.Replace))
                {
                    if (conn.ExecuteQuery("select 1 from \"" + t.Name + "\" where \"" + pk + "\" = ?", tr[pk], typeof(int))?.Any() != true)
                        UpdateNewRecordsTable(t, tr, CrudOp.Insert);
                }
            }
        }

        /// <summary>
        /// After a rebuild: forgets new records whose table or row is gone.
        /// </summary>
        public static void RemoveAllNotExisting()
        {
            foreach (var table in NewRecordsTableNames())
            {
                var pk = localTableExists(table) ? conn.ExecuteQuery("select Name from TableColumn where TableName = ? and IsPK = 1", table, typeof(string))
                    ?.Select(r => r[0] as string).FirstOrDefault() : null;
                if (pk == null)
                    RemoveRecordFromNewList(table);
                else
                    conn.ExecuteNonQuery("delete from NewListRecords where TableName = ? and PrimaryKey not in (select \"" + pk + "\" from \"" + table + "\")", table);
            }
        }

        static bool localTableExists(string name) =>
            conn?.ExecuteQuery("select 1 from sqlite_master where type = 'table' and name = ?", name, typeof(int))?.Any() == true;

        public static List<string> NewRecordsTableNames() =>
            conn?.ExecuteQuery("select distinct TableName from NewListRecords", typeof(string))?.Select(r => r[0] as string).ToList() ?? new List<string>();

        /// <summary>
        /// Whether lists opened under this name show new records: yes unless the user switched
        /// the name off (InterestedInNewRecords). Lists opened without a name always do.
        /// </summary>
        public static bool DisplayNewForTable(string name) => string.IsNullOrEmpty(name) || InterestedInNewRecords.TableIsInteresting(name);

        /// <summary>
        /// Keys of the table's new records, typed as the table's key column, so they compare
        /// with the keys of the list's records. Empty when the table or the name is switched off.
        /// </summary>
        public static List<object> GetPksOfTable(string tableName, string name)
        {
            var pk = BaseTable.GetTable(tableName)?.Columns?.FirstOrDefault(c => c.IsPK);
            if (conn == null || pk == null || !DisplayNewForTable(name) || !InterestedInNewRecords.TableIsInteresting(tableName))
                return new List<object>();
            var key = "\"" + tableName + "\".\"" + pk.Name + "\"";
            return conn.ExecuteQuery("select " + key + " from NewListRecords inner join \"" + tableName + "\" on " + key + " = NewListRecords.PrimaryKey where NewListRecords.TableName = ?",
                new TableField[] { new TableField { ColumnName = "TableName", Type = ColType.Text, FieldValue = tableName } }, new[] { pk.Type })
                ?.Select(r => r[0]).ToList() ?? new List<object>();
        }

        /// <summary>
        /// Asks the tiles menu to recount its badges.
        /// </summary>
        public static void UpdateTiles()
        {
            MessagingCenter.Send<object>(new object(), TilesMenuView.UpdateTilesNewRecordsNumberMessage);
        }

        /// <summary>
        /// How many new records the tile's list shows: its count query (the list built in count
        /// mode) run with the values of the command's fixed conditions. 0 when marking is off or
        /// the list's table has no new records.
        /// </summary>
        public static int CountNewRecords(Command item, List<string> tableNames)
        {
            string table = null;
            if (!MarkNewAddedRecords || conn == null || item?.TargetEntityName == null || tableNames == null
                || BaseTable.GetListTables()?.TryGetValue(item.TargetEntityName, out table) != true || !tableNames.Contains(table)
                || !InterestedInNewRecords.TableIsInteresting(table))
                return 0;
            var list = new RecordList(item.TargetEntityName, item.Items, null, false, item.CmdType, true, item.Name);
            if (string.IsNullOrEmpty(list.newRecordsCountQuery))
                return 0;
            // The same parameters, in the same order, as RecordList.getWhere gives a list with no
            // reference record: one for each condition whose expression is a bare value or a
            // comparison with a quoted value; a comparison with an unquoted value is in the text.
            var args = new List<TableField>();
            foreach (var c in list.newRecordsCountConditions.Where(c => !string.IsNullOrEmpty(c?.Expr)))
            {
                bool parsed = Record.ParseExpression(c.Expr, out _, out string value, out bool isCondition);
                if (parsed && !isCondition)
                    continue;
                var type = list.Columns?.FirstOrDefault(col => col.Name.Equals(c.ToCol))?.Type;
                args.Add(new Field(new Column { Name = c.ToCol + "_condition", Type = type ?? ColType.Text })
                {
                    Value = type == null ? (parsed ? value : c.Expr) : Field.ValueFromString(parsed ? value : c.Expr, type.Value)
                });
            }
            var count = conn.ExecuteQuery(list.newRecordsCountQuery, args, new[] { ColType.Int })?.FirstOrDefault()?.FirstOrDefault();
            return count == null ? 0 : Convert.ToInt32(count);
        }
    }
}
