using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;

namespace Configuration
{
    /// <summary>
    /// Route action: a remote command over SSH as User with a key file or the agent.
    /// </summary>
    internal sealed class LabelTarget : AutomationTask
    {
        public string User;

        public string KeyPath;

        public int Interval;

        public bool UseAgent;

        public string Severity;

        public string iy => User;

        public string jc => KeyPath;

        public string iz { get => Severity; set => Severity = value; }

        public int jb => Interval;

        internal override TaskKind Type => TaskKind.Remote;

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
            var task = new LabelTarget();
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
            [nameof(User)] = User, [nameof(KeyPath)] = KeyPath, [nameof(Interval)] = Interval,
            [nameof(UseAgent)] = UseAgent, [nameof(Severity)] = Severity
        };

        private void Set(string key, string value)
        {
            switch (key)
            {
                case nameof(User): User = value; break;
                case nameof(KeyPath): KeyPath = value; break;
                case nameof(Interval): Interval = int.TryParse(value, out int i) ? i : 0; break;
                case nameof(UseAgent): UseAgent = bool.TryParse(value, out bool b) && b; break;
                case nameof(Severity): Severity = value; break;
            }
        }
    }
}
