/*
 * Extends ProfileDocument with PageFilter entries, labels, a mode, three item-source lists and two
 * flags. Each override writes or reads the base members first and then its own. The XML form
 * carries only entries, labels and mode, while the JSON form carries every member. Parse and Load3
 * build instances through the base document loader and cast the result.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;

public partial class PageSet : ProfileDocument
{
    protected override void SerializeXml(StringBuilder a)
    {
        base.SerializeXml(a);

        // Each entry's ToText output is concatenated with no separator into one element.
        if (!EnumerableExtensions.IsNullOrEmpty(Entries))
            a.AppendFormat(StringTable.bj(55741), StringTable.bj(55722), string.Join(null, Entries.Select(entry => entry.ToText())));

        if (!EnumerableExtensions.IsNullOrEmpty(Labels))
            a.AppendFormat(StringTable.bj(55741), StringTable.bj(55764), string.Join(StringTable.bj(55767), Labels));

        // Mode is written as its integer value. Unknown is the field default, so leaving it out
        // still reads back as Unknown.
        if (Choice.Unknown != Mode)
            a.AppendFormat(StringTable.bj(55741), StringTable.bj(55761), (int)Mode);
    }

    protected override void SerializeJson(Dictionary<string, object> a)
    {
        base.SerializeJson(a);

        // Select is lazy, so the dictionaries are built only when the caller serializes the map.
        if (!EnumerableExtensions.IsNullOrEmpty(Entries))
            a.Add(StringTable.bj(55751), Entries.Select(entry => entry.ToDictionary()));

        if (!EnumerableExtensions.IsNullOrEmpty(Labels))
            a.Add(StringTable.bj(55781), Labels);

        if (Choice.Unknown != Mode)
            a.Add(StringTable.bj(50775), (int)Mode);

        // Flagged and Pinned are written only when true, so their absence reads back as false.
        if (Flagged)
            a.Add(StringTable.bj(50781), true);

        if (Includes.Any())
            a.Add(StringTable.bj(50776), Includes);

        if (Excludes.Any())
            a.Add(StringTable.bj(50306), Excludes);

        if (Pinned)
            a.Add(StringTable.bj(50312), true);

        if (Options.Any())
            a.Add(StringTable.bj(50359), Options);
    }

    protected override void DeserializeXml(XmlElement a)
    {
        base.DeserializeXml(a);

        // Hands each child node's outer markup to PageFilter.Parse, which routes text beginning
        // with '<' to FromXml.
        if (a[StringTable.bj(50360)] != null)
            Entries = a[StringTable.bj(50360)].ChildNodes.Cast<System.Xml.XmlNode>().Select(b => PageFilter.Parse(b.OuterXml)).ToArray();

        if (a[StringTable.bj(50351)] != null)
            Labels = StringExtensions.SplitCommas(a[StringTable.bj(50351)].InnerText);

        if (a[StringTable.bj(50346)] != null)
            Mode = (Choice)int.Parse(a[StringTable.bj(50346)].InnerText);
    }

    protected override void DeserializeJson(JObject a)
    {
        base.DeserializeJson(a);

        JToken entriesToken;

        if (a.TryGetValue(StringTable.bj(50424), out entriesToken))
            Entries = entriesToken.Select(b => PageFilter.FromJson((JObject)b)).ToArray();

        JToken labelsToken;

        if (a.TryGetValue(StringTable.bj(50404), out labelsToken))
            Labels = labelsToken.Select(label => label.ToString()).ToArray();

        JToken modeToken;

        if (a.TryGetValue(StringTable.bj(50407), out modeToken))
            Mode = (Choice)(int)modeToken;

        JToken flaggedToken;

        if (a.TryGetValue(StringTable.bj(50401), out flaggedToken))
            Flagged = (bool)flaggedToken;

        JToken includesToken;

        if (a.TryGetValue(StringTable.bj(50412), out includesToken))
            Includes = includesToken.ToObject<ItemSource[]>();

        JToken excludesToken;

        if (a.TryGetValue(StringTable.bj(50494), out excludesToken))
            Excludes = excludesToken.ToObject<ItemSource[]>();

        JToken pinnedToken;

        if (a.TryGetValue(StringTable.bj(50479), out pinnedToken))
            Pinned = (bool)pinnedToken;

        JToken optionsToken;

        if (a.TryGetValue(StringTable.bj(50552), out optionsToken))
            Options = optionsToken.ToObject<ItemSource[]>();
    }

    public static PageSet Parse(string text)
    {
        // Casting the result throws InvalidCastException if the loader returns an object of
        // another type.
        return (PageSet)BaseDocument.f(typeof(PageSet), text);
    }

    public static PageSet Load3(Stream stream)
    {
        return (PageSet)BaseDocument.d(typeof(PageSet), stream);
    }

    public PageFilter[] Entries = new PageFilter[0];
    public string[] Labels = new string[0];
    public Choice Mode = Choice.Unknown;
    public ItemSource[] Includes = new ItemSource[0];
    public ItemSource[] Excludes = new ItemSource[0];
    public bool Flagged;
    public bool Pinned;
    public ItemSource[] Options = new ItemSource[0];

    public PageSet()
    {
    }

    /// <summary>
    /// One shared instance, created when the type initializes.
    /// </summary>
    public static PageSet Default = new PageSet();
}
