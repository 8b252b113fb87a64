/*
 * Describes a request to run a named action against a table and primary key, with an ordered list
 * of name/value input fields, and converts it to and from JSON by walking Newtonsoft.Json tokens
 * by hand. ActionRequest.fromJson and toJson call the matching methods on ActionInputField for
 * each array element. toJson can leave out the last three properties when the target is flagged as
 * an old server. Each fromJson expects the reader to sit just before an object and leaves it on
 * that object's closing token, so the calls can be chained through one stream.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PriraLix.MobileErp.Models
{
    [DataContract]
    public class ActionRequest : IEquatable<ActionRequest>
    {
        [DataMember]
        public string TableName { get; set; }

        [DataMember]
        public string PrimaryKey { get; set; }

        [DataMember]
        public string ActionName { get; set; }

        [DataMember]
        public List<ActionInputField> InputFields { get; set; }

        [DataMember]
        public bool ReportOnly { get; set; }

        [DataMember]
        public bool HasParameter { get; set; }

        /// <summary>
        /// This is not a [DataMember], so DataContract serialization skips it, yet the hand-written
        /// fromJson and toJson carry it (toJson only when toOldServer is false).
        /// </summary>
        public string SearchTable { get; set; }
        /// <summary>
        /// This has no storage of its own: getting or setting it reads or replaces TableName.
        /// </summary>
        public string MagentoParams { get => TableName; set => TableName = value; }

        /// <summary>
        /// Returns null when the stream is exhausted or the next token is not a StartObject.
        /// Otherwise it consumes one property-name token and then one value token per property,
        /// until a non-property token (normally EndObject) ends the loop. Properties may come in
        /// any order, and missing ones keep their defaults.
        /// </summary>
        public static ActionRequest fromJson(JsonTextReader reader)
        {
            if (!reader.Read())
                return null;
            if (reader.TokenType != JsonToken.StartObject)
                return null;
            ActionRequest retVal = new ActionRequest();

            while (reader.Read())
            {
                if (reader.TokenType != JsonToken.PropertyName)
                    break;
                switch (reader.Value.ToString())
                {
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
                    case "ActionName":
                        {
                            reader.Read();
                            retVal.ActionName = reader.Value != null ? reader.Value.ToString() : null;
                        }
                        break;
                    case "InputFields":
                        {
                            // Only a StartArray creates the list; a JSON null or any other token
                            // leaves InputFields null. Each ActionInputField.fromJson call reads
                            // the next token, and the array's EndArray makes it return null, which
                            // ends the loop.
                            if (reader.Read())
                            {
                                if (reader.TokenType == JsonToken.StartArray)
                                {
                                    retVal.InputFields = new List<ActionInputField>();
                                    while (true)
                                    {
                                        ActionInputField sa = ActionInputField.fromJson(reader);
                                        if (sa == null)
                                            break;
                                        retVal.InputFields.Add(sa);
                                    }
                                }
                            }
                        }
                        break;
                    case "ReportOnly":
                        {
                            reader.Read();
                            // A JSON true arrives as a bool whose text is "True", so it maps to
                            // true; false, null or the string "true" all give false.
                            retVal.ReportOnly = reader.Value != null && reader.Value.ToString().Equals("True");
                        }
                        break;
                    case "HasParameter":
                        {
                            reader.Read();
                            retVal.HasParameter = reader.Value != null && reader.Value.ToString().Equals("True");
                        }
                        break;
                    case "SearchTable":
                        {
                            reader.Read();
                            retVal.SearchTable = reader.Value != null ? reader.Value.ToString() : null;
                        }
                        break;
                    default:
                        {
                            // For an unrecognised property, one Read moves past its value so that
                            // the next iteration lands on the following property name.
                            reader.Read();
                        }
                        break;
                }
            }
            return retVal;
        }

        public void toJson(JsonTextWriter writer, bool toOldServer = false)
        {
            writer.WriteStartObject();
            SyncData.writeJson(writer, "TableName", TableName);
            SyncData.writeJson(writer, "PrimaryKey", PrimaryKey);
            SyncData.writeJson(writer, "ActionName", ActionName);
            if (InputFields != null)
            {
                writer.WritePropertyName("InputFields");
                writer.WriteStartArray();
                foreach (var c in InputFields)
                {
                    c.toJson(writer);
                }
                writer.WriteEndArray();
            }
            else
            {
                // The (string) cast selects the string overload of SyncData.writeJson for the null
                // list.
                SyncData.writeJson(writer, "InputFields", (string)null);
            }
            if (!toOldServer)
            {
                SyncData.writeJson(writer, "ReportOnly", ReportOnly);
                SyncData.writeJson(writer, "HasParameter", HasParameter);
                SyncData.writeJson(writer, "SearchTable", SearchTable);
            }
            writer.WriteEndObject();

        }

        /// <summary>
        /// other must not be null, because its members are read without a check. SearchTable is not
        /// compared.
        /// </summary>
        public bool Equals(ActionRequest other)
        {
            if (!Equals(TableName, other.TableName)) return false;
            if (!Equals(PrimaryKey, other.PrimaryKey)) return false;
            if (!Equals(ActionName, other.ActionName)) return false;
            // If either list is null, the lists match only when both are null. Otherwise the
            // counts must match and the items must be pairwise equal in order, so [a, b] differs
            // from [b, a].
            if (InputFields == null || other.InputFields == null)
            {
                if (InputFields != other.InputFields) return false;
            }
            else
            {
                if (InputFields.Count != other.InputFields.Count) return false;
                for (int i = 0; i < InputFields.Count; i++)
                {
                    if (!InputFields[i].Equals(other.InputFields[i])) return false;
                }
            }
            if (!Equals(ReportOnly, other.ReportOnly)) return false;
            if (!Equals(HasParameter, other.HasParameter)) return false;

            return true;
        }

    }

    [DataContract]
    public class ActionInputField : IEquatable<ActionInputField>
    {

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Uses the same token walk as ActionRequest.fromJson. Returning null for a non-StartObject
        /// token is what stops the InputFields loop at the array's end.
        /// </summary>
        public static ActionInputField fromJson(JsonTextReader reader)
        {
            if (!reader.Read())
                return null;
            if (reader.TokenType != JsonToken.StartObject)
                return null;
            ActionInputField retVal = new ActionInputField();

            while (reader.Read())
            {
                if (reader.TokenType != JsonToken.PropertyName)
                    break;
                switch (reader.Value.ToString())
                {
                    case "Name":
                        {
                            reader.Read();
                            retVal.Name = reader.Value != null ? reader.Value.ToString() : null;
                        }
                        break;
                    case "Value":
                        {
                            reader.Read();
                            retVal.Value = reader.Value != null ? reader.Value.ToString() : null;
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

        public void toJson(JsonTextWriter writer)
        {
            writer.WriteStartObject();
            SyncData.writeJson(writer, "Name", Name);
            SyncData.writeJson(writer, "Value", Value);
            writer.WriteEndObject();

        }

        /// <summary>
        /// Compares Name and Value with ordinal string equality through object.Equals; other must
        /// not be null.
        /// </summary>
        public bool Equals(ActionInputField other)
        {
            if (!Equals(Name, other.Name)) return false;
            if (!Equals(Value, other.Value)) return false;

            return true;
        }

    }

}
