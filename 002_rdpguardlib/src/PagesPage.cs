/*
 * Extends ProfileDocument with an array of Alert pages and a timestamp, adding both to the base
 * XML and JSON forms only when they are set. The static constructor fills the shared Default
 * instance and the two key strings that every read and write uses. Load2 builds an instance
 * through the base loader and casts it.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;

public class PagesPage : ProfileDocument
{
    static PagesPage()
    {
        Default = new PagesPage();
        PagesKey = StringTable.bj(49301);
        TimestampKey = StringTable.bj(49303);
    }

    protected override void SerializeXml(StringBuilder a)
    {
        base.SerializeXml(a);

        if (Pages.Count() > 0)
            a.AppendFormat(StringTable.bj(49817), PagesKey, string.Join(null, Pages.Select(page => page.b())));

        // The timestamp is converted to UTC before ToBinary, so FromBinary reads it back with UTC
        // Kind. For example, a local 10:00 at UTC+2 is stored and returned as 08:00 UTC.
        if (this.Timestamp != DateTime.MinValue)
            a.AppendFormat(StringTable.bj(49817), TimestampKey, Timestamp.ToUniversalTime().ToBinary());
    }

    protected override void SerializeJson(Dictionary<string, object> a)
    {
        base.SerializeJson(a);

        // Adds the Alert array itself, and DeserializeJson reads it back with ToObject<Alert[]>.
        if (Pages.Count() > 0)
            a.Add(PagesKey, Pages);

        if (this.Timestamp != DateTime.MinValue)
            a.Add(TimestampKey, Timestamp.ToUniversalTime().ToBinary());
    }

    protected override void DeserializeXml(XmlElement a)
    {
        base.DeserializeXml(a);

        if (a[PagesKey] != null)
            Pages = a[PagesKey].ChildNodes.Cast<XmlNode>().Select(node => Alert.c(node.OuterXml)).ToArray();

        if (a[TimestampKey] != null)
            Timestamp = DateTime.FromBinary(long.Parse(a[TimestampKey].InnerText));
    }

    protected override void DeserializeJson(JObject a)
    {
        base.DeserializeJson(a);

        JToken b;

        if (a.TryGetValue(PagesKey, out b))
            Pages = b.ToObject<Alert[]>();

        JToken c;

        if (a.TryGetValue(TimestampKey, out c))
            Timestamp = DateTime.FromBinary((long)c);
    }

    public static PagesPage Load2(Stream stream)
    {
        return (PagesPage)BaseDocument.d(typeof(PagesPage), stream);
    }

    public Alert[] Pages = new Alert[0];
    public DateTime Timestamp = DateTime.MinValue;

    public PagesPage()
    {
    }

    public bool IsEmpty
    {
        // True exactly when Pages has zero elements.
        get
        {
            return Pages.Count() < 1;
        }
    }

    public static PagesPage Default;
    private readonly static string PagesKey;
    private readonly static string TimestampKey;
}
