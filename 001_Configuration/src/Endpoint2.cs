/*
 * Base class for the endpoint kinds: each subclass fixes Type and installs default options, and
 * this class serializes and rebuilds endpoints. ToXml writes Type as an integer next to the nested
 * options XML. Parse reads those values back and hands them to Create, which picks the subclass by
 * AlertKind and parses options text only for hu and hy. A failure anywhere in Parse, or an
 * unlisted kind in Create, is reported through Notifier and produces a NoneEndpoint instead of an
 * exception.
 */
using System;
using System.Text;

namespace Configuration
{
    internal abstract class Endpoint2
    {
        public abstract AlertKind Type { get; }
        public EndpointOptions Options;

        public string ToXml() {
            var sb = new StringBuilder();
            sb.AppendFormat(StringDecoder.dna(6866));
            // Type is stored as its numeric enum value, so renumbering AlertKind would change how
            // stored XML is read back.
            sb.AppendFormat(StringDecoder.dna(6893), StringDecoder.dna(6908), (int)this.Type);
            // Options XML goes in unescaped so that it nests as child markup; kinds without
            // settings contribute an empty string.
            sb.AppendFormat(StringDecoder.dna(6893), StringDecoder.dna(6793), this.Options.ToXml());
            sb.AppendFormat(StringDecoder.dna(6810));
            return sb.ToString();
        }

        public static Endpoint2 Parse(string a) {
            try {
                var xml_c = SafeXmlDocument.FromXml(a).RootElement;
                // InnerXml rather than InnerText keeps the nested option elements intact for the
                // options parsers.
                return Create((AlertKind)int.Parse(xml_c[StringDecoder.dna(6834)].InnerText), xml_c[StringDecoder.dna(6778)].InnerXml);
            } catch (Exception ex_c) { Notifier.Notify(string.Format(StringDecoder.dna(4525), ex_c)); }
            return new NoneEndpoint();
        }

        /// <summary>
        /// b is read only in the hu and hy cases; every other kind ignores it and gets fresh
        /// options from its own Create.
        /// </summary>
        public static Endpoint2 Create(AlertKind a, string b = null) {
            switch (a) {
                case AlertKind.hs:
                    return new NoneEndpoint() { Options = DefaultOptions.Create() };
                case AlertKind.ht:
                    return new TextEndpoint() { Options = BlankOptions.Create() };
                case AlertKind.hz:
                    return new EmptyEndpoint();
                case AlertKind.hu:
                    return new Base64Endpoint() { Options = EncodedOptions.Parse(b) };
                case AlertKind.hy:
                    return new MapEndpoint() { Options = ProtocolOptions.Parse(b) };
                case AlertKind.hv:
                    return new BareEndpoint { Options = ClearOptions.Create() };
                case AlertKind.hw:
                    return new SimpleEndpoint { Options = NullOptions.Create() };
                case AlertKind.hx:
                    return new PassthroughEndpoint { Options = ZeroOptions.Create() };
                default:
                    Notifier.Notify(StringDecoder.dna(4417));
                    return new NoneEndpoint();
            }
        }
    }
}
