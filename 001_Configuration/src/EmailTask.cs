using System;
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace Configuration {
    /// <summary>
    /// Mail alert task. Every field is stored as escaped element text.
    /// </summary>
    sealed class EmailTask : AutomationTask {
        public string To;

        public string Subject;

        public string Body;

        public string Cc;

        public string Attachment;

        internal override TaskKind Type {
            get {
                return TaskKind.Email;
            }
        }

        protected override string SerializeTaskDetails() {
            StringBuilder builder = new StringBuilder();
            // SecurityElement.Escape returns null for null, and AppendFormat writes null as
            // nothing, so a null field reads back as an empty string.
            builder.AppendFormat(StringDecoder.Decode(5036), (object)StringDecoder.Decode(5055), (object)SecurityElement.Escape(To));
            builder.AppendFormat(StringDecoder.Decode(5036), (object)StringDecoder.Decode(4936), (object)SecurityElement.Escape(Subject));
            builder.AppendFormat(StringDecoder.Decode(5036), (object)StringDecoder.Decode(4933), (object)SecurityElement.Escape(Body));
            builder.AppendFormat(StringDecoder.Decode(5036), (object)StringDecoder.Decode(4950), (object)SecurityElement.Escape(Cc));
            builder.AppendFormat(StringDecoder.Decode(5036), (object)StringDecoder.Decode(4963), (object)SecurityElement.Escape(Attachment));
            return builder.ToString();
        }

        protected override AutomationTask DeserializeTask(string xml) {
            System.Xml.XmlElement root = SafeXmlDocument.FromXml(xml).DocumentElement;
            // All five elements are required; a missing one throws when its InnerText is read.
            return new EmailTask() {
                To = root[StringDecoder.Decode(4988)].InnerText,
                Subject = root[StringDecoder.Decode(4873)].InnerText,
                Body = root[StringDecoder.Decode(4890)].InnerText,
                Cc = root[StringDecoder.Decode(4887)].InnerText,
                Attachment = root[StringDecoder.Decode(4896)].InnerText
            };
        }

        protected override void ToHRDictInternal(Dictionary<string, object> dict, bool flag = true) {
            // Values go in as they are, nulls included.
            dict[StringDecoder.Decode(4925)] = To;
            dict[StringDecoder.Decode(4683)] = Subject;
            dict[StringDecoder.Decode(1903)] = Body;
            dict[StringDecoder.Decode(4787)] = Cc;
            dict[StringDecoder.Decode(4684)] = Attachment;
        }

        /// <summary>
        /// Absent keys or null values leave the field null; other values are converted with ToString.
        /// </summary>
        protected override void FromHRDictInternal(Dictionary<string, object> dict) {
            if (dict.TryGetValue(StringDecoder.Decode(1892), out var to))
                To = to?.ToString();
            if (dict.TryGetValue(StringDecoder.Decode(1917), out var subject))
                Subject = subject?.ToString();
            if (dict.TryGetValue(StringDecoder.Decode(1910), out var body))
                Body = body?.ToString();
            if (dict.TryGetValue(StringDecoder.Decode(1806), out var cc))
                Cc = cc?.ToString();
            if (dict.TryGetValue(StringDecoder.Decode(1796), out var attachment))
                Attachment = attachment?.ToString();
        }
    }
}
