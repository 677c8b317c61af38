using System.Collections.Generic;

/// <summary>
/// Payload with no settings: empty XML, an empty dictionary, and input is ignored on reading.
/// </summary>
internal sealed class ZeroPayload : Payload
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

    public static ZeroPayload Create()
    {
        return new ZeroPayload();
    }

    public override Dictionary<string, object> ToDictionary()
    {
        return new Dictionary<string, object>();
    }

    public static ZeroPayload FromDictionary(Dictionary<string, object> values)
    {
        return new ZeroPayload();
    }
}
