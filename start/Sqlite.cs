using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;

namespace PriraLix.MobileErp.Start
{
    /// <summary>
    /// The app's databases: encrypted SQLite files (SQLite3 Multiple Ciphers) in the data folder.
    /// Statements run one at a time on one connection; the strings are encrypted by StringCrypto.
    /// The "?" parameters of the app's SQL take the values in order.
    /// </summary>
    public class Sqlite : ISQLite
    {
        readonly object sync = new object();
        SqliteConnection connection;
        string filename;
        string password;
        int savepoints;

        public string GetDBDirectory() => Directory.CreateDirectory(Path.Combine(Program.DataFolder, "databases")).FullName;

        string pathOf(string file) => Path.Combine(GetDBDirectory(), file);

        string connectionString(string file) => new SqliteConnectionStringBuilder { DataSource = pathOf(file), Password = password ?? "", Pooling = false }.ToString();

        public bool DBExists(string filename) => File.Exists(pathOf(filename));

        /// <summary>
        /// This engine has no licence of its own to ask for, so need_license asks nothing more.
        /// </summary>
        public void OpenConnection(string filename, string password, bool need_license = true, bool clearDb = false)
        {
            lock (sync)
            {
                CloseConnection();
                if (clearDb)
                    DeleteDB(filename);
                this.filename = filename;
                this.password = password;
                connection = new SqliteConnection(connectionString(filename));
                connection.Open();
                // The app's SQL writes some string literals in double quotes, as the phone's SQLite takes them.
                SQLitePCL.raw.sqlite3_db_config(connection.Handle, SQLitePCL.raw.SQLITE_DBCONFIG_DQS_DML, 1, out _);
                SQLitePCL.raw.sqlite3_db_config(connection.Handle, SQLitePCL.raw.SQLITE_DBCONFIG_DQS_DDL, 1, out _);
            }
        }

        public void CloseConnection()
        {
            lock (sync)
            {
                connection?.Dispose();
                connection = null;
            }
        }

        public void DeleteDB() => DeleteDB(filename);

        public void DeleteDB(string filename)
        {
            lock (sync)
            {
                if (filename == this.filename)
                    CloseConnection();
                foreach (var suffix in new[] { "", "-wal", "-shm", "-journal" })
                    File.Delete(pathOf(filename + suffix));
            }
        }

        /// <summary>
        /// Statements are prepared for each call; none are kept.
        /// </summary>
        public void ClearQueryCache() { }

        public string EncryptString(string src) => StringCrypto.EncryptString(src);

        public string DecryptString(string crypted) => StringCrypto.DecryptString(crypted);

        public string ComputeHash(string toHash) => StringCrypto.ComputeHash(toHash);

        SqliteCommand command(string query, IEnumerable<object> args)
        {
            var cmd = connection.CreateCommand();
            cmd.CommandText = numbered(query);
            int i = 0;
            foreach (var a in args)
                cmd.Parameters.AddWithValue("?" + ++i, dbValue(a));
            return cmd;
        }

        /// <summary>
        /// Gives each bare "?" outside quotes its number ("?1", "?2"…).
        /// </summary>
        static string numbered(string query)
        {
            var sb = new System.Text.StringBuilder();
            char quote = '\0';
            int n = 0;
            for (int i = 0; i < query.Length; i++)
            {
                char c = query[i];
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"' || c == '[' || c == '`')
                    quote = c == '[' ? ']' : c;
                else if (c == '?' && (i + 1 >= query.Length || !char.IsDigit(query[i + 1])))
                {
                    sb.Append('?').Append(++n);
                    continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        static object dbValue(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                case bool b: return b ? 1 : 0;
                case DateTime d: return d.ToString(ColTypeExtensions.TimeFormat, CultureInfo.InvariantCulture);
                case Enum e: return Convert.ToInt64(e);
                case TableField f: return inValue(f);
                default: return value;
            }
        }

        static object inValue(TableField field)
        {
            if (field.FieldValue is DateTime d && field.Type.IsDate())
                return d.ToString(field.Type.DateFormat(false), CultureInfo.InvariantCulture);
            return dbValue(field.FieldValue);
        }

        /// <summary>
        /// NULL read as a value type gives its default, as a cursor's getInt gives 0; a column's
        /// type (Nullable) keeps it null.
        /// </summary>
        static object outValue(object value, Type type)
        {
            if (value is DBNull)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(bool))
                return value is string s ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            if (type == typeof(DateTime))
                return DateTime.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.MinValue;
            if (type == typeof(string))
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        static Type typeOf(ColType type)
        {
            var t = type.IsDate() ? typeof(DateTime) : type.CSharpType();
            return t.IsValueType ? typeof(Nullable<>).MakeGenericType(t) : t;
        }

        List<List<object>> query(string query, IEnumerable<object> args, IList<Type> outTypes)
        {
            lock (sync)
            using (var cmd = command(query, args))
            using (var reader = cmd.ExecuteReader())
            {
                var rows = new List<List<object>>();
                while (reader.Read())
                {
                    var row = new List<object>();
                    int count = outTypes.Count > 0 ? Math.Min(outTypes.Count, reader.FieldCount) : reader.FieldCount;
                    for (int i = 0; i < count; i++)
                        row.Add(outTypes.Count > 0 ? outValue(reader.GetValue(i), outTypes[i]) : reader.IsDBNull(i) ? null : reader.GetValue(i));
                    rows.Add(row);
                }
                return rows;
            }
        }

        /// <summary>
        /// The args are the parameter values, followed by the result types: System.Type values or
        /// arrays of ColType. With no result types a row holds every column as SQLite gives it.
        /// </summary>
        public IEnumerable<List<object>> ExecuteQuery(string query, params object[] args)
        {
            var types = new List<Type>();
            var values = new List<object>();
            foreach (var a in args ?? new object[] { null })
            {
                if (a is Type t)
                    types.Add(t);
                else if (a is IEnumerable<ColType> cols)
                    types.AddRange(cols.Select(typeOf));
                else
                    values.Add(a);
            }
            return this.query(query, values, types);
        }

        public IEnumerable<List<object>> ExecuteQuery(string query, IEnumerable<TableField> inArgs, IEnumerable<ColType> outTypes) =>
            this.query(query, (inArgs ?? Enumerable.Empty<TableField>()).Select(inValue).ToList(), (outTypes ?? Enumerable.Empty<ColType>()).Select(typeOf).ToList());

        /// <summary>
        /// False, with the error logged, when the statement fails.
        /// </summary>
        public bool ExecuteNonQuery(string query, params object[] args)
        {
            try
            {
                lock (sync)
                using (var cmd = command(query, args ?? new object[] { null }))
                    cmd.ExecuteNonQuery();
                return true;
            }
            catch (SqliteException e)
            {
                Console.Error.WriteLine($"sql: {e.Message} in {query}");
                return false;
            }
        }

        void run(string sql)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A savepoint, so it also nests inside BeginTransaction; a failure undoes its work and is
        /// thrown on.
        /// </summary>
        public void RunInTransaction(System.Action a)
        {
            string name;
            lock (sync)
            {
                name = "t" + ++savepoints;
                run("savepoint " + name);
            }
            try
            {
                a();
                lock (sync)
                    run("release " + name);
            }
            catch
            {
                lock (sync)
                {
                    run("rollback to " + name);
                    run("release " + name);
                }
                throw;
            }
        }

        public void BeginTransaction()
        {
            lock (sync)
                run("begin");
        }

        public void EndTransaction()
        {
            lock (sync)
                run("commit");
        }

        /// <summary>
        /// The result column names of the query, which is compiled but not run; null with the
        /// engine's message in error when it does not compile.
        /// </summary>
        public string[] ParseQuery(string query, ref string error)
        {
            lock (sync)
            {
                int rc = SQLitePCL.raw.sqlite3_prepare_v2(connection.Handle, query, out var stmt);
                try
                {
                    if (rc != SQLitePCL.raw.SQLITE_OK)
                    {
                        error = SQLitePCL.raw.sqlite3_errmsg(connection.Handle).utf8_to_string();
                        return null;
                    }
                    return Enumerable.Range(0, SQLitePCL.raw.sqlite3_column_count(stmt)).Select(i => SQLitePCL.raw.sqlite3_column_name(stmt, i).utf8_to_string()).ToArray();
                }
                finally
                {
                    stmt?.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets the key to pwd; a file that was not encrypted gets encrypted. The cipher cannot
        /// change the key of a file in WAL mode, so the journal leaves WAL for the change.
        /// </summary>
        public void Rekey(string pwd, bool was_encrypted)
        {
            lock (sync)
            {
                var mode = query("pragma journal_mode", new object[0], new[] { typeof(string) })[0][0] as string;
                run("pragma journal_mode=delete");
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "select quote($key)";
                    cmd.Parameters.AddWithValue("$key", pwd);
                    run("pragma rekey=" + cmd.ExecuteScalar());
                }
                password = pwd;
                run("pragma journal_mode=" + mode);
            }
        }

        /// <summary>
        /// Writes a copy of the open database without a key to newDbName.
        /// </summary>
        public void ClearPassword(string newDbName)
        {
            lock (sync)
            {
                run("pragma wal_checkpoint(truncate)");
                File.Copy(pathOf(filename), pathOf(newDbName), true);
                using (var copy = new SqliteConnection(connectionString(newDbName)))
                {
                    copy.Open();
                    using (var cmd = copy.CreateCommand())
                    {
                        cmd.CommandText = "pragma journal_mode=delete; pragma rekey=''";
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
