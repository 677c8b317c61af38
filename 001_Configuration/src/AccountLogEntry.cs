using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;

namespace Configuration
{
    /// <summary>
    /// Route action: a call to the Windows service with a stored token.
    /// </summary>
    internal sealed class AccountLogEntry : AutomationTask
    {
        public string Token;

        public string iu => Token;

        internal override TaskKind Type => TaskKind.Service;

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
            var task = new AccountLogEntry();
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

        private Dictionary<string, object> Fields() => new Dictionary<string, object> { [nameof(Token)] = Token };

        private void Set(string key, string value)
        {
            if (key == nameof(Token))
                Token = value;
        }
    }
}
