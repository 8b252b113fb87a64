/*
 * Holds one row of a Table as a string array with one slot per column, plus a CrudOp. Values are
 * reached by position, or by column name through the owning table's name-to-position map. The name
 * lookup works only once the tbl link is set, either by the TableRow(Table) constructor or when
 * the row is added to a Table's Rows. fromJson sizes the array from the column count the caller
 * passes and stores every value as text, and toJson writes the array and Op back.
 */
namespace PriraLix.MobileErp.Models
{
    using System;

    using System.Runtime.Serialization;

    using Newtonsoft.Json;

    [DataContract]
    public class TableRow : IEquatable<TableRow>
    {
        /// <summary>
        /// Owning table, set by Table when the row is assigned or added, and used here only to look
        /// up column positions.
        /// </summary>
        internal Table tbl;

        /// <summary>
        /// The row's values, indexed by column position and serialized under the name d.
        /// </summary>
        [DataMember]
        private string[] d { get; set; }

        /// <summary>
        /// Returns and replaces the same array reference, so writes through it change the row;
        /// Table's ColsChanged replaces it when columns are added.
        /// </summary>
        public string[] RawData
        {
            get => this.d;

            set => this.d = value;
        }

        [DataMember]
        public CrudOp Op { get; set; }

        public string this[int index]
        {
            get => this.d[index];

            set => this.d[index] = value;
        }

        /// <summary>
        /// Looks up the column's position through tbl, so it throws if the row has no table or the
        /// name is unknown.
        /// </summary>
        public string this[String colname]
        {
            get => this.d[this.tbl[colname]];

            set => this.d[this.tbl[colname]] = value;
        }

        public TableRow(Table tbl)
        {
            this.tbl = tbl;
            // Sized to the table's column count at construction; later columns widen it through
            // ColsChanged only while the row is in that table's Rows.
            this.d = new string[this.tbl.Columns.Count];
        }

        /// <summary>
        /// Leaves both the array and tbl null; fromJson fills the array, and Table links the row
        /// when it is added.
        /// </summary>
        public TableRow()
        {
            ;
        }

        public static TableRow fromJson(JsonTextReader reader, int cols)
        {
            //read the opening curly parentheses
            if (!reader.Read())
            {
                return null;
            }

            if (reader.TokenType != JsonToken.StartObject)
            {
                return null;
            }

            TableRow ret = new TableRow();

            while (reader.Read())
            {
                //should be a property
                if (reader.TokenType != JsonToken.PropertyName)
                {
                    break;
                }

                switch (reader.Value.ToString())
                {
                    case "d":
                        if (reader.Read())
                        {
                            if (reader.TokenType == JsonToken.StartArray)
                            {
                                DateParseHandling prevDateHandling = reader.DateParseHandling;
                                reader.DateParseHandling = DateParseHandling.None;
                                // The array has exactly cols slots. Extra values are counted but
                                // dropped, and a shorter JSON array leaves the trailing slots
                                // null. For example, with cols 3 and values ["a", null, "b", "c"],
                                // d becomes a, null, b, and "c" is skipped.
                                ret.d = new string[cols];
                                int i = 0;
                                while (true)
                                {
                                    reader.Read();

                                    if (reader.TokenType == JsonToken.Null)
                                    {
                                        if (i < ret.d.Length)
                                        {
                                            ret.d[i] = null;
                                        }

                                        i++;
                                    }
                                    else if (reader.TokenType == JsonToken.Date || reader.TokenType == JsonToken.String)
                                    {
                                        if (i < ret.d.Length)
                                        {
                                            // Date parsing is turned off while reading the array,
                                            // so the stored text matches the source text.
                                            ret.d[i] = reader.Value.ToString();
                                        }

                                        i++;
                                    }
                                    else
                                    {
                                        // Any token other than null, string or date ends the loop;
                                        // normally this is the closing bracket.
                                        break;
                                    }
                                }

                                // Restores the caller's setting so date handling for later
                                // properties and rows is unchanged.
                                reader.DateParseHandling = prevDateHandling;
                            }


                            break;
                        }

                        break;

                    case "Op":
                        reader.Read();
                        if (reader.Value == null)
                        {
                            ret.Op = CrudOp.None;
                        }
                        else if (reader.Value is long)
                        {
                            // Json.NET reports integer tokens as long, so this is the usual path;
                            // a string value is parsed as an int instead, and a null gives
                            // CrudOp.None.
                            ret.Op = (CrudOp)(long)reader.Value;
                        }
                        else
                        {
                            ret.Op = (CrudOp)int.Parse(reader.Value.ToString());
                        }
                        break;

                    default:
                        //some weird property, skip it, and don't bother to log
                        reader.Read();
                        break;
                }
            }

            return ret;
        }

        public void toJson(JsonTextWriter writer)
        {
            writer.WriteStartObject();

            // A null array is passed to SyncData.writeJson as null, while null slots inside an
            // array are written as JSON nulls.
            if (this.d != null)
            {
                //form is: d: [ "...", "...", ...]
                writer.WritePropertyName("d");
                writer.WriteStartArray();
                foreach (String c in this.d)
                {
                    writer.WriteValue(c);
                }

                writer.WriteEndArray();
            }
            else
            {
                SyncData.writeJson(writer, "d", null);
            }

            SyncData.writeJson(writer, "Op", (int)this.Op);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Compares values slot by slot with ordinal string equality, where a null slot matches
        /// only null, and then compares Op. tbl is not compared, so rows of different tables with
        /// the same data are equal.
        /// </summary>
        public bool Equals(TableRow other)
        {
            if (d != null && other.d != null)
            {
                if (this.d.Length != other.d.Length)
                    return false;

                for (int i = 0; i < this.d.Length; i++)
                {
                    if (this.d[i] != null && other.d[i] != null)
                    {
                        if (!this.d[i].Equals(other.d[i]))
                            return false;
                    }
                    else if (this.d[i] != null || other.d[i] != null)
                    {
                        return false;
                    }
                }
            }
            else if (this.d != null || other.d != null)
            {
                return false;
            }
            if (!this.Op.Equals(other.Op))
                return false;

            return true;
        }
    }

}
