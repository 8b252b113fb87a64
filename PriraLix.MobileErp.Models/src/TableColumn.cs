/*
 * Describes one column of a Table: its name, a ColType, a set of flags and a decimal precision,
 * plus a SQL column clause built from them. A column learns its owner through parentTable, which
 * Table sets when the column is added, and keeps the owner's name in TableName; Table's Name
 * setter refreshes that name later. fromJson and toJson read and write the column as a JSON
 * object, and Equals compares the same fields that toJson writes.
 */
namespace PriraLix.MobileErp.Models
{
    using System;
    using System.Runtime.Serialization;

    using Newtonsoft.Json;

    /// <summary>
    /// Represents a table column
    /// </summary>
    [DataContract]
    public class TableColumn : IEquatable<TableColumn>
    {
        /// <summary>
        /// Owning table, set only through parentTable.
        /// </summary>
        Table _tbl;

        /// <summary>
        /// Gets or sets the table name.
        /// </summary>
        /// <value>The name of the owning table.</value>
        [IgnoreDataMember]
        public string TableName { get; set; }

        /// <summary>
        /// Gets or sets the column name.
        /// </summary>
        /// <value>The name of the column.</value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Written to JSON as its integer value; a JSON null reads back as (ColType)6.
        /// </summary>
        [DataMember]
        public ColType Type { get; set; }

        /// <summary>
        /// Adds the primary-key clause to SqlDefinition.
        /// </summary>
        [DataMember]
        public bool IsPK { get; set; }

        [DataMember]
        public bool IsFK { get; set; }

        [DataMember]
        public bool IsUrl { get; set; }

        [DataMember]
        public bool IsFileDesc { get; set; }

        [DataMember]
        public bool IsDeletionMarker { get; set; }

        [DataMember]
        public bool IsId { get; set; }

        [DataMember]
        public bool IncludeAlways { get; set; }

        [DataMember]
        public virtual bool IsLongitude { get; set; }

        [DataMember]
        public virtual bool IsLatitude { get; set; }

        /// <summary>
        /// Gets or sets the decimal precision of a number field
        /// </summary>
        [DataMember]
        public int Decimal { get; set; }

        [DataMember]
        public bool HideInTableMode { get; set; }

        /// <summary>
        /// Builds a column clause from three parts: the name in double quotes, the type's SQL form
        /// from sqlType, and then either " primary key not null" or a single space. For example, a
        /// non-key column named Qty gives "Qty", a space, its SQL type and a trailing space.
        /// </summary>
        public string SqlDefinition => $"\"{Name}\" {Type.sqlType()}{(IsPK ? " primary key not null" : " ")}";

        public TableColumn()
        {
        }

        /// <summary>
        /// Copies the table's name at the moment of assignment; later renames reach this column
        /// through Table's Name setter, not through this link.
        /// </summary>
        internal Table parentTable
        {
            get => this._tbl;

            set
            {
                this._tbl = value;
                TableName = this._tbl.Name;
            }
        }

        /// <summary>
        /// Reads a JSON object and populates this instance.
        /// </summary>
        /// <param name="reader">The input JSON, postioned at the (first) open curly parentheses.</param>
        /// <returns>This instance populated from the JSON.</returns>
        public static TableColumn fromJson(JsonTextReader reader)
        {
            //read the opening curly parentheses
            if (!reader.Read())
            {
                return null;
            }

            // Returns null when the next token is not an object start, which includes the closing
            // bracket of a column array; Table.fromJson relies on that to stop reading columns.
            if (reader.TokenType != JsonToken.StartObject)
            {
                return null;
            }

            TableColumn ret = new TableColumn();

            // Reads name/value pairs until the first non-property token, normally the object's
            // closing brace, which is consumed so the caller's next Read moves past this object.
            while (reader.Read())
            {
                //should be a property
                if (reader.TokenType != JsonToken.PropertyName)
                {
                    break;
                }

                switch (reader.Value.ToString())
                {
                    // TableName is accepted on input even though toJson never writes it; a value
                    // read here is replaced when the column is added to a Table's Columns.
                    case "TableName":
                        reader.Read();
                        ret.TableName = reader.Value == null ? null : reader.Value.ToString();
                        break;

                    case "Name":
                        reader.Read();
                        ret.Name = reader.Value == null ? null : reader.Value.ToString();
                        break;

                    case "Type":
                        reader.Read();
                        // The token's text is parsed as an int, so non-numeric text throws
                        // FormatException; a JSON null becomes (ColType)6.
                        ret.Type = (ColType)(reader.Value == null ? 6 : int.Parse(reader.Value.ToString()));
                        break;

                    case "IsPK":
                        reader.Read();
                        // A JSON boolean true gives the text "True" through bool.ToString, so only
                        // true, or the exact string "True", sets the flag; false, null or any
                        // other text clears it. The flags below follow the same rule.
                        ret.IsPK = (reader.Value != null && reader.Value.ToString().Equals("True"));
                        break;

                    case "IsFK":
                        reader.Read();
                        ret.IsFK = (reader.Value != null && reader.Value.ToString().Equals("True"));
                        break;

                    case "IsUrl":
                        reader.Read();
                        ret.IsUrl = (reader.Value != null && reader.Value.ToString().Equals("True"));
                        break;

                    case "IsFileDesc":
                        reader.Read();
                        ret.IsFileDesc = (reader.Value != null && reader.Value.ToString().Equals("True"));
                        break;

                    case "IsDeletionMarker":
                        reader.Read();
                        ret.IsDeletionMarker = (reader.Value != null && reader.Value.ToString().Equals("True"));
                        break;

                    case "IsId":
                        reader.Read();
                        ret.IsId = (reader.Value != null && reader.Value.ToString().Equals("True"));
                        break;

                    case "IncludeAlways":
                        reader.Read();
                        ret.IncludeAlways = (reader.Value != null && reader.Value.ToString().Equals("True"));
                        break;

                    case "IsLongitude":
                        reader.Read();
                        ret.IsLongitude = (reader.Value != null && reader.Value.ToString().Equals("True"));
                        break;

                    case "IsLatitude":
                        reader.Read();
                        ret.IsLatitude = (reader.Value != null && reader.Value.ToString().Equals("True"));
                        break;

                    case "Decimal":
                        reader.Read();
                        // Null reads as 0; otherwise the token's text is parsed as an int.
                        ret.Decimal = (reader.Value == null ? 0 : int.Parse(reader.Value.ToString()));
                        break;

                    case "HideInTableMode":
                        reader.Read();
                        ret.HideInTableMode = (reader.Value != null && reader.Value.ToString().Equals("True"));
                        break;

                    default:
                        //some weird property, skip it, and don't bother to log
                        reader.Read();
                        break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Writes every data member except TableName, with Type as its integer value, under the
        /// same property names fromJson reads.
        /// </summary>
        public void toJson(JsonTextWriter writer)
        {
            writer.WriteStartObject();

            SyncData.writeJson(writer, "Name", this.Name);

            SyncData.writeJson(writer, "Type", (int)this.Type);

            SyncData.writeJson(writer, "IsPK", this.IsPK);

            SyncData.writeJson(writer, "IsFK", this.IsFK);

            SyncData.writeJson(writer, "IsUrl", this.IsUrl);

            SyncData.writeJson(writer, "IsFileDesc", this.IsFileDesc);

            SyncData.writeJson(writer, "IsDeletionMarker", this.IsDeletionMarker);

            SyncData.writeJson(writer, "IsId", this.IsId);

            SyncData.writeJson(writer, "IncludeAlways", this.IncludeAlways);

            SyncData.writeJson(writer, "IsLongitude", this.IsLongitude);

            SyncData.writeJson(writer, "IsLatitude", this.IsLatitude);

            SyncData.writeJson(writer, "Decimal", this.Decimal);

            SyncData.writeJson(writer, "HideInTableMode", this.HideInTableMode);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Compares field by field and returns at the first difference. TableName and the owning
        /// table are not compared, so the same definition in two tables is equal. Name uses
        /// Object.Equals, so two null names match.
        /// </summary>
        public bool Equals(TableColumn other)
        {
            if (!Object.Equals(this.Name, other.Name))
            {
                return false;
            }

            if (this.Type != other.Type)
            {
                return false;
            }

            if (this.IsPK != other.IsPK)
            {
                return false;
            }

            if (this.IsFK != other.IsFK)
            {
                return false;
            }

            if (this.IsUrl != other.IsUrl)
            {
                return false;
            }

            if (this.IsFileDesc != other.IsFileDesc)
            {
                return false;
            }

            if (this.IsDeletionMarker != other.IsDeletionMarker)
            {
                return false;
            }

            if (this.IsId != other.IsId)
            {
                return false;
            }

            if (this.IncludeAlways != other.IncludeAlways)
            {
                return false;
            }

            if (this.IsLatitude != other.IsLatitude)
            {
                return false;
            }

            if (this.IsLongitude != other.IsLongitude)
            {
                return false;
            }

            if (this.Decimal != other.Decimal)
            {
                return false;
            }

            if (this.HideInTableMode != other.HideInTableMode)
            {
                return false;
            }

            return true;
        }

    }
}
