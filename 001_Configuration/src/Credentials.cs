using System;
using System.Security;
using System.Text;

namespace Configuration { sealed class Credentials {
        /// <summary>
        /// Each new instance gets its own short id. Only this class can set it, and FromXml
        /// overwrites it with the stored value.
        /// </summary>
        public string Host { get; private set; } = IdGenerator.Ids.NewShortId();
        public string Server = String.Empty;
        /// <summary>
        /// Defaults to 25. As a ushort it stays within 0 to 65535, and ushort.Parse in FromXml
        /// throws outside that range.
        /// </summary>
        public ushort Port = 25;
        /// <summary>
        /// Should connect using TLS?
        /// </summary>
        public bool UseSsl;
        public AuthSettings Options;
        public string Username = String.Empty;
        public string Password = String.Empty;

        public string ToXml() {
            StringBuilder builder = new StringBuilder();
            builder.Append(StringDecoder.Decode(5608));
            builder.AppendFormat(StringDecoder.Decode(5631), (object)StringDecoder.Decode(4673), (object)Host);
            builder.AppendFormat(StringDecoder.Decode(5631), (object)StringDecoder.Decode(4679), (object)SecurityElement.Escape(Server));
            builder.AppendFormat(StringDecoder.Decode(5631), (object)StringDecoder.Decode(4677), (object)Port);
            // A bool formats as "True" or "False", which bool.Parse in FromXml accepts.
            builder.AppendFormat(StringDecoder.Decode(5631), (object)StringDecoder.Decode(4699), (object)UseSsl);
            builder.AppendFormat(StringDecoder.Decode(5631), (object)StringDecoder.Decode(4697), (object)SecurityElement.Escape(Username));
            builder.AppendFormat(StringDecoder.Decode(5631), (object)StringDecoder.Decode(4703), (object)SecurityElement.Escape(Password));
            builder.Append(Options?.ToXml());
            builder.Append(StringDecoder.Decode(4701));
            return builder.ToString();
        }

        public static Credentials FromXml(string xml) {
            System.Xml.XmlElement root = SafeXmlDocument.FromXml(xml).DocumentElement;
            // Every element except the options is required. A missing one throws when its
            // InnerText is read.
            return new Credentials() {
                Host = root[StringDecoder.Decode(4694)].InnerText,
                Server = root[StringDecoder.Decode(4692)].InnerText,
                Port = ushort.Parse(root[StringDecoder.Decode(4714)].InnerText),
                UseSsl = bool.Parse(root[StringDecoder.Decode(4729)].InnerText),
                Username = root[StringDecoder.Decode(4733)].InnerText,
                Password = root[StringDecoder.Decode(4721)].InnerText,
                Options = AuthSettings.FromXml(root[StringDecoder.Decode(4622)])
            };
        }

        /// <summary>
        /// A non-empty password is replaced by a fixed placeholder, while null or empty is passed
        /// through. Without SSL the last argument is null, which string.Format renders as nothing.
        /// </summary>
        public override string ToString() => string.Format(StringDecoder.Decode(4615), new Object[] {
                                                                                          Server,
                                                                                          Port,
                                                                                          Username,
                                                                                          string.IsNullOrEmpty (Password)?Password:StringDecoder.Decode(4665),
                                                             UseSsl ? StringDecoder.Decode(14364) : null
                                                                                      }
);
    }
}
