/*
 * Represents one IP-list item, a single address or an inclusive range held as an IpRange, plus an
 * optional comment. The item can be built from a string, from an XML fragment or through a custom
 * JSON converter. Equality and hashing both depend on the range and the exact comment text, so the
 * item can be used as a set or dictionary key.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Configuration;
using IP = Configuration.IpRange;

namespace rdpguard_lib {
    /// <summary>
    /// C то опциональным комментарием к нему.
    /// </summary>
    [JsonConverter(typeof(IPListEntry.EntryJsonConverter))]
    class IPListEntry {
        public string Comment;
        /// <summary>
        /// Starts as IP.Empty rather than null, so an item made with the parameterless constructor
        /// can still be compared and hashed.
        /// </summary>
        public IP IP = IP.Empty;

        //  -------------------------------------------------------------------

        public IPListEntry() { }

        public IPListEntry(string ip, string comments) {
            IP = IP.Parse(ip);
            // Only the constructor trims the comment; XML and JSON reads store it as found, and a
            // null comment stays null.
            Comment = comments != null ? comments.Trim() : null;
        }

        //  -------------------------------------------------------------------

        public virtual bool Contains(IP ip2) => ip2 == IP || IP.Contains(ip2);

        /// <summary>
        /// Needs the exact same runtime type, so an instance of a derived class never equals a base
        /// instance here.
        /// </summary>
        public override bool Equals(object _v2) {
            if (_v2 == null) return false;               // Not set?
            if ((object)this == _v2) return true;               // Both references on the same object = identically (same reference)?
            if (_v2.GetType() != this.GetType()) return false;         // Different types = different sets?

            return EqualsCore((IPListEntry)_v2);      // Compare internals
        }

        public bool Equals(IPListEntry _set2) {
            if ((object)_set2 == null) return false;
            if ((object)this == (object)_set2) return true;           // Both references on the same object = identically (same reference)

            return EqualsCore(_set2);             // Compare internals
        }

        /// <summary>
        /// Comment comparison is ordinal and case-sensitive, so "a" and "A" make two different
        /// items.
        /// </summary>
        private bool EqualsCore(IPListEntry _set2) => IP == _set2.IP && string.Equals(Comment, _set2.Comment);

        /// <summary>
        /// Mixes the IP hash and then the comment hash, so the result matches EqualsCore; a null
        /// field contributes 0.
        /// </summary>
        public override int GetHashCode() => unchecked(((-2128831035 * 16777619) ^ ((object)IP == null ? 0 : IP.GetHashCode())) * 16777619 ^ (Comment == null ? 0 : Comment.GetHashCode()));

        //  -------------------------------------------------------------------

        public static bool operator ==(IPListEntry _set1, IPListEntry _set2) {
            // A null left side is equal only to a null right side.
            if ((object)_set1 != null) return _set1.Equals(_set2);
            return (object)_set2 == null;
        }

        public static bool operator !=(IPListEntry _set1, IPListEntry _set2) => !(_set1 == _set2);

        //  ----------------------------------------------------------------

        public static IPListEntry DeserializeXml(string _xml) {
            try {
                XmlElement dom = SafeXmlDocument.FromXml(_xml).RootElement;
                IPListEntry ipe = new IPListEntry();
                // The comment, when present, is stored as Base64 of UTF-8 bytes in a Comment/B64
                // element.
                if (dom["Comment/B64"] != null) ipe.Comment = Encoding.UTF8.GetString(Convert.FromBase64String(dom["Comment/B64"].InnerText));
                // Accepts either an AddressIP or an IP element; if both are missing, s is null and
                // the Contains call throws, which the catch turns into a logged null.
                string s = (dom["AddressIP"] ?? dom["IP"])?.InnerText;
                // A range written in one string is split by swapping the separator for each part's
                // text in turn.
                if (s.Contains(FW.RangeSeparator)) {
                    IPAddress ip1, ip2;
                    if (!IPAddress.TryParse(s.Replace(FW.RangeSeparator, FW.RangeFirstPart), out ip1)) { Logger.Log(FW.InvalidIPMessage + s, (string)null); return null; }
                    else if (IPAddress.TryParse(s.Replace(FW.RangeSeparator, FW.RangeSecondPart), out ip2)) ipe.IP = new IP(ip1, ip2);
                    else { Logger.Log(FW.InvalidIPMessage + s, (string)null); return null; }
                } else {
                    if (!IPAddress.TryParse(s, out IPAddress ip1)) { Logger.Log(FW.InvalidIPMessage + s, (string)null); return null; }
                    else {
                        // Without a separator, an optional AddressRange element gives the upper
                        // bound.
                        if (IPAddress.TryParse(dom["AddressRange"]?.InnerText, out IPAddress ip2)) {
                            var l = IpAddressHelper.ToAddressValue(ip1);
                            var u = IpAddressHelper.ToAddressValue(ip2);
                            if (l <= u) ipe.IP = new IP(l, u);
                            else { Logger.Log(string.Format(FW.InvalidRangeFormat, ip1, ip2), (string)null); return null; }
                        } else ipe.IP = new IP(ip1);
                    }
                }
                return ipe;
            } catch (Exception ex) { Logger.Log(string.Format(FW.XmlEntryErrorFormat, _xml, ex), (string)null); return null; }
        }

        private class EntryJsonConverter : JsonConverter {
            public override void WriteJson(JsonWriter _w, object _value, JsonSerializer _s) {
                IPListEntry ipe = (IPListEntry)_value;
                _w.WriteStartObject();
                _w.WritePropertyName(FW.JsonEntryProperty);
                // Writes an object with one property whose value is a two-element array of IP then
                // Comment.
                _s.Serialize(_w, new object[] { ipe.IP, ipe.Comment });
                _w.WriteEndObject();
            }
            public override object ReadJson(JsonReader _r, Type _0, object _1, JsonSerializer _2) {
                // Ignores the property name and reads the first property's array by position,
                // index 0 for IP and 1 for Comment.
                JToken jt = JObject.Load(_r).Properties().First().Value;
                return new IPListEntry { IP = jt[0].ToObject<IP>(), Comment = (string)jt[1] };
            }
            public override bool CanConvert(Type objectType) => typeof(IPListEntry).IsAssignableFrom(objectType);
        }
    }
}
