/*
 * Stores, per table name, whether new records of that table are of interest. The values live in
 * the InterestedInNewRecords table of the active connection, with an in-memory cache in front.
 * Reads fill the cache from the database and default to true when no row exists, and writes update
 * both. Reset clears only the cache, so the next read goes back to the database.
 */
using System.Collections.Generic;
using System.Linq;

namespace PriraLix.MobileErp
{
    public class InterestedInNewRecords
    {
        public static void CreateTable()
        {
            if (Connection.IsActiveAndValid)
                CreateTable(Connection.ActiveConnection);
        }

        public static void CreateTable(Connection con)
        {
            if (con == null)
                return;
            con.ExecuteNonQuery("create table if not exists \"InterestedInNewRecords\"( \"TableName\" varchar primary key not null, \"Interesting\" boolint)");
        }

        /// <summary>
        /// Cache keyed by table name, kept until Reset clears it.
        /// </summary>
        private static Dictionary<string, bool> interests = new Dictionary<string, bool>();

        public static void SetTableInterest(string name, bool interest)
        {
            if (!Connection.IsActiveAndValid || string.IsNullOrEmpty(name))
                return;
            interests[name] = interest;
            // "insert or replace" keys on the TableName primary key, so each table keeps a single
            // row.
            Connection.ActiveConnection.ExecuteNonQuery("insert or replace into InterestedInNewRecords (TableName, Interesting) values(?, ?)", name, interest);
        }

        public static bool TableIsInteresting(string name)
        {
            if (!Connection.IsActiveAndValid || string.IsNullOrEmpty(name))
                return false;
            if (interests.ContainsKey(name))
                return interests[name];
            var get = Connection.ActiveConnection.ExecuteQuery("select Interesting from InterestedInNewRecords where TableName = ?", name, typeof(bool))
            ?.FirstOrDefault();
            // A table with no stored row, or with a non-boolean value, counts as interesting, and
            // that default is not cached.
            if (get == null || get[0] == null || !(get[0] is bool))
                return true;
            var res = (bool)(get[0]);
            interests[name] = res;
            return res;
        }

        internal static void UpdateState(string name)
        {
            if (!Connection.IsActiveAndValid || string.IsNullOrEmpty(name))
                return;
            // Flips the current value, so a table that was never set reads true and is stored as
            // false. The new-record tiles are then refreshed.
            var cur = TableIsInteresting(name);
            SetTableInterest(name, !cur);
            interests[name] = !cur;
            NewRecordsList.UpdateTiles();
        }

        internal static void Reset()
        {
            interests.Clear();
        }
    }
}
