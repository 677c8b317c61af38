using System;
using System.Collections.Generic;
using System.Text;

internal sealed class TextPayload : Payload
{
    /// <summary>
    /// Default text used when nothing is stored or the key is absent.
    /// </summary>
    public string Text = ResourceStrings.Lookup(3297);

    public override bool HasContent
    {
        get
        {
            return true;
        }
    }
    /// <summary>
    /// The text is stored as Base64 of its UTF-8 bytes so any characters survive inside the XML
    /// element.
    /// </summary>
    public override string ToXml()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat(ResourceStrings.Lookup(2559));
        builder.AppendFormat(ResourceStrings.Lookup(2524), ResourceStrings.Lookup(3136), Convert.ToBase64String(Encoding.UTF8.GetBytes(Text)));
        builder.AppendFormat(ResourceStrings.Lookup(3242));
        return builder.ToString();
    }

    public static TextPayload FromXml(string xml)
    {
        // Null or empty XML yields the default text instead of a parse failure.
        if (string.IsNullOrEmpty(xml))
        {
            return new TextPayload();
        }
        var document = SafeXmlDocument.Parse(xml);
        var root = document.RootElement;
        var payload = new TextPayload
        {
            Text = Encoding.UTF8.GetString(Convert.FromBase64String(root[ResourceStrings.Lookup(3226)].InnerText))
        };
        return payload;
    }
    /// <summary>
    /// The text is rewritten with a replacement on the way out, and FromDictionary applies its own
    /// replacement on the way back.
    /// </summary>
    public override Dictionary<string, object> ToDictionary()
    {
        return new Dictionary<string, object>
        {
            {
                ResourceStrings.Lookup(3215),
                Text.Replace(ResourceStrings.Lookup(3202), ResourceStrings.Lookup(3325))
            }
        };
    }
    public static TextPayload FromDictionary(Dictionary<string, object> values)
    {
        var payload = new TextPayload();
        // A null dictionary or missing key keeps the default text rather than failing.
        if (values != null)
        {
            if (values.ContainsKey(ResourceStrings.Lookup(3316)))
            {
                payload.Text = values[ResourceStrings.Lookup(3316)].ToString().Replace(ResourceStrings.Lookup(3311), ResourceStrings.Lookup(3302));
            }
        }

        return payload;
    }
}
