using System;
using System.Collections.Generic;
using System.Linq;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// Saved list filters, one row per chosen value, in ListFilterFields of the main database
    /// (the counterpart of ListSortItems).
    /// </summary>
    public static class ListFilterItems
    {
        public static void CreateTable(ISQLite db)
        {
            if (db == null)
                return;
            db.ExecuteNonQuery("create table if not exists \"ListFilterFields\"( \"ConnectionName\" varchar, \"ListName\" varchar, \"ColumnName\" varchar, \"Value\" varchar)");
            db.ExecuteNonQuery("create unique index if not exists \"ListFilterFields_Idx\" on \"ListFilterFields\" (\"ConnectionName\", \"ListName\", \"ColumnName\", \"Value\")");
        }

        public static void RemoveFilter(string connectionName)
        {
            if (!string.IsNullOrEmpty(connectionName))
                Database.ExecuteNonQuery("delete from ListFilterFields where ConnectionName = ?", connectionName);
        }

        /// <summary>
        /// (column, value) pairs; null without a connection or list name.
        /// </summary>
        public static List<Tuple<string, string>> GetFilterColumns(string connectionName, string listName)
        {
            if (string.IsNullOrEmpty(connectionName) || string.IsNullOrEmpty(listName))
                return null;
            return Database.ExecuteQuery("select ColumnName, Value from ListFilterFields where ConnectionName = ? and ListName = ?", connectionName, listName, typeof(string), typeof(string))
                ?.Select(r => new Tuple<string, string>(r[0] as string, r[1] as string)).ToList();
        }

        /// <summary>
        /// Replaces the list's saved filter; an empty list of values clears it.
        /// </summary>
        public static void SetFilter(string connectionName, string listName, List<Tuple<string, string>> values)
        {
            if (string.IsNullOrEmpty(connectionName) || string.IsNullOrEmpty(listName) || values == null)
                return;
            Database.ExecuteNonQuery("delete from ListFilterFields where ConnectionName = ? and ListName = ?", connectionName, listName);
            foreach (var v in values)
                Database.ExecuteNonQuery("insert or replace into ListFilterFields (ConnectionName, ListName, ColumnName, Value) values(?,?,?,?)", connectionName, listName, v.Item1, v.Item2);
        }
    }
}
