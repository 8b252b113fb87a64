/*
 * Stores a longitude/latitude pair with an address and timestamp string, and reads or writes it as
 * a JSON object through hand-written Newtonsoft.Json token handling. SameCoords matches on
 * coordinates alone, while Equals also requires the same address and timestamp.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace PriraLix.MobileErp.Models
{
    [DataContract]
    public class Position : IEquatable<Position>
    {
        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string Timestamp { get; set; }

        /// <summary>
        /// Reads the properties in any order until the closing token. Coordinates are parsed from
        /// their text: a JSON integer such as 12 arrives as a long and becomes 12.0, and null gives
        /// 0.
        /// </summary>
        public static Position fromJson(JsonTextReader reader)
        {
            if (!reader.Read())
                return null;
            if (reader.TokenType != JsonToken.StartObject)
                return null;
            Position retVal = new Position();

            while (reader.Read())
            {
                if (reader.TokenType != JsonToken.PropertyName)
                    break;
                switch (reader.Value.ToString())
                {
                    case "Timestamp":
                        {
                            reader.Read();
                            retVal.Timestamp = reader.Value != null ? reader.Value.ToString() : null;
                        }
                        break;
                    case "Longitude":
                        {
                            reader.Read();
                            retVal.Longitude = reader.Value != null ? double.Parse(reader.Value.ToString()) : 0;
                        }
                        break;
                    case "Latitude":
                        {
                            reader.Read();
                            retVal.Latitude = reader.Value != null ? double.Parse(reader.Value.ToString()) : 0;
                        }
                        break;
                    case "Address":
                        {
                            reader.Read();
                            retVal.Address = reader.Value != null ? reader.Value.ToString() : null;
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
        /// Writes the four properties in a fixed order; fromJson accepts them in any order.
        /// </summary>
        public void toJson(JsonTextWriter writer)
        {
            writer.WriteStartObject();
            SyncData.writeJson(writer, "Longitude", Longitude);
            SyncData.writeJson(writer, "Latitude", Latitude);
            SyncData.writeJson(writer, "Address", Address);
            SyncData.writeJson(writer, "Timestamp", Timestamp);
            writer.WriteEndObject();

        }
        /// <summary>
        /// Uses exact double comparison of the two coordinates only, so 1.0000001 and 1.0 differ;
        /// Address and Timestamp are ignored, and a null other gives false.
        /// </summary>
        public bool SameCoords(Position other)
        {
            if (other == null) return false;
            return Longitude == other.Longitude && Latitude == other.Latitude;
        }

        /// <summary>
        /// Unlike SameCoords, this needs a non-null other and requires all four properties to
        /// match.
        /// </summary>
        public bool Equals(Position other)
        {
            if (!Equals(Longitude, other.Longitude)) return false;
            if (!Equals(Latitude, other.Latitude)) return false;
            if (!Equals(Address, other.Address)) return false;
            if (!Equals(Timestamp, other.Timestamp)) return false;

            return true;
        }

    }
}
