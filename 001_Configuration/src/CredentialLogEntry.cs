using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;

namespace Configuration
{
    /// <summary>
    /// Route action: a request to a web address, optionally with a user name and password.
    /// </summary>
    internal sealed class CredentialLogEntry : AutomationTask
    {
        public string Address;

        public bool UseCredentials;

        public string Username;

        public string Password;

        public string Message;

        public string iv => Address;

        public bool iw => UseCredentials;

        public string ix { get => Message; set => Message = value; }

        internal override TaskKind Type => TaskKind.Account;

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
            var task = new CredentialLogEntry();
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
            [nameof(Address)] = Address, [nameof(UseCredentials)] = UseCredentials, [nameof(Username)] = Username,
            [nameof(Password)] = Password, [nameof(Message)] = Message
        };

        private void Set(string key, string value)
        {
            switch (key)
            {
                case nameof(Address): Address = value; break;
                case nameof(UseCredentials): UseCredentials = bool.TryParse(value, out bool b) && b; break;
                case nameof(Username): Username = value; break;
                case nameof(Password): Password = value; break;
                case nameof(Message): Message = value; break;
            }
        }
    }
}
