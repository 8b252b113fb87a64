/*
 * Declares the database service the app codes against: opening a SQLite file with a password,
 * running queries and commands with positional arguments, and grouping work into transactions. It
 * also covers rekeying or clearing that password, string encryption and hashing, and file
 * housekeeping. Query results come back as a sequence of object lists.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;

namespace PriraLix.MobileErp
{
    public interface ISQLite
    {
        void DeleteDB();
        void DeleteDB(string filename);
        string EncryptString(string src);
        string DecryptString(string crypted);
        string ComputeHash(string toHash);
        string GetDBDirectory();
        bool DBExists(string filename);
        void ClearQueryCache();
        void CloseConnection();

        IEnumerable<List<object>> ExecuteQuery(string query, params object[] args);
        bool ExecuteNonQuery(string query, params object[] args);
        /// <summary>
        /// RunInTransaction wraps a whole delegate, while BeginTransaction and EndTransaction let
        /// callers bracket the work by hand.
        /// </summary>
        void RunInTransaction(System.Action a);
        void BeginTransaction();
        void EndTransaction();
        IEnumerable<List<object>> ExecuteQuery(string query, IEnumerable<TableField> inArgs, IEnumerable<ColType> outTypes);
        /// <summary>
        /// Takes error by ref, so a message can be passed back alongside the returned array.
        /// </summary>
        string[] ParseQuery(string query, ref string error);

        void OpenConnection(string filename, string password, bool need_license = true, bool clearDb = false);
        void Rekey(string pwd, bool was_encrypted);
        void ClearPassword(string newDbName);
    }
}
