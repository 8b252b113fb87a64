/*
 * Describes a named key over a table as an ordered list of column names plus a uniqueness flag,
 * and converts it to and from JSON. A new key starts with an empty name, an empty column list and
 * IsUnique false, so properties missing from the JSON keep those defaults. Table.fromJson calls
 * fromJson once per array element and stops when it returns null.
 */
namespace PriraLix.MobileErp.Models
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Newtonsoft.Json;

    [DataContract]
    public class TableKey : IEquatable<TableKey>
    {
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Holds column names, not positions; their order matters to Equals.
        /// </summary>
        [DataMember]
        public List<string> Cols { get; set; }

        [DataMember]
        public bool IsUnique { get; set; }

        public TableKey()
        {
            this.Cols = new List<string>();
            this.IsUnique = false;
            this.Name = string.Empty;
        }

        public static TableKey fromJson(JsonTextReader reader)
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

            // Returning null above when no object starts is what ends the caller's key array loop.
            TableKey ret = new TableKey();

            while (reader.Read())
            {
                //should be a property
                if (reader.TokenType != JsonToken.PropertyName)
                {
                    break;
                }

                switch (reader.Value.ToString())
                {
                    case "Name":
                        reader.Read();
                        ret.Name = reader.Value == null ? null : reader.Value.ToString();
                        break;

                    case "IsUnique":
                        reader.Read();
                        // Only a JSON true, which reads as the text "True", sets the flag.
                        ret.IsUnique = (reader.Value != null && reader.Value.ToString().Equals("True"));
                        break;

                    case "Cols":
                        // An array value is rebuilt entry by entry, keeping nulls as null and
                        // stopping at the first token that is neither null nor a string, normally
                        // the closing bracket. Any other value, such as null, leaves the default
                        // empty list.
                        if (reader.Read())
                        {
                            if (reader.TokenType == JsonToken.StartArray)
                            {
                                ret.Cols = new List<string>();
                                while (true)
                                {
                                    reader.Read();

                                    if (reader.TokenType == JsonToken.Null)
                                    {
                                        ret.Cols.Add(null);
                                    }
                                    else if (reader.TokenType == JsonToken.String)
                                    {
                                        ret.Cols.Add(reader.Value.ToString());
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }


                            break;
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

            SyncData.writeJson(writer, "Name", this.Name);

            // A null list is passed to SyncData.writeJson as null instead of being written as an
            // array.
            if (Cols != null)
            {
                //form is: Cols: [ "...", "...", ...]
                writer.WritePropertyName("Cols");
                writer.WriteStartArray();
                foreach (string c in this.Cols)
                {
                    writer.WriteValue(c);
                }
                writer.WriteEndArray();
            }
            else
            {
                SyncData.writeJson(writer, "Cols", null);
            }

            SyncData.writeJson(writer, "IsUnique", this.IsUnique);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Compares Name and IsUnique, then Cols position by position with ordinal string equality.
        /// A null entry matches only null. Two null lists are equal, while a null list never equals
        /// a non-null one, even an empty one.
        /// </summary>
        public bool Equals(TableKey other)
        {
            if (!Object.Equals(this.Name, other.Name))
                return false;

            if (this.IsUnique != other.IsUnique)
                return false;

            if (this.Cols != null && other.Cols != null)
            {
                if (this.Cols.Count != other.Cols.Count)
                    return false;

                for (int i = 0; i < Cols.Count; i++)
                {
                    if (this.Cols[i] != null && other.Cols[i] != null)
                    {
                        if (!this.Cols[i].Equals(other.Cols[i]))
                            return false;
                    }
                    else if (this.Cols[i] != null || other.Cols[i] != null)
                    {
                        return false;
                    }
                }
            }
            else if (this.Cols != null || other.Cols != null)
            {
                return false;
            }
            return true;
        }
    }
}
