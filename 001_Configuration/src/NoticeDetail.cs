using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace Configuration
{
    /// <summary>
    /// One entry of the service's event log (pipe 209/210): its level, time and text. ToString
    /// starts with a three-letter level and a space, which DiagnosticInfo cuts off.
    /// </summary>
    internal sealed class NoticeDetail
    {
        public NoticeDetail(SortOrder type, string text)
            : this(type, text, DateTime.Now)
        {
        }

        private NoticeDetail(SortOrder type, string text, DateTime time)
        {
            Type = type;
            Text = text ?? string.Empty;
            Time = time;
        }

        public SortOrder Type { get; }

        public string Text { get; }

        public DateTime Time { get; }

        /// <summary>
        /// Entries without a level are kept out of the event log window.
        /// </summary>
        public bool IsHidden => Type == SortOrder.None;

        public override string ToString()
        {
            string level = Type switch
            {
                SortOrder.Ascending => "INF",
                SortOrder.Descending => "WRN",
                SortOrder.Random => "ERR",
                _ => "DBG"
            };
            return level + " " + Time.ToString("G", CultureInfo.CurrentCulture) + " " + Text;
        }

        /// <summary>
        /// The entry as the service writes and reads its log entries (pipe 209/210): the level, the
        /// text as UTF-8 Base64 and the time as ToBinary, each in a child element.
        /// </summary>
        public string cy()
        {
            var doc = new XmlDocument();
            XmlElement element = doc.CreateElement("Entry");
            element.AppendChild(doc.CreateElement(nameof(Type))).InnerText = ((int)Type).ToString(CultureInfo.InvariantCulture);
            element.AppendChild(doc.CreateElement(nameof(Text))).InnerText = Convert.ToBase64String(Encoding.UTF8.GetBytes(Text));
            element.AppendChild(doc.CreateElement(nameof(Time))).InnerText = Time.ToBinary().ToString(CultureInfo.InvariantCulture);
            return element.OuterXml;
        }

        /// <summary>
        /// The service's element names are hidden strings, so its children are read in the order it
        /// writes them: level, text, time.
        /// </summary>
        public static NoticeDetail cz(string xml)
        {
            XmlElement[] children = SafeXmlDocument.FromXml(xml).DocumentElement.ChildNodes.OfType<XmlElement>().ToArray();
            return new NoticeDetail((SortOrder)int.Parse(children[0].InnerText, CultureInfo.InvariantCulture),
                Encoding.UTF8.GetString(Convert.FromBase64String(children[1].InnerText)), DateTime.FromBinary(long.Parse(children[2].InnerText, CultureInfo.InvariantCulture)));
        }
    }
}
