/*
 * Describes one route: a generated label, an enabled flag, an Endpoint2 and an AutomationTask,
 * written as one element with four children. Parse rebuilds a route from that form, keeps the
 * generated label when the XML has none, and obtains the endpoint either from a full endpoint
 * element or from a bare type number.
 */
using System.Text;

namespace Configuration
{
    internal sealed class Route
    {
        /// <summary>
        /// Each new instance gets a fresh short id; Parse replaces it only when a label element is
        /// present.
        /// </summary>
        private string label = IdGenerator.Ids.NewShortId();
        public string Label {
            get {
                return this.label;
            }
            private set {
                this.label = value;
            }
        }
        public bool Enabled = true;
        public Endpoint2 Endpoint;
        public AutomationTask Extra;

        public string ToXml() {
            var sb = new StringBuilder();
            sb.AppendFormat(StringDecoder.dna(7431));
            sb.AppendFormat(StringDecoder.dna(7458), StringDecoder.dna(7485), this.Label);
            // bool formats as True or False, which bool.Parse in Parse reads back.
            sb.AppendFormat(StringDecoder.dna(7458), StringDecoder.dna(7383), this.Enabled);
            // Endpoint and Extra must be non-null here, and their XML is nested unescaped so that
            // it forms child markup.
            sb.AppendFormat(StringDecoder.dna(7458), StringDecoder.dna(7311), this.Endpoint.ToXml());
            sb.AppendFormat(StringDecoder.dna(7458), StringDecoder.dna(5542), this.Extra.ToXml());
            sb.AppendFormat(StringDecoder.dna(5442));
            return sb.ToString();
        }

        public static Route Parse(string a) {
            var node_c = SafeXmlDocument.FromXml(a).RootElement;
            var result_c = new Route {
                Enabled = bool.Parse(node_c[StringDecoder.dna(2111)].InnerText),
                Extra = AutomationTask.FromXml(node_c[StringDecoder.dna(2031)].InnerXml, null)
            };
            if (node_c[StringDecoder.dna(1935)] is not null)
                result_c.Label = node_c[StringDecoder.dna(1935)].InnerText;
            // Without an endpoint element, Create receives an empty options string, so an hu or hy
            // type number yields that kind with default options, for example a Base64Endpoint with
            // the field-default password.
            if (node_c[StringDecoder.dna(1950)] is null)
                result_c.Endpoint = Endpoint2.Create((AlertKind)int.Parse(node_c[StringDecoder.dna(1955)].InnerText), string.Empty);
            // Endpoint2.Parse reports its errors and returns a NoneEndpoint, while the int.Parse
            // path above throws instead.
            if (node_c[StringDecoder.dna(1950)] is not null)
                result_c.Endpoint = Endpoint2.Parse(node_c[StringDecoder.dna(1950)].InnerXml);
            return result_c;
        }
    }
}
