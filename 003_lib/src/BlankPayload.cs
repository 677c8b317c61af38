using System.Collections.Generic;

/// <summary>
/// Payload with no settings: empty XML, an empty dictionary, and input is ignored on reading.
/// </summary>
internal sealed class BlankPayload : Payload
{
    public override bool HasContent
    {
        get
        {
            return false;
        }
    }
    public override string ToXml()
    {
        return string.Empty;
    }

    public static BlankPayload Create()
    {
        return new BlankPayload();
    }

    public override Dictionary<string, object> ToDictionary()
    {
        return new Dictionary<string, object>();
    }

    public static BlankPayload FromDictionary(Dictionary<string, object> values)
    {
        return new BlankPayload();
    }
}
