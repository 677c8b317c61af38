using System.Collections.Generic;

/// <summary>
/// Payload with no settings; Payload.Create builds it without reading any values.
/// </summary>
internal sealed class VoidPayload : Payload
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

    public override Dictionary<string, object> ToDictionary()
    {
        return new Dictionary<string, object>();
    }
}
