using System;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    /// <summary>
    /// An error or event reported by the service (pipe code 1, task contexts, probe results): an
    /// event code, its format arguments and the service's own message text.
    /// </summary>
    public sealed class Payload
    {
        public EventCode errorCode;

        public string[] errorParams = Array.Empty<string>();

        public string message = string.Empty;

        public Payload()
        {
        }

        public Payload(EventCode code, string[] parameters)
        {
            errorCode = code;
            errorParams = parameters ?? Array.Empty<string>();
        }

        public EventCode di => errorCode;

        public string Message => message;

        /// <summary>
        /// An exception raised on this side before the request reached the service.
        /// </summary>
        public static Payload ClientSideError(Exception ex) => new Payload { message = ex.Message };

        public static Payload Parse(string text) => FromJson(text);

        public string ToJson() => new JObject
        {
            [nameof(errorCode)] = (int)errorCode,
            [nameof(errorParams)] = new JArray(errorParams.Cast<object>().ToArray()),
            [nameof(message)] = message
        }.ToString(Newtonsoft.Json.Formatting.None);

        /// <summary>
        /// Text that is not a JSON object is kept whole as the message.
        /// </summary>
        public static Payload FromJson(string json)
        {
            JObject obj;
            try
            {
                obj = JObject.Parse(json);
            }
            catch (JsonException)
            {
                return new Payload { message = json ?? string.Empty };
            }
            return new Payload
            {
                errorCode = (EventCode)((int?)obj[nameof(errorCode)] ?? 0),
                errorParams = obj[nameof(errorParams)]?.ToObject<string[]>() ?? Array.Empty<string>(),
                message = (string)obj[nameof(message)] ?? string.Empty
            };
        }

        public string ToXml()
        {
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement(nameof(Payload));
            doc.AppendChild(root);
            root.SetAttribute(nameof(errorCode), ((int)errorCode).ToString());
            root.SetAttribute(nameof(message), message);
            foreach (string p in errorParams)
                root.AppendChild(doc.CreateElement(nameof(errorParams))).InnerText = p;
            return root.OuterXml;
        }

        public static Payload FromXml(string xml)
        {
            XmlElement root = SafeXmlDocument.FromXml(xml).DocumentElement;
            return new Payload
            {
                errorCode = (EventCode)int.Parse(root.GetAttribute(nameof(errorCode))),
                message = root.GetAttribute(nameof(message)),
                errorParams = root.GetElementsByTagName(nameof(errorParams)).Cast<XmlNode>().Select(n => n.InnerText).ToArray()
            };
        }
    }
}
