using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;

namespace Configuration
{
    /// <summary>
    /// Route action kept as named fields: each field is one XML element of the task's details and one
    /// entry of its readable dictionary.
    /// </summary>
    internal abstract class FieldTask : AutomationTask
    {
        protected abstract Dictionary<string, object> Fields();

        protected abstract void Set(string key, string value);

        protected abstract FieldTask CreateEmpty();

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
            var task = CreateEmpty();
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
    }
}
