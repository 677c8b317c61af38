/*
 * Carries the settings of the AlertKind.hy endpoint: a protocol list, a target string, two flags
 * and a timeout in seconds. ToXml flattens ToDictionary into escaped child elements. Parse
 * collects the child element names and texts into a dictionary for FromDictionary, which converts
 * each key it finds and then range-checks the timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;

namespace Configuration
{
    internal sealed class ProtocolOptions : EndpointOptions
    {
        public string[] Protocols = Array.Empty<string>();
        public string Target = string.Empty;
        public bool Enforced;
        public bool Debug;
        /// <summary>
        /// FromDictionary keeps this within 0 to 86400 inclusive; assigning the field directly
        /// skips that check.
        /// </summary>
        public int TimeoutSeconds;

        public override bool HasSettings { get { return true; } }

        public override string ToXml() {
            // Serialize dictionary
            var sb = new StringBuilder(StringDecoder.dna(6540));
            var dict_c = this.ToDictionary();
            foreach (var item_c in dict_c) {
                // Invariant culture keeps number and boolean text independent of the machine
                // locale, and SecurityElement.Escape turns characters such as < and & into
                // entities.
                var serializedValue_c = Convert.ToString(item_c.Value, System.Globalization.CultureInfo.InvariantCulture);
                sb.AppendFormat(StringDecoder.dna(6558), item_c.Key, SecurityElement.Escape(serializedValue_c));
            }
            sb.Append(StringDecoder.dna(6569));
            return sb.ToString();
        }

        public static ProtocolOptions Parse(string a) {
            if (string.IsNullOrEmpty(a))
                return new ProtocolOptions();
            // Every value arrives as text, and two child elements with the same name make
            // ToDictionary throw ArgumentException.
            var serializedParameters_c = SafeXmlDocument.FromXml(a).RootElement
                .ChildNodes.OfType<XmlElement>().ToDictionary(k => k.Name, h => (object)h.InnerText);
            return FromDictionary(serializedParameters_c);
        }

        public override Dictionary<string, object> ToDictionary() {
            return new Dictionary<string, object> {
                { StringDecoder.dna(6584), string.Join(StringDecoder.dna(6582), Protocols) },
                { StringDecoder.dna(6580), this.Enforced },
                { StringDecoder.dna(6495), this.Debug },
                { StringDecoder.dna(6509), this.Target.Replace(StringDecoder.dna(6520), StringDecoder.dna(6527)) },
                { StringDecoder.dna(6518), this.TimeoutSeconds }
            };
        }

        // Deserialize dictionary
        public static ProtocolOptions FromDictionary(Dictionary<string, object> a) {
            var result_c = new ProtocolOptions();
            // A null dictionary yields all defaults: no protocols, an empty target, both flags
            // false and a timeout of 0.
            if (a is null)
                return result_c;
            if (a.TryGetValue(StringDecoder.dna(6424), out var protocolsObject_c)) {
                // The text is split only on commas, each part is trimmed, and blanks and exact
                // duplicates are dropped, so " a, ,a,b" becomes ["a","b"].
                result_c.Protocols = protocolsObject_c.ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                           .Select(item => item.Trim()).Where(item => item.Length > 0).Distinct().ToArray();
            }
            if (a.TryGetValue(StringDecoder.dna(6422), out var credsspObject_c)) {
                // Convert.ToBoolean on text accepts true or false in any letter case and throws
                // FormatException on anything else.
                result_c.Enforced = Convert.ToBoolean(credsspObject_c);
            }
            if (a.TryGetValue(StringDecoder.dna(6457), out var extendedMACObject_c)) {
                result_c.Debug = Convert.ToBoolean(extendedMACObject_c);
            }
            if (a.TryGetValue(StringDecoder.dna(6351), out var targetObject_c)) {
                result_c.Target = targetObject_c.ToString().Replace(StringDecoder.dna(6362), StringDecoder.dna(6365));
            }
            if (a.TryGetValue(StringDecoder.dna(6352), out var timeoutObject_c)) {
                // Non-numeric text makes Convert.ToInt32 throw FormatException before the range
                // check runs.
                result_c.TimeoutSeconds = Convert.ToInt32(timeoutObject_c);
            }
            // The check runs even when no timeout key was present, and the default 0 passes; a
            // value such as 90000 throws ValidationException with EventCode25.
            if (result_c.TimeoutSeconds < 0 || result_c.TimeoutSeconds > 86400)
                throw new ValidationException(EventCode.EventCode25, Array.Empty<string>());
            return result_c;
        }
    }
}
