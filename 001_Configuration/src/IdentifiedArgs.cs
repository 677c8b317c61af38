using System;
using System.Linq;
using System.Security;

namespace Configuration {
    sealed class IdentifiedArgs : EventArgs {
        public Credentials[] Configs;
        public string Label;

        public IdentifiedArgs() {
        }

        public IdentifiedArgs(Credentials[] configs) {
            Configs = configs;
        }

        /// <summary>
        /// The label is escaped; the credential elements are joined with no separator between them.
        /// </summary>
        public string ToXml() => StringDecoder.Decode(14377) + SecurityElement.Escape(Label) + StringDecoder.Decode(14252) + String.Join(null, Configs.Select(item => item.ToXml())) + StringDecoder.Decode(14243);

        public static IdentifiedArgs FromXml(string xml) {
            var document = SafeXmlDocument.FromXml(xml);
            // Each root node is parsed on its own as one Credentials, in document order, and the
            // label comes from a root attribute.
            return new IdentifiedArgs(document.RootNodes.Select(node => Credentials.FromXml(node.OuterXml)).ToArray()) { Label = document.RootElement.GetAttribute(StringDecoder.Decode(13709)) };
        }
    }
}
