using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Text;

namespace Configuration {
    sealed class CommandTask : AutomationTask {
        public string Command;
        public string Arguments;
        int timeoutSeconds;
        public bool Enabled;
        internal override TaskKind Type {
            get {
                return TaskKind.Command;
            }
        }

        public int TimeoutSeconds {
            get {
                return timeoutSeconds;
            }
            set {
                // Negative values are rejected and zero is allowed. The upper bound keeps the
                // value in milliseconds within int: 2147483 × 1000 = 2147483000, below 2147483647.
                if (value < 0 || value > 2147483)
                    throw new ArgumentOutOfRangeException(StringDecoder.Decode(5496), StringDecoder.Decode(5368));
                timeoutSeconds = value;
            }
        }

        protected override string SerializeTaskDetails() {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(StringDecoder.Decode(5292), (object)StringDecoder.Decode(5311), (object)SecurityElement.Escape(Command));
            builder.AppendFormat(StringDecoder.Decode(5292), (object)StringDecoder.Decode(5192), (object)SecurityElement.Escape(Arguments));
            // Invariant culture keeps the number free of group separators, so int.Parse with
            // invariant culture reads it back.
            builder.AppendFormat(StringDecoder.Decode(5292), (object)StringDecoder.Decode(5189), (object)TimeoutSeconds.ToString(CultureInfo.InvariantCulture));
            builder.AppendFormat(StringDecoder.Decode(5292), (object)StringDecoder.Decode(5207), (object)Enabled);
            return builder.ToString();
        }

        protected override AutomationTask DeserializeTask(string xml) {
            System.Xml.XmlElement root = SafeXmlDocument.FromXml(xml).RootElement;
            return new CommandTask() {
                Command = root[StringDecoder.Decode(5217)].InnerText,
                Arguments = root[StringDecoder.Decode(5139)].InnerText,
                TimeoutSeconds = int.Parse(root[StringDecoder.Decode(5164)]?.InnerText ?? StringDecoder.Decode(5175), CultureInfo.InvariantCulture),
                Enabled = bool.Parse(root[StringDecoder.Decode(5098)]?.InnerText ?? StringDecoder.Decode(5092))
            };
        }

        protected override void ToHRDictInternal(Dictionary<string, object> dict, bool flag = true) {
            dict[StringDecoder.Decode(5118)] = Command;
            dict[StringDecoder.Decode(4038)] = Arguments;
            // Stored as an int, not as text.
            dict[StringDecoder.Decode(4128)] = TimeoutSeconds;
            dict[StringDecoder.Decode(4147)] = Enabled;
        }

        protected override void FromHRDictInternal(Dictionary<string, object> dict) {
            // Absent keys leave the field unchanged. Present values are taken through ToString or
            // Convert; a null text value clears the field.
            if (dict.TryGetValue(StringDecoder.Decode(4049), out var command))
                Command = command?.ToString();
            if (dict.TryGetValue(StringDecoder.Decode(4064), out var arguments))
                Arguments = arguments?.ToString();
            // Convert accepts a number or numeric text. The setter's range check still applies.
            if (dict.TryGetValue(StringDecoder.Decode(4094), out var timeout))
                TimeoutSeconds = Convert.ToInt32(timeout, CultureInfo.InvariantCulture);
            if (dict.TryGetValue(StringDecoder.Decode(3977), out var enabled))
                Enabled = Convert.ToBoolean(enabled, CultureInfo.InvariantCulture);
        }
    }
}
