/*
 * Holds one table of string-valued rows together with its column definitions and keys, and
 * converts it to and from JSON through a JsonTextReader and JsonTextWriter. The constructor calls
 * Init, which builds a map from column name to position and subscribes to the CollectionChanged
 * events of Columns and Rows. From then on, adding a column records it in the map, links it back
 * to the table and widens every row's data array. Adding a row links the row back to the table.
 * TableRow's name indexer depends on this map. fromJson builds a table by adding columns and rows
 * through these same events, and toJson writes the properties in the order fromJson needs.
 */
namespace PriraLix.MobileErp.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Runtime.Serialization;

    using Newtonsoft.Json;

    [DataContract]
    public class Table : IEquatable<Table>, IDisposable
    {
        public const string NEW_RECORD_PREFIX = "\u2000New\u2001";
        public const string DEL_RECORD_PREFIX = " \u2000Del\u2001";

        /// <summary>
        /// Backing store for Rows, kept separate so the setter can attach each row to this table.
        /// </summary>
        private ObservableCollection<TableRow> _rows;

        private string _name;

        /// <summary>
        /// Maps a column name to its position in Columns; built by Init and kept current by
        /// ColsChanged. Init uses Dictionary.Add, so it throws if two columns share a name.
        /// </summary>
        private Dictionary<string, int> name2index;

        [DataMember]
        public ObservableCollection<TableColumn> Columns { get; set; }

        [DataMember]
        public List<TableKey> Keys { get; set; }

        [DataMember]
        public ObservableCollection<TableRow> Rows
        {
            get => _rows;

            set
            {
                _rows = value;
                // Points each incoming row at this table so the row's column-name indexer can
                // resolve names through this[string]; only the rows present at assignment are
                // linked here.
                foreach (var r in _rows)
                {
                    r.tbl = this;
                }
            }
        }

        /// <summary>
        /// Gets or sets the table name.
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        public string Name
        {
            get => _name;

            set
            {
                _name = value;
                // Pushes the new name to every column so each column's TableName follows renames,
                // including columns added before the name was known, as happens in fromJson.
                foreach (TableColumn col in Columns)
                {
                    col.TableName = _name;
                }
            }
        }

        /// <summary>
        /// Gets or sets the father table name.
        /// </summary>
        /// <value>The name of the father.</value>
        [DataMember]
        public string FatherName { get; set; }

        public Table()
        {
            this._rows = new ObservableCollection<TableRow>();
            this.Columns = new ObservableCollection<TableColumn>();
            this.Keys = new List<TableKey>();
            // Columns and Rows must exist before Init, which walks Columns and subscribes to the
            // CollectionChanged events of both collections.
            this.Init();
        }

        /// <summary>
        /// Unsubscribes from the current collections and drops them; afterwards Columns, Rows and
        /// Keys are null, so members that iterate them, such as the Name setter, throw.
        /// </summary>
        public void Dispose()
        {
            if (Columns != null)
            {
                Columns.CollectionChanged -= this.ColsChanged;
            }

            if (Rows != null)
            {
                Rows.CollectionChanged -= this.RowsChanged;
            }

            _rows = null;
            Columns = null;
            Keys = null;
        }


        public void Init()
        {
            // Rebuilds the map from scratch with each column's current position; for example,
            // columns A, B, C give A→0, B→1, C→2.
            this.name2index = new Dictionary<string, int>();
            foreach (TableColumn tc in this.Columns)
            {
                this.name2index.Add(tc.Name, this.Columns.IndexOf(tc));
            }

            this.Columns.CollectionChanged += this.ColsChanged;
            this.Rows.CollectionChanged += this.RowsChanged;
        }

        /// <summary>
        /// Handles only added rows, linking each one to this table; removed rows keep their link.
        /// </summary>
        void RowsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (TableRow tr in e.NewItems)
                {
                    tr.tbl = this;
                }
            }
        }

        void ColsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (TableColumn tc in e.NewItems)
                {
                    // Setting the owner also copies the table's current name into TableName. The
                    // position is then recorded, and an existing entry for the same name is
                    // overwritten.
                    tc.parentTable = this;
                    this.name2index[tc.Name] = this.Columns.IndexOf(tc);
                }

                // Widens each row's array to the new column count, copying old values by position
                // so that new slots start null. For example, a row holding three values gets four
                // slots after a fourth column is added, with index 3 null. A row with no array
                // gets an all-null one.
                foreach (TableRow tr in this.Rows)
                {
                    string[] tmp = tr.RawData;
                    tr.RawData = new string[this.Columns.Count];
                    for (int i = 0; tmp != null && i < tmp.Length; i++)
                    {
                        tr.RawData[i] = tmp[i];
                    }
                }
            }

            // On removal the removed names are dropped from the map, and row arrays keep their
            // length.
            if (e.OldItems != null)
            {
                foreach (TableColumn tc in e.OldItems)
                {
                    this.name2index.Remove(tc.Name);
                }
            }
        }

        /// <summary>
        /// Gets the index of the col by name.
        /// </summary>
        /// <value><c>The requested index</c>.</value>
        /// <param name="colname">The column name</param>
        public int this[string colname]
        {
            // Returns the position of the named column, building the map first if it is absent. An
            // unknown name throws KeyNotFoundException from the dictionary, so call ContainsColumn
            // first when the name may be missing.
            get
            {
                if (this.name2index == null)
                {
                    this.Init();
                }

                return this.name2index[colname];
            }
        }

        /// <summary>
        /// Checks membership through the same map, building it on first use like the name indexer.
        /// </summary>
        public bool ContainsColumn(string columnName)
        {
            if (this.name2index == null)
            {
                this.Init();
            }

            return this.name2index.ContainsKey(columnName);
        }

        /// <summary>
        /// Gets the <see cref="TableRow"/> at the specified index.
        /// </summary>
        /// <param name="index">Index.</param>
        public TableRow this[int index] => Rows[index];

        /// <summary>
        /// Reads a JSON object and populates this instance.
        /// </summary>
        /// <param name="reader">The input JSON, postioned at the (first) open curly parentheses.</param>
        /// <param name="insertRow">Optional, a callback function (with a signature of: (i, tbl, rawdata, oldIndices, tags) )</param>
        /// <returns>This instance populated from the JSON.</returns>
        public static Table fromJson(JsonTextReader reader, Func<int, Table, string[], int[], string[], bool, int> insertRow = null)
        {
            //read the opening curly parentheses
            if (!reader.Read())
            {
                return null;
            }

            // Returning null when the next token is not an object start means the reader must sit
            // just before the table object.
            if (reader.TokenType != JsonToken.StartObject)
            {
                return null;
            }

            // cols records how many columns were read and sizes each row's array, so Columns must
            // come before Rows in the JSON. If Rows comes first, cols is still 0, every row gets
            // an empty array and its values are dropped. rows counts the rows read and is passed
            // as the row index to insertRow.
            int cols = 0;
            int rows = 0;
            Table ret = new Table();

            // Each pass reads one property name; the loop ends at the first other token, normally
            // the object's closing brace.
            while (reader.Read())
            {
                //should be a property
                if (reader.TokenType != JsonToken.PropertyName)
                {
                    break;
                }

                switch (reader.Value.ToString())
                {
                    case "Columns":
                        //form is: Columns: [ {...}, {...},...]
                        reader.Read();
                        if (reader.TokenType == JsonToken.StartArray)
                        {
                            //read each TableColumn
                            while (true)
                            {
                                // A null result marks the end of the array, because
                                // TableColumn.fromJson returns null once it reads the closing
                                // bracket instead of an object start.
                                var c = TableColumn.fromJson(reader);
                                if (c == null)
                                {
                                    break;
                                }

                                // Adding through Columns fires ColsChanged, which links the column
                                // and records its name in the map.
                                ret.Columns.Add(c);
                            }

                            cols = ret.Columns.Count;
                        }

                        break;

                    case "Keys":
                        //form is: Keys: [ {...}, {...},...]
                        reader.Read();
                        if (reader.TokenType == JsonToken.StartArray)
                        {
                            //read each TableKey
                            while (true)
                            {
                                var c = TableKey.fromJson(reader);
                                if (c == null)
                                {
                                    break;
                                }

                                ret.Keys.Add(c);
                            }
                        }

                        break;

                    case "Rows":
                        //form is: Rows: [ {...}, {...}, ...]
                        reader.Read();
                        if (reader.TokenType == JsonToken.StartArray)
                        {
                            //read each TableRow
                            while (true)
                            {
                                var r = TableRow.fromJson(reader, cols);
                                if (r == null)
                                {
                                    break;
                                }

                                // With a callback, each row goes to insertRow with its running
                                // index and raw values instead of into Rows. The callback's return
                                // value is ignored, and the remaining arguments are null, null and
                                // false.
                                if (insertRow != null)
                                {
                                    insertRow(rows, ret, r.RawData, null, null, false);
                                }
                                else
                                {
                                    // Adding fires RowsChanged, which attaches the row to this
                                    // table.
                                    ret.Rows.Add(r);
                                }

                                rows++;
                            }
                        }

                        break;

                    case "Name":
                        reader.Read();
                        // Setting Name here also renames every column already read, since the Name
                        // setter pushes the name to Columns.
                        ret.Name = reader.Value == null ? null : reader.Value.ToString();
                        break;

                    case "FatherName":
                        reader.Read();
                        ret.FatherName = reader.Value == null ? null : reader.Value.ToString();
                        break;

                    default:
                        //some weird property, skip it, and don't bother to log
                        reader.Read();
                        break;
                }
            }

            // The final call uses index -1 with null data, and it happens only if at least one row
            // reached the callback.
            if (insertRow != null && rows > 0)
            {
                //special case: commit the pending insert
                insertRow(-1, ret, null, null, null, false);
            }

            return ret;
        }

        /// <summary>
        /// Serializes this instance to JSON
        /// </summary>
        public void toJson(JsonTextWriter writer)
        {
            // Writes Name, FatherName, Columns, Keys and Rows in that order, so Columns precede
            // Rows as fromJson requires. A null collection is passed to SyncData.writeJson as null
            // instead of being written as an array.
            writer.WriteStartObject();

            SyncData.writeJson(writer, "Name", this.Name);

            SyncData.writeJson(writer, "FatherName", this.FatherName);

            #region columns
            if (this.Columns != null)
            {
                //form is: Columns: [ {...}, {...}, ...]
                writer.WritePropertyName("Columns");
                writer.WriteStartArray();
                foreach (var c in this.Columns)
                {
                    c.toJson(writer);
                }

                writer.WriteEndArray();
            }
            else
            {
                SyncData.writeJson(writer, "Columns", null);
            }

            #endregion

            #region keys
            if (this.Keys != null)
            {
                //form is: Keys: [ {...}, {...}, ...]
                writer.WritePropertyName("Keys");
                writer.WriteStartArray();
                foreach (var c in this.Keys)
                {
                    c.toJson(writer);
                }

                writer.WriteEndArray();
            }
            else
            {
                SyncData.writeJson(writer, "Keys", null);
            }
            #endregion keys

            #region rows
            if (this.Rows != null)
            {
                //form is: Rows: [ {...}, {...}, ...]
                writer.WritePropertyName("Rows");
                writer.WriteStartArray();
                foreach (var r in this.Rows)
                {
                    r.toJson(writer);
                }

                writer.WriteEndArray();
            }
            else
            {
                SyncData.writeJson(writer, "Rows", null);
            }
            #endregion rows

            writer.WriteEndObject();
        }

        /// <summary>
        /// Compares columns, keys and rows position by position, so the same items in a different
        /// order are unequal, and then compares Name and FatherName. Rows are compared by their
        /// data and Op only, not by the table they belong to.
        /// </summary>
        public bool Equals(Table other)
        {
            if (this.Columns.Count != other.Columns.Count)
            {
                return false;
            }
            for (int i = 0; i < this.Columns.Count; i++)
            {
                if (!this.Columns[i].Equals(other.Columns[i]))
                {
                    return false;
                }
            }

            if (this.Keys.Count != other.Keys.Count)
            {
                return false;
            }
            for (int i = 0; i < this.Keys.Count; i++)
            {
                if (!this.Keys[i].Equals(other.Keys[i]))
                {
                    return false;
                }
            }
            if (this.Rows.Count != other.Rows.Count)
            {
                return false;
            }

            for (int i = 0; i < this.Rows.Count; i++)
            {
                if (!this.Rows[i].Equals(other.Rows[i]))
                {
                    return false;
                }
            }

            if (!Object.Equals(this.Name, other.Name))
            {
                return false;
            }

            if (!Object.Equals(this.FatherName, other.FatherName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the table name, which may be null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
