using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;

namespace Configuration
{
    /// <summary>
    /// Route action: an e-mail sent through one of the accounts (AccountName) to the recipients.
    /// </summary>
    internal sealed class EmailTarget : AutomationTask
    {
        public string AccountName;

        public string Sender;

        public string Recipients;

        public string Subject;

        public string Message;

        public string jd => AccountName;

        public string jf => Sender;

        public string je => Recipients;

        public string jg { get => Subject; set => Subject = value; }

        public string ix { get => Message; set => Message = value; }

        internal override TaskKind Type => TaskKind.Email;

        protected override string SerializeTaskDetails()
        {
            var builder = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in Fields())
                builder.Append('<').Append(pair.Key).Append('>').Append(SecurityElement.Escape(pair.Value?.ToString() ?? string.Empty)).Append("</").Append(pair.Key).Append('>');
            return builder.ToString();
        }

        protected override AutomationTask DeserializeTask(string xml)
        {
            XmlElement root = SafeXmlDocument.FromXml(xml).DocumentElement;
            var task = new EmailTarget();
            foreach (string key in new List<string>(task.Fields().Keys))
                if (root[key] != null)
                    task.Set(key, root[key].InnerText);
            return task;
        }

        protected override void ToHRDictInternal(Dictionary<string, object> dict, bool flag = true)
        {
            foreach (KeyValuePair<string, object> pair in Fields())
                dict[pair.Key] = pair.Value;
        }

        protected override void FromHRDictInternal(Dictionary<string, object> dict)
        {
            foreach (KeyValuePair<string, object> pair in dict)
                Set(pair.Key, pair.Value?.ToString());
        }

        private Dictionary<string, object> Fields() => new Dictionary<string, object>
        {
            [nameof(AccountName)] = AccountName, [nameof(Sender)] = Sender, [nameof(Recipients)] = Recipients,
            [nameof(Subject)] = Subject, [nameof(Message)] = Message
        };

        private void Set(string key, string value)
        {
            switch (key)
            {
                case nameof(AccountName): AccountName = value; break;
                case nameof(Sender): Sender = value; break;
                case nameof(Recipients): Recipients = value; break;
                case nameof(Subject): Subject = value; break;
                case nameof(Message): Message = value; break;
            }
        }
    }
}
