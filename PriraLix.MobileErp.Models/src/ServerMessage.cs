/*
 * Carries an error or status text, a return value, a stack trace and a debug flag from server to
 * client, and reads and writes itself as a JSON object through Newtonsoft readers and writers. The
 * constructors build a message from text or from an exception and put a heading line in front of
 * it. toJson writes the same four property names that fromJson looks for, and Equals compares all
 * four fields.
 */
using Newtonsoft.Json;

using System;
using System.Runtime.Serialization;


namespace PriraLix.MobileErp.Models {
    /// <summary>
    /// Server sends ServerMessage to client to convey error message and return value
    /// </summary>
    [DataContract]
    public class ServerMessage : IEquatable<ServerMessage> {
        public const string CommunicationError = "Can't communicate with the Mobile4ERP Application Server";
        public const string CommunicationErrorA = "Can't connect to Priority - authorization failed";
        public const string PriorityLoadingErrorEng = "Error while loading records to Priority";
        public const string PriorityLoadingErrorHeb = "שגיאה בטעינת רשומות לפריוריטי";                                                   
        public const string AuthorizationError = "You were not authorized to access this server. Please contact your system administrator";

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public bool DebugNeeded { get; set; }

        /// <summary>
        /// Integer value >= 0 and less than 1000
        /// </summary>
        [DataMember]
        public int ReturnValue { get; set; }

        [DataMember]
        public string StackTrace { get; set; }

        /// <summary>
        /// Starts the text fields as empty strings rather than null, and the other two constructors
        /// run this one first.
        /// </summary>
        public ServerMessage() {
            Message = string.Empty;
            ReturnValue = 0;
            StackTrace = string.Empty;
        }

        /// <summary>
        /// The heading is Hebrew when msg.IsRTLString() returns true and English otherwise, so
        /// "abc" becomes "Message from server:\nabc".
        /// </summary>
        public ServerMessage(string msg, int ret = 0) : this() {
            Message = (msg.IsRTLString() ? "הודעה מהשרת:\n" : "Message from server:\n") + msg;
            ReturnValue = ret;
        }

        /// <summary>
        /// Exceptions get ReturnValue 0, the same as a plain message built with the default ret, so
        /// the return value alone does not tell them apart.
        /// </summary>
        public ServerMessage(Exception e) : this() {
            Message = "Exception on server:\n" + e.Message;
            ReturnValue = 0;
            StackTrace = e.StackTrace;
        }

        /// <summary>
        /// Returns null when the reader has no token or the first token is not an object start.
        /// Otherwise it reads name and value pairs until the first token that is not a property
        /// name, normally the closing brace. An unknown property is skipped by reading one token
        /// past its name.
        /// </summary>
        public static ServerMessage fromJson(JsonTextReader reader) {
            if(!reader.Read())
                return null;
            if(reader.TokenType != JsonToken.StartObject)
                return null;
            ServerMessage srvErr = new ServerMessage();
            while(reader.Read()) {
                if(reader.TokenType != JsonToken.PropertyName)
                    break;
                switch(reader.Value.ToString()) {
                    case "Message": reader.Read(); srvErr.Message = reader.Value == null ? null : reader.Value.ToString(); break;
                    // int.Parse throws on a value that is not an integer string, and a JSON null
                    // gives 0.
                    case "ReturnValue": reader.Read(); srvErr.ReturnValue = reader.Value == null ? 0 : int.Parse(reader.Value.ToString()); break;
                    case "StackTrace": reader.Read(); srvErr.StackTrace = reader.Value == null ? null : reader.Value.ToString(); break;
                    // A JSON boolean true has the text "True" and sets the flag; any other value,
                    // including the string "true", gives false.
                    case "DebugNeeded": reader.Read(); srvErr.DebugNeeded = reader.Value == null ? false : reader.Value.ToString().Equals("True"); break;
                    default:
                        reader.Read();
                        break;
                }
            }
            return srvErr;
        }

        public void toJson(JsonTextWriter writer) {
            writer.WriteStartObject();
            SyncData.writeJson(writer, "Message", Message);
            SyncData.writeJson(writer, "ReturnValue", ReturnValue);
            SyncData.writeJson(writer, "StackTrace", StackTrace);
            SyncData.writeJson(writer, "DebugNeeded", DebugNeeded);
            writer.WriteEndObject();
        }

        public bool Equals(ServerMessage other) {
            if(!Object.Equals(this.Message, other.Message))
                return false;
            if(!Object.Equals(this.StackTrace, other.StackTrace))
                return false;
            if(this.ReturnValue != other.ReturnValue)
                return false;
            if(this.DebugNeeded != other.DebugNeeded)
                return false;
            return true;
        }
    }
}
