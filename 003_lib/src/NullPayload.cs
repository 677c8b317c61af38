using System.Collections.Generic;

/// <summary>
/// Payload with no settings: empty XML, an empty dictionary, and input is ignored on reading.
/// </summary>
internal sealed class NullPayload : Payload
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

    public static NullPayload Create()
    {
        return new NullPayload();
    }

    public override Dictionary<string, object> ToDictionary()
    {
        return new Dictionary<string, object>();
    }

    public static NullPayload FromDictionary(Dictionary<string, object> values)
    {
        return new NullPayload();
    }
}
