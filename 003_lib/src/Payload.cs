using System;
using System.Collections.Generic;

internal abstract class Payload
{
    public abstract bool HasContent
    {
        get;
    }
    public abstract string ToXml();
    public abstract Dictionary<string, object> ToDictionary();
    /// <summary>
    /// Void ignores the values and is built directly because VoidPayload has no FromDictionary. Any
    /// kind not listed, such as Unknown, prints a message and yields null, so callers must handle
    /// null.
    /// </summary>
    public static Payload Create(DefaultTarget kind, Dictionary<string, object> values)
    {
        switch (kind)
        {
            case DefaultTarget.Null:
                return NullPayload.FromDictionary(values);
            case DefaultTarget.Blank:
                return BlankPayload.FromDictionary(values);
            case DefaultTarget.Void:
                return new VoidPayload();
            case DefaultTarget.Text:
                return TextPayload.FromDictionary(values);
            case DefaultTarget.Value:
                return ValuePayload.FromDictionary(values);
            case DefaultTarget.Flag:
                return FlagPayload.FromDictionary(values);
            case DefaultTarget.Code:
                return CodePayload.FromDictionary(values);
            case DefaultTarget.Zero:
                return ZeroPayload.FromDictionary(values);
        }
        ConsoleLineWriter.WriteLine(ResourceStrings.Lookup(2382));
        return null;
    }
}
