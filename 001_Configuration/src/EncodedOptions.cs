/*
 * Holds the single password setting of the AlertKind.hu endpoint and converts it to XML and to a
 * dictionary. ToXml stores the password as Base64 inside a child element, and Parse decodes a
 * child element's text back into a new instance.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Configuration
{
    internal sealed class EncodedOptions : EndpointOptions
    {
        public string Password = StringDecoder.dna(6593);

        public override bool HasSettings { get { return true; } }

        public override string ToXml() {
            var sb = new StringBuilder();
            sb.AppendFormat(StringDecoder.dna(6763));
            // The password is UTF-8 encoded and then Base64 encoded, so for example "ab" is
            // written as "YWI=" and markup characters cannot reach the XML.
            sb.AppendFormat(StringDecoder.dna(6775), StringDecoder.dna(6662), Convert.ToBase64String(Encoding.UTF8.GetBytes(this.Password)));
            sb.AppendFormat(StringDecoder.dna(6675));
            return sb.ToString();
        }

        public static EncodedOptions Parse(string a) {
            // Null or empty options text yields a default instance, which is what Route.Parse's
            // bare-type path relies on.
            if (string.IsNullOrEmpty(a))
                return new EncodedOptions();
            var node_c = SafeXmlDocument.FromXml(a).RootElement;
            // Convert.FromBase64String throws FormatException on malformed text; Endpoint2.Parse
            // catches that and falls back to a NoneEndpoint.
            return new EncodedOptions() { Password = Encoding.UTF8.GetString(Convert.FromBase64String(node_c[StringDecoder.dna(6691)].InnerText)) };
        }

        public override Dictionary<string, object> ToDictionary() {
            // Replace returns a new string, so the substitution affects only the dictionary value
            // and not the stored Password.
            return new Dictionary<string, object>() { { StringDecoder.dna(6716), this.Password.Replace(StringDecoder.dna(6603), StringDecoder.dna(6606)) } };
        }
    }
}
