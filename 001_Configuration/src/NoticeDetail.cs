using System;
using System.Globalization;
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

        public string cy()
        {
            var doc = new XmlDocument();
            XmlElement element = doc.CreateElement("Entry");
            element.SetAttribute(nameof(Type), ((int)Type).ToString(CultureInfo.InvariantCulture));
            element.SetAttribute(nameof(Time), Time.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
            element.InnerText = Text;
            return element.OuterXml;
        }

        public static NoticeDetail cz(string xml)
        {
            XmlElement element = SafeXmlDocument.FromXml(xml).DocumentElement;
            int.TryParse(element.GetAttribute(nameof(Type)), NumberStyles.Integer, CultureInfo.InvariantCulture, out int type);
            DateTime time = DateTime.TryParse(element.GetAttribute(nameof(Time)), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime t) ? t.ToLocalTime() : DateTime.Now;
            return new NoticeDetail((SortOrder)type, element.InnerText, time);
        }
    }
}
