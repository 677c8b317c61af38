using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    /// <summary>
    /// Base of documents stored as JSON or XML with a version. Load picks the format from the first
    /// character, as BlockEntry.Parse does.
    /// </summary>
    public enum ApiContractLevel
    {
        None,
        Supported
    }

    public abstract class SerializableBase
    {
        public System.Version Version = new System.Version(1, 0);

        protected const string DefaultApiMarker = "api";

        protected const string DefaultSubMarker = "sub";

        /// <summary>
        /// False when the document reports an error instead of its content (Error holds the text).
        /// </summary>
        public bool Success => string.IsNullOrEmpty(Error);

        public string Error = string.Empty;

        /// <summary>
        /// One line naming the type, its version and the contract level it is read at.
        /// </summary>
        public string Describe(ApiContractLevel level) => GetType().Name + " " + Version + " (" + level + ")";

        protected abstract void SerializeJson(Dictionary<string, object> json);

        protected abstract void SerializeXml(StringBuilder builder);

        protected abstract void DeserializeJson(JObject json);

        protected abstract void DeserializeXml(XmlElement xml);

        public string ToJson()
        {
            var json = new Dictionary<string, object> { [nameof(Version)] = Version.ToString() };
            SerializeJson(json);
            return JsonConvert.SerializeObject(json);
        }

        public string ToXml()
        {
            var builder = new StringBuilder();
            builder.Append('<').Append(GetType().Name).Append('>');
            builder.Append('<').Append(nameof(Version)).Append('>').Append(Version).Append("</").Append(nameof(Version)).Append('>');
            SerializeXml(builder);
            builder.Append("</").Append(GetType().Name).Append('>');
            return builder.ToString();
        }

        protected static SerializableBase Load(Type type, Stream stream)
        {
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                return Load(type, reader.ReadToEnd());
        }

        protected static SerializableBase Load(Type type, string text)
        {
            var result = (SerializableBase)Activator.CreateInstance(type);
            text = text.TrimStart();
            if (text.StartsWith("<"))
            {
                XmlElement root = SafeXmlDocument.FromXml(text).DocumentElement;
                if (root[nameof(Version)] != null)
                    result.Version = System.Version.Parse(root[nameof(Version)].InnerText);
                if (root[nameof(Error)] != null)
                    result.Error = root[nameof(Error)].InnerText;
                result.DeserializeXml(root);
            }
            else
            {
                JObject json = JObject.Parse(text);
                if (json[nameof(Version)] != null)
                    result.Version = System.Version.Parse((string)json[nameof(Version)]);
                if (json[nameof(Error)] != null)
                    result.Error = (string)json[nameof(Error)];
                result.DeserializeJson(json);
            }
            return result;
        }
    }
}
