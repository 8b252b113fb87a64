/*
 * Holds one sync exchange between client and server: connection parameters, client changes, an
 * optional action request, data tables, a server message, position data, a timestamp and server
 * flags. Instances are built by the constructors or the AddError helpers, or read by fromJson,
 * which streams a Newtonsoft JsonTextReader and hands each nested value to that type's own
 * fromJson. toJson writes all eleven data members back with a JsonTextWriter, writing JSON null
 * for absent ones. Equals compares member by member, and Dispose releases the tables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace PriraLix.MobileErp.Models
{
    [DataContract]
    public class SyncData : IEquatable<SyncData>, IDisposable
    {
        /// <summary>
        /// Fourteen digits, from year to seconds, with no separators; the constructor checks the
        /// length against this string before it tries to parse.
        /// </summary>
        [IgnoreDataMember] public const string TimestampFormat = "yyyyMMddHHmmss";

        [DataMember] public ConnectionParameters ConnParams { get; set; }

        [DataMember] public List<Change> ClientChanges { get; set; }

        [DataMember] public ActionRequest ActionRequest { get; set; }

        [DataMember] public List<Table> Tables { get; set; }

        [DataMember] public ServerMessage ServerMessage { get; set; }

        [DataMember] public Position Position { get; set; }

        [DataMember] public string Timestamp { get; set; }

        [DataMember] public string ServerVersion { get; set; }

        [DataMember] public bool RebuildRequired { get; set; }

        [DataMember] public string Statistics { get; set; }

        [DataMember] public List<Position> LocationLog { get; set; }

        /// <summary>
        /// Runs the parameterless constructor first, so the defaults for Tables, ServerMessage and
        /// Timestamp are in place; ConnParams is then replaced by p, even when p is null.
        /// </summary>
        public SyncData(ConnectionParameters p, IEnumerable<Change> t = null, ActionRequest req = null) : this()
        {
            ConnParams = p;
            // Copies the given sequence into a new list; a null argument gives an empty list
            // rather than null.
            ClientChanges = t == null ? new List<Change>() : t.ToList();
            ActionRequest = req;
            DateTime dt;
            // OptionalData becomes the Timestamp only if it is exactly 14 characters long and
            // parses with TimestampFormat; otherwise Timestamp keeps the empty string from the
            // default constructor.
            if (!string.IsNullOrEmpty(p?.OptionalData) && p.OptionalData.Length == TimestampFormat.Length &&
                DateTime.TryParseExact(p.OptionalData, TimestampFormat, CultureInfo.CurrentCulture,
                    DateTimeStyles.None, out dt))
                Timestamp = p.OptionalData;
        }

        /// <summary>
        /// ClientChanges, ActionRequest, Position, ServerVersion, Statistics and LocationLog are
        /// left null here, and toJson writes them as JSON null.
        /// </summary>
        public SyncData()
        {
            ConnParams = new ConnectionParameters();
            RebuildRequired = false;
            Timestamp = string.Empty;
            Tables = new List<Table>();
            ServerMessage = new ServerMessage();
        }

        /// <summary>
        /// Disposes each table and then drops the list, so a second call finds Tables null and does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (Tables != null)
                foreach (var rs in Tables)
                    rs.Dispose();
            Tables = null;
        }

        /// <summary>
        /// Returns a default instance whose only change is the error message, which suits a reply
        /// that carries no data.
        /// </summary>
        public static SyncData AddError(string msg, int returnValue = 0)
        {
            return new SyncData {ServerMessage = new ServerMessage(msg, returnValue)};
        }

        public static SyncData AddError(Exception e)
        {
            return new SyncData {ServerMessage = new ServerMessage(e)};
        }

        /// <summary>
        /// Takes the language from ConnParams when it is set; otherwise it reads the second line of
        /// the server message, so "abc\nde" gives "de".
        /// </summary>
        public string ClientLanguage()
        {
            if (ConnParams != null && !string.IsNullOrEmpty(ConnParams.Language))
                return ConnParams.Language;
            if (ServerMessage == null)
                return null;
            // A null or empty message is returned unchanged.
            if (string.IsNullOrEmpty(ServerMessage.Message))
                return ServerMessage.Message;
            if (!ServerMessage.Message.Contains("\n"))
                return ServerMessage.Message;
            // With a single trailing newline, as in "abc\n", the split gives an empty second
            // element, so the result is an empty string.
            return ServerMessage.Message.Split('\n')[1];
        }

        /// <summary>
        /// Twelve table names in SystemTables and nine in NonMandatorySystemTables; the arrays are
        /// public, so their elements can be changed by any caller.
        /// </summary>
        public static readonly string[] SystemTables = { "CommandItems", "Commands", "EntityCommands", "Icons",
                "ListItems", "Lists", "Menus", "PageItems", "PageItemsTriggers", "Pages", "StartCommands", "Translations"};
        public static readonly string[] NonMandatorySystemTables = { "ActionParams", "Actions", "PageItemsQuery",
                "ListItemsQuery", "PageConditions", "PageCondItems", "PageCondFormat", "CommandCondItems", "AppSettings" };

        /// <summary>
        /// The lazy quantifier makes each brace pair a separate match, so "a{Name}b{Id}" yields
        /// "{Name}" and "{Id}"; "{}" on its own does not match because at least one character is
        /// required.
        /// </summary>
        [IgnoreDataMember]
        public const string FieldNameWithParenthesisRegExPattern = @"\{.+?\}";

        /// <summary>
        /// Returns null for null or empty input, or when the top-level token is not an object;
        /// insertRow is passed unchanged to Table.fromJson.
        /// </summary>
        public static SyncData fromJson(string json, Func<int, Table, string[], int[], string[], bool, int> insertRow = null)
        {

            if(json == null)
                return null;

            var r = new JsonTextReader(new System.IO.StringReader(json));
            if (!r.Read())
                return null;
            if (r.TokenType != JsonToken.StartObject)
                return null;

            var ds = new SyncData();
    
            // Properties may come in any order; the loop ends at the first token that is not a
            // property name, which is normally the closing brace.
            while (r.Read())
            {
                if (r.TokenType != JsonToken.PropertyName)
                    break;
                switch (r.Value.ToString())
                { 
                    // Advances one token, past the value of a scalar property that is not
                    // recognised.
                    default: r.Read();
                        break;
                    case "ConnParams": ds.ConnParams = ConnectionParameters.fromJson(r);
                        break;
                    case "ClientChanges":
                        // `continue` here restarts the outer while loop, so a JSON null leaves
                        // ClientChanges with its default of null.
                        if (!r.Read() || r.TokenType != JsonToken.StartArray)
                            continue;
                        ds.ClientChanges = new List<Change>();
                        while (true)
                        {
                            // Collecting ends when Change.fromJson returns null.
                            var chg = Change.fromJson(r);
                            if (chg == null) break;
                            ds.ClientChanges.Add(chg);
                        }
                        break;
                    case "ActionRequest": ds.ActionRequest = ActionRequest.fromJson(r);
                        break;
                    case "Tables":
                        r.Read();
                        // A non-array value leaves Tables as the empty list from the default
                        // constructor, not null.
                        if (r.TokenType != JsonToken.StartArray)
                            continue;
                        ds.Tables = new List<Table>();
                        while (true)
                        {
                            var tbl = Table.fromJson(r,insertRow);
                            if (tbl == null) break;
                            ds.Tables.Add(tbl);
                        }
                        break;
                    case "ServerMessage": ds.ServerMessage = ServerMessage.fromJson(r);
                        break;
                    case "Position": ds.Position = Position.fromJson(r);
                        break;
                    case "Timestamp": r.Read();
                        // A JSON null overwrites the empty default with null.
                        ds.Timestamp = r.Value == null ? null : r.Value.ToString();
                        break;
                    case "ServerVersion":
                        r.Read();
                        ds.ServerVersion = r.Value == null ? null : r.Value.ToString();
                        break;
                    case "RebuildRequired": r.Read();
                        // A JSON true has a boxed bool value whose ToString is "True", so it
                        // matches, as does the string "True"; the string "true" or any other value
                        // gives false.
                        ds.RebuildRequired = r.Value != null && r.Value.ToString().Equals("True");
                        break;
                    case "Statistics":
                        r.Read();
                        ds.Statistics = r.Value == null ? null : r.Value.ToString();
                        break;
                    case "LocationLog":
                        if (!r.Read() || r.TokenType != JsonToken.StartArray)
                            continue;
                        ds.LocationLog = new List<Position>();
                        while (true)
                        {
                            var loc = Position.fromJson(r);
                            if (loc == null) break;
                            ds.LocationLog.Add(loc);
                        }
                        break;
                }
            }
            return ds;
        }

        /// <summary>
        /// Writes properties in a fixed order, with ConnParams near the end, which fromJson accepts
        /// because it reads properties in any order.
        /// </summary>
        public string toJson(bool toOldServer = false)
        {
            var sw = new System.IO.StringWriter();
            var writer = new JsonTextWriter(sw);

            writer.WriteStartObject();
            if (ClientChanges != null)
            {
                writer.WritePropertyName("ClientChanges");
                writer.WriteStartArray();
                foreach (var chg in ClientChanges)
                    chg.toJson(writer);
                writer.WriteEndArray();
            }
            else
                writeJson(writer, "ClientChanges", null);

            if (ActionRequest != null)
            {
                writer.WritePropertyName("ActionRequest");
                // toOldServer only affects the action request's output; every other member is
                // written the same way.
                ActionRequest.toJson(writer, toOldServer);
            }
            else
                writeJson(writer, "ActionRequest", null);

            if (Tables != null)
            {
                writer.WritePropertyName("Tables");
                writer.WriteStartArray();
                foreach (var tbl in Tables)
                    tbl.toJson(writer);
                writer.WriteEndArray();
            }
            else
                writeJson(writer, "Tables", null);

            if (ServerMessage != null)
            {
                writer.WritePropertyName("ServerMessage");
                ServerMessage.toJson(writer);
            }
            else
                writeJson(writer, "ServerMessage", null);

            if (Position != null)
            {
                writer.WritePropertyName("Position");
                Position.toJson(writer);
            }
            else
                writeJson(writer, "Position", null);

            {
                writeJson(writer, "Timestamp", Timestamp);
                writeJson(writer, "ServerVersion", ServerVersion);
                // Uses the bool overload, so the output is a JSON true or false literal, which
                // fromJson reads back through the "True" comparison.
                writeJson(writer, "RebuildRequired", RebuildRequired);
                writeJson(writer, "Statistics", Statistics);
            }
            if (ConnParams != null)
            {
                writer.WritePropertyName("ConnParams");
                ConnParams.toJson(writer);
            }
            else
                writeJson(writer, "ConnParams", null);

            if (LocationLog != null)
            {
                writer.WritePropertyName("LocationLog");
                writer.WriteStartArray();
                foreach (var loc in LocationLog)
                    loc.toJson(writer);
                writer.WriteEndArray();
            }
            else
                writeJson(writer, "LocationLog", null);

            writer.WriteEndObject();

            return sw.ToString();
        }

        /// <summary>
        /// The only overload that checks for null, since the other value types cannot be null.
        /// </summary>
        public static void writeJson(JsonTextWriter writer, string name, string value)
        {
            writer.WritePropertyName(name);
            if (value == null)
                writer.WriteNull();
            else
                writer.WriteValue(value);
        }

        public static void writeJson(JsonTextWriter writer, string name, bool value)
        {
            writer.WritePropertyName(name);
            writer.WriteValue(value);
        }

        public static void writeJson(JsonTextWriter writer, string name, int value)
        {
            writer.WritePropertyName(name);
            writer.WriteValue(value);
        }

        public static void writeJson(JsonTextWriter writer, string name, double value)
        {
            writer.WritePropertyName(name);
            writer.WriteValue(value);
        }

        public bool Equals(SyncData other)
        {
            // Reference members are equal only if both are null or both are set and equal;
            // ConnParams is compared through Equals1.
            if (ConnParams != null && other.ConnParams != null)
            {
                if (!ConnParams.Equals1(other.ConnParams))
                    return false;
            }
            else if (ConnParams != null || other.ConnParams != null)
                return false;

            if (ClientChanges != null)
            {
                if (other.ClientChanges == null || ClientChanges.Count != other.ClientChanges.Count)
                    return false;

                // Lists are compared position by position, so the same changes in a different
                // order make the objects unequal.
                for (int i = 0; i < ClientChanges.Count; ++i)
                {
                    if (!ClientChanges[i].Equals(other.ClientChanges[i]))
                        return false;
                }
            }

            if (ActionRequest != null && other.ActionRequest != null)
            {
                if (!ActionRequest.Equals(other.ActionRequest))
                    return false;
            }
            else if (ActionRequest != null || other.ActionRequest != null)
                return false;

            if (Tables != null)
            {
                if (other.Tables == null || Tables.Count != other.Tables.Count)
                    return false;

                for (int i = 0; i < Tables.Count; i++)
                {
                    if (!Tables[i].Equals(other.Tables[i]))
                        return false;
                }
            }

            if (ServerMessage != null && other.ServerMessage != null)
            {
                if (!ServerMessage.Equals(other.ServerMessage))
                    return false;
            }
            else if (ServerMessage != null || other.ServerMessage != null)
                return false;

            if (Position != null && other.Position != null)
            {
                if (!Position.Equals(other.Position))
                    return false;
            }
            else if (Position != null || other.Position != null)
                return false;

            // The static object.Equals treats two nulls as equal and otherwise compares the string
            // values.
            if (!Equals(Timestamp, other.Timestamp)) return false;
            if (!Equals(ServerVersion, other.ServerVersion)) return false;
            if (!Equals(RebuildRequired, other.RebuildRequired)) return false;
            if (!Equals(Statistics, other.Statistics)) return false;

            // Two null logs count as equal; if only one is null, or the counts differ, the result
            // is false.
            if (LocationLog != null || other.LocationLog != null)
            {
                if (LocationLog == null || other.LocationLog == null ||
                    LocationLog.Count != other.LocationLog.Count) return false;
                for (var i = 0; i < LocationLog?.Count; ++i)
                {
                    if (!LocationLog[i].Equals(other.LocationLog[i]))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A request with two input fields gives "ExecuteActionWithInput", a request with no input
        /// fields or a null input collection gives "ExecuteAction", and no request gives an empty
        /// string.
        /// </summary>
        public string calcAction()
        {
            if (ActionRequest?.InputFields != null && ActionRequest.InputFields.Count() > 0)
                return "ExecuteActionWithInput";
            else if (ActionRequest != null)
                return "ExecuteAction";
            else return String.Empty;
        }
    }
}
