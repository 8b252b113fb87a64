/*
 * Carries the login and device details a client sends when connecting, plus the server's reply
 * status in ErpConnectionHandler. ConnectionParameters is marked as a data contract and is also
 * written and read as JSON by hand through Newtonsoft's JsonTextWriter and JsonTextReader. toJson
 * and fromJson use the same property names. There are two equality checks. Equals, used by the ==
 * operator and paired with GetHashCode, compares only the credential and company fields, while
 * Equals1 compares every property.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace PriraLix.MobileErp.Models
{
    [DataContract]
    public class ConnectionParameters
    {
        [DataMember]
        public String Login { get; set; }

        [DataMember]
        public String Password { get; set; }

        [DataMember]
        public String ClientId { get; set; }

        [DataMember]
        public String OptionalData { get; set; }

        [DataMember]
        public String ClientAppVersion { get; set; }

        [DataMember]
        public String DeviceId { get; set; }

        [DataMember]
        public String DeviceModel { get; set; }

        [DataMember]
        public String AppName { get; set; }

        [DataMember]
        public String PushNotificationId { get; set; }

        [DataMember]
        public String Language { get; set; }

        [DataMember]
        public DevType DeviceType { get; set; }

        [DataMember]
        public String OidcId { get; set; }

        [DataMember]
        public String CompanyCode { get; set; }

        /// <summary>
        /// Device kinds, sent as their integer value in JSON; the 0 that DeviceType holds after the
        /// default constructor is not one of them.
        /// </summary>
        public enum DevType
        {
            Phone = 1,
            Tablet = 2,
            BarcodeScanner = 3,
            Desktop = 4
        }

        /// <summary>
        /// Every string property except DeviceId and DeviceModel starts as an empty string, so
        /// Equals and LoginName can call methods on them; DeviceType starts at 0.
        /// </summary>
        public ConnectionParameters()
        {
            Login = string.Empty;
            Password = string.Empty;
            OptionalData = string.Empty;
            ClientId = string.Empty;
            ClientAppVersion = string.Empty;
            AppName = string.Empty;
            PushNotificationId = string.Empty;
            Language = string.Empty;
            OidcId = string.Empty;
            CompanyCode = string.Empty;
        }

        /// <summary>
        /// Also used as the JSON property name for CompanyCode in toJson and fromJson.
        /// </summary>
        public const String CompanyCodeHeaderName = "CompanyCode";
        /// <summary>
        /// Standard HTTP header name for the preferred language.
        /// </summary>
        public const String LanguageCodeHeaderName = "Accept-Language";

        #region Equals and HashCode override

        /// <summary>
        /// Compares Login, Password, OidcId and CompanyCode with ordinal string Equals. These four
        /// must be non-null on the other instance, because methods are called on them.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ConnectionParameters;
            return other != null
                && other.Login.Equals(Login)
                && other.Password.Equals(Password)
                && other.OidcId.Equals(OidcId)
                && other.CompanyCode.Equals(CompanyCode);
        }

        public override int GetHashCode()
        {
            // Uses only Login and Password, which Equals also compares, so equal instances get
            // equal hash codes.
            return Login.GetHashCode() + Password.GetHashCode();
        }

        public static bool operator == (ConnectionParameters a, ConnectionParameters b)
        {
            // The reference check also covers both operands being null. The casts to object below
            // avoid calling this operator recursively.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator != (ConnectionParameters a, ConnectionParameters b)
        {
            return !(a == b);
        }
        #endregion

        /// <summary>
        /// Returns null when there is no token or the first token is not StartObject. After each
        /// property name, one Read moves the reader to that property's value. The loop stops at the
        /// first token that is not a property name, normally EndObject.
        /// </summary>
        public static ConnectionParameters fromJson(JsonTextReader reader)
        {

            if (!reader.Read())
                return null;

            if (reader.TokenType != JsonToken.StartObject)
                return null;

            var parameters = new ConnectionParameters();

            while (reader.Read())
            {
                if (reader.TokenType != JsonToken.PropertyName)
                    break;

                switch (reader.Value.ToString())
                {
                    case "Login":
                        reader.Read();
                        // A JSON null is stored as null, replacing the constructor's empty string;
                        // the other string cases do the same.
                        parameters.Login = reader.Value == null ? null : reader.Value.ToString();
                        break;
                    case "Password":
                        reader.Read();
                        parameters.Password = reader.Value == null ? null : reader.Value.ToString();
                        break;
                    case "ClientId":
                        reader.Read();
                        parameters.ClientId = reader.Value == null ? null : reader.Value.ToString();
                        break;
                    case "OptionalData":
                        reader.Read();
                        parameters.OptionalData = reader.Value == null ? null : reader.Value.ToString();
                        break;
                    case "ClientAppVersion":
                        reader.Read();
                        parameters.ClientAppVersion = reader.Value == null ? null : reader.Value.ToString();
                        break;
                    case "DeviceId":
                        reader.Read();
                        parameters.DeviceId = reader.Value == null ? null : reader.Value.ToString();
                        break;
                    case "DeviceModel":
                        reader.Read();
                        parameters.DeviceModel = reader.Value == null ? null : reader.Value.ToString();
                        break;
                    case "AppName":
                        reader.Read();
                        parameters.AppName = reader.Value == null ? null : reader.Value.ToString();
                        break;
                    case "PushNotificationId":
                        reader.Read();
                        parameters.PushNotificationId = reader.Value == null ? null : reader.Value.ToString();
                        break;
                    case "Language":
                        reader.Read();
                        parameters.Language = reader.Value == null ? null : reader.Value.ToString();
                        break;
                    case "DeviceType":
                        reader.Read();
                        // A null DeviceType means Phone. Otherwise the value's text is parsed as
                        // an int and cast, so 2 gives Tablet, and non-numeric text throws
                        // FormatException.
                        parameters.DeviceType = reader.Value == null ? DevType.Phone : (DevType)int.Parse(reader.Value.ToString());
                        break;
                    case "OidcId":
                        reader.Read();
                        parameters.OidcId = reader.Value == null ? null : reader.Value.ToString();
                        break;
                    case ConnectionParameters.CompanyCodeHeaderName:
                        reader.Read();
                        parameters.CompanyCode = reader.Value == null ? null : reader.Value.ToString();
                        break;
                    default:
                        // Unknown property names are skipped by reading one token past the name.
                        reader.Read();
                        break;
                }
            }
            return parameters;
        }

        /// <summary>
        /// Writes one object with every property through SyncData.writeJson, with DeviceType
        /// written as its integer value.
        /// </summary>
        public void toJson(JsonTextWriter writer)
        {
            writer.WriteStartObject();
            SyncData.writeJson(writer, "Login", Login);
            SyncData.writeJson(writer, "Password", Password);
            SyncData.writeJson(writer, "ClientId", ClientId);
            SyncData.writeJson(writer, "OptionalData", OptionalData);
            SyncData.writeJson(writer, "ClientAppVersion", ClientAppVersion);
            SyncData.writeJson(writer, "DeviceId", DeviceId);
            SyncData.writeJson(writer, "DeviceModel", DeviceModel);
            // AppName is left out when null or empty; reading such JSON back keeps the
            // constructor's empty string.
            if (!string.IsNullOrEmpty(AppName))
                SyncData.writeJson(writer, "AppName", AppName);
            SyncData.writeJson(writer, "PushNotificationId", PushNotificationId);
            SyncData.writeJson(writer, "Language", Language);
            SyncData.writeJson(writer, "DeviceType", (int)DeviceType);
            SyncData.writeJson(writer, "OidcId", OidcId);
            SyncData.writeJson(writer, ConnectionParameters.CompanyCodeHeaderName, CompanyCode);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Compares all twelve string properties and DeviceType with Object.Equals, which treats
        /// two nulls as equal; other itself must not be null.
        /// </summary>
        public bool Equals1(ConnectionParameters other)
        {
            if (!Object.Equals(Login, other.Login))
                return false;
            if (!Object.Equals(Password, other.Password))
                return false;
            if (!Object.Equals(ClientId, other.ClientId))
                return false;
            if (!Object.Equals(OptionalData, other.OptionalData))
                return false;
            if (!Object.Equals(ClientAppVersion, other.ClientAppVersion))
                return false;
            if (!Object.Equals(DeviceId, other.DeviceId))
                return false;
            if (!Object.Equals(DeviceModel, other.DeviceModel))
                return false;
            if (!Object.Equals(AppName, other.AppName))
                return false;
            if (!Object.Equals(PushNotificationId, other.PushNotificationId))
                return false;
            if (!Object.Equals(Language, other.Language))
                return false;
            if (!Object.Equals(OidcId, other.OidcId))
                return false;
            if (!Object.Equals(CompanyCode, other.CompanyCode))
                return false;
            if (DeviceType != other.DeviceType)
                return false;
            return true;
        }

        /// <summary>
        /// Given server may set object to not contain user domain, return login name without UserDomain. If not, return login name. 
        /// </summary>
        /// <returns>Login name without UseDomain (domain name preceded by comma)</returns>
        public string LoginName()
        {
            // Only the part before the first comma followed by a space is kept, so "name, domain"
            // gives "name"; Login must not be null.
            if (!Login.Contains(", "))
                return Login;
            return Login.Split(new string[] { ", " }, StringSplitOptions.None)[0];
        }
    }

    /// <summary>
    /// Reply to a connection attempt. RetVal and ErrorMsg report the outcome, and Timestamp is
    /// carried alongside; the constructor starts RetVal at false and every string at empty.
    /// </summary>
    [DataContract]
    public class ErpConnectionHandler
    {
        /// <summary>
        /// Has no DataMember attribute, so data-contract serialization leaves ClientId out.
        /// </summary>
        public String ClientId { get; set; }

        [DataMember]
        public String Timestamp { get; set; }

        [DataMember]
        public Boolean RetVal { get; set; }

        [DataMember]
        public String ErrorMsg { get; set; }

        public ErpConnectionHandler()
        {
            RetVal = false;
            ErrorMsg = String.Empty;
            ClientId = String.Empty;
            Timestamp = String.Empty;
        }
    }
}
