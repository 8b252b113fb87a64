/*
 * Holds one change to a column of a row (the original and new value, status, timestamp, file and
 * visibility flags) and moves it in and out of JSON by walking Newtonsoft.Json tokens. A second
 * constructor fills it from a compact positional object list, rewriting keys that start with
 * "New?"; IsMalformedNew tests for that prefix and a "?New?" variant. CatalogAutoChange extends
 * Change with a command name and column lists. It can be built either from an existing Change or
 * from the same positional list with a command name as the last element. fromJson leaves the
 * reader on the object's closing token, so calls can be chained.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PriraLix.MobileErp.Models
{
    [DataContract]
    public class Change : IEquatable<Change>
    {
        [DataMember]
        public int RowId { get; set; }

        [DataMember]
        public string TableName { get; set; }

        [DataMember]
        public string PrimaryKey { get; set; }

        [DataMember]
        public string FatherKey { get; set; }

        [DataMember]
        public string OrigValue { get; set; }
        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string ColumnName { get; set; }

        
        [DataMember]
        public Status Status { get; set; }

        [DataMember]
        public string Timestamp { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public bool HasFile { get; set; }

        [DataMember]
        public bool Deleted { get; set; }

        [DataMember]
        public string FileId { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public bool HideInLog { get; set; }
        [DataMember]
        public string PageName { get; set; }

        /// <summary>
        /// This is not a data member, and toJson, fromJson, Equals and the CatalogAutoChange copy
        /// constructor never touch it, so it stays false after any round trip.
        /// </summary>
        public bool IsClientOnly { get; set; }

		public Change()
		{ }
        /// <summary>
        /// New format for opening of catalog entry (row in editor)
        /// The server must use key because this format is sent from the client to the server
        /// </summary>
		public Change(List<object> res)
		{
			// Elements are taken strictly by position: RowId, TableName, PrimaryKey, ColumnName,
			// Value, Status, Timestamp, FatherKey, HasFile, Deleted, OrigValue, Message,
			// HideInLog, PageName. The list therefore needs at least 14 items of exactly those
			// boxed types; a short list throws ArgumentOutOfRangeException and a wrong type fails
			// the cast. FileId and FileName are not set here.
			var i = 0;
			RowId = (int)res[i++];
			TableName = (string)res[i++];
			PrimaryKey = (string)res[i++];
			// A key of "New?" plus at least 20 characters becomes the two escape characters around
			// "New", followed by exactly the 20 characters after the prefix. For example, "New?"
			// plus a 20-character id keeps the whole id, but anything past position 24 is dropped.
			// A key shorter than 24 characters makes Substring throw.
			if (PrimaryKey != null && PrimaryKey.StartsWith("New?"))
				PrimaryKey = "\u2000New\u2001" + PrimaryKey.Substring(4, 20);
			ColumnName = (string)res[i++];
			Value = (string)res[i++];
			Status = (Status)res[i++];
			Timestamp = (string)res[i++];
			FatherKey = (string)res[i++];
			// FatherKey gets the same rewrite and the same 24-character minimum as PrimaryKey.
			if (FatherKey != null && FatherKey.StartsWith("New?"))
				FatherKey = "\u2000New\u2001" + FatherKey.Substring(4, 20);
			HasFile = (bool)res[i++];
			Deleted = (bool)res[i++];
			OrigValue = (string)res[i++];
			Message = (string)res[i++];
			HideInLog = (bool)res[i++];
			PageName = (string)res[i++];
		}

        /// <summary>
        /// Returns true for the prefixes "New?" or "?New?"; null or any other string gives false.
        /// </summary>
        public static bool IsMalformedNew(string val)
        {
            return val != null && (val.StartsWith("New?") || val.StartsWith("?New?"));
        }

        /// <summary>
        /// Uses the same walk as the other fromJson methods: it returns null if no StartObject is
        /// next, then reads one name token and one value token per property until EndObject.
        /// </summary>
        public static Change fromJson(JsonTextReader reader)
        {
            if (!reader.Read())
                return null;
            if (reader.TokenType != JsonToken.StartObject)
                return null;
            Change retVal = new Change();

            while (reader.Read())
            {
                if (reader.TokenType != JsonToken.PropertyName)
                    break;
                switch (reader.Value.ToString())
                {
                    case "RowId":
                        {
                            reader.Read();
                            // A JSON integer arrives as a long and is parsed again from its text,
                            // so a number outside int's range throws OverflowException; a null
                            // value gives 0.
                            retVal.RowId = reader.Value != null ? int.Parse(reader.Value.ToString()) : 0;
                        }
                        break;
                    case "TableName":
                        {
                            reader.Read();
                            retVal.TableName = reader.Value != null ? reader.Value.ToString() : null;
                        }
                        break;
                    case "PrimaryKey":
                        {
                            reader.Read();
                            retVal.PrimaryKey = reader.Value != null ? reader.Value.ToString() : null;
                        }
                        break;
                    case "FatherKey":
                        {
                            reader.Read();
                            retVal.FatherKey = reader.Value != null ? reader.Value.ToString() : null;
                        }
                        break;
                    case "OrigValue":
                        {
                            reader.Read();
                            retVal.OrigValue = reader.Value != null ? reader.Value.ToString() : null;
                        }
                        break;
                    case "Value":
                        {
                            reader.Read();
                            retVal.Value = reader.Value != null ? reader.Value.ToString() : null;
                        }
                        break;
                    case "ColumnName":
                        {
                            reader.Read();
                            retVal.ColumnName = reader.Value != null ? reader.Value.ToString() : null;
                        }
                        break;
                    case "Status":
                        {
                            reader.Read();
                            // The parsed integer is cast to Status without checking that it names
                            // a defined member, so an unknown number is kept as it is; null gives
                            // the value 0.
                            retVal.Status = (Status)(reader.Value != null ? int.Parse(reader.Value.ToString()) : 0);
                        }
                        break;
                    case "Timestamp":
                        {
                            reader.Read();
                            retVal.Timestamp = reader.Value != null ? reader.Value.ToString() : null;
                        }
                        break;
                    case "Message":
                        {
                            reader.Read();
                            retVal.Message = reader.Value != null ? reader.Value.ToString() : null;
                        }
                        break;
                    case "HasFile":
                        {
                            reader.Read();
                            // Only a value whose text is "True", which is what a JSON true
                            // produces, sets the flag.
                            retVal.HasFile = reader.Value != null && reader.Value.ToString().Equals("True");
                        }
                        break;
                    case "Deleted":
                        {
                            reader.Read();
                            retVal.Deleted = reader.Value != null && reader.Value.ToString().Equals("True");
                        }
                        break;
                    case "FileId":
                        {
                            reader.Read();
                            retVal.FileId = reader.Value != null ? reader.Value.ToString() : null;
                        }
                        break;
                    case "FileName":
                        {
                            reader.Read();
                            retVal.FileName = reader.Value != null ? reader.Value.ToString() : null;
                        }
                        break;
                    case "HideInLog":
                        {
                            reader.Read();
                            retVal.HideInLog = reader.Value != null && reader.Value.ToString().Equals("True");
                        }
                        break;
					case "PageName":
						{
							reader.Read();
							retVal.PageName = reader.Value != null ? reader.Value.ToString() : null;
						}
						break;
					default:
                        {
                            reader.Read();
                        }
                        break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes every data member, with Status as its integer, which matches what fromJson parses
        /// back; IsClientOnly is not written.
        /// </summary>
        public void toJson(JsonTextWriter writer)
        {
            writer.WriteStartObject();
            SyncData.writeJson(writer, "RowId", RowId);
            SyncData.writeJson(writer, "TableName", TableName);
            SyncData.writeJson(writer, "PrimaryKey", PrimaryKey);
            SyncData.writeJson(writer, "FatherKey", FatherKey);
            SyncData.writeJson(writer, "OrigValue", OrigValue);
            SyncData.writeJson(writer, "Value", Value);
            SyncData.writeJson(writer, "ColumnName", ColumnName);
            SyncData.writeJson(writer, "Status", (int)Status);
            SyncData.writeJson(writer, "Timestamp", Timestamp);
            SyncData.writeJson(writer, "Message", Message);
            SyncData.writeJson(writer, "HasFile", HasFile);
            SyncData.writeJson(writer, "Deleted", Deleted);
            SyncData.writeJson(writer, "FileId", FileId);
            SyncData.writeJson(writer, "FileName", FileName);
            SyncData.writeJson(writer, "HideInLog", HideInLog);
            SyncData.writeJson(writer, "PageName", PageName);
            writer.WriteEndObject();

        }

        /// <summary>
        /// Compares every data member except FileName; other must not be null.
        /// </summary>
        public bool Equals(Change other)
        {
            if (!Equals(RowId, other.RowId)) return false;
            if (!Equals(TableName, other.TableName)) return false;
            if (!Equals(PrimaryKey, other.PrimaryKey)) return false;
            if (!Equals(FatherKey, other.FatherKey)) return false;
            if (!Equals(OrigValue, other.OrigValue)) return false;
            if (!Equals(Value, other.Value)) return false;
            if (!Equals(ColumnName, other.ColumnName)) return false;
            if (!Equals(Timestamp, other.Timestamp)) return false;
            if (!Equals(Message, other.Message)) return false;
            if (!Equals(FileId, other.FileId)) return false;
            if (!Equals(RowId, other.RowId)) return false;
            if (!Equals(Status, other.Status)) return false;
            if (!Equals(HasFile, other.HasFile)) return false;
            if (!Equals(Deleted, other.Deleted)) return false;
            if (!Equals(HideInLog, other.HideInLog)) return false;
            if (!Equals(PageName, other.PageName)) return false;

            return true;
        }
    }

	/// <summary>
	/// CatalogAutoChange signifies a command that is executed when a catalog is opened.
	/// In order to save bandwidth it is sent as compact list instead of using the verbose object outline
	/// </summary>
    public class CatalogAutoChange : Change
    {
        /// <summary>
        /// Change.toJson and Change.fromJson neither read nor write CommandName, ListColumnName or
        /// ChangeColumnName.
        /// </summary>
        [DataMember]
        public string CommandName { get; set; }
        [DataMember]
        public IEnumerable<string> ListColumnName { get; set; }
        /// <summary>
        /// Unlike ListColumnName, this carries no [DataMember].
        /// </summary>
        public IEnumerable<string>ChangeColumnName { get; set; }

        /// <summary>
        /// Copies the base fields one by one, except FileId, FileName and IsClientOnly, which keep
        /// their defaults; a null argument leaves every property at its default.
        /// </summary>
        public CatalogAutoChange(Change c)
        {
            if(c != null)
            {
                RowId = c.RowId;
                TableName = c.TableName;
                PrimaryKey = c.PrimaryKey;
                ColumnName = c.ColumnName;
                Value = c.Value;
                Status = c.Status;
                Timestamp = c.Timestamp;
                FatherKey = c.FatherKey;
                HasFile = c.HasFile;
                Deleted = c.Deleted;
                OrigValue = c.OrigValue;
                Message = c.Message;
                HideInLog = c.HideInLog;
                PageName = c.PageName;
            }
        }

        public CatalogAutoChange() { }

        /// <summary>
        /// The base constructor runs first and reads the first 14 elements, and CommandName is then
        /// the list's last element. A 15-item list gives item 15, a list of exactly 14 gives the
        /// PageName value, and a non-string last element gives null.
        /// </summary>
        public CatalogAutoChange(List<object> res):base(res)
        { 
            if(res != null)
            {
                CommandName = res.LastOrDefault() as string;
            }
        }
    }
}
