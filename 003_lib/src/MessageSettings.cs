/*
 * Adds optional custom message text to a SettingBase of kind 9. EffectiveText falls back to
 * DefaultText when custom text is off or null. Serialize always writes the flag but writes the
 * text only when it is set. Deserialize reads both values back.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

sealed class MessageSettings : SettingBase
{
    public static readonly string DefaultText = ResourceStrings.Lookup(57642);

    public bool UseCustomText = false;
    public string CustomText = null;

    public override int Kind { get => 9; }
    public string EffectiveText => !UseCustomText || CustomText is null ? DefaultText : CustomText;

    protected override void Serialize(Dictionary<string, object> fields)
    {
        fields.Add(ResourceStrings.Lookup(57398), UseCustomText);
        if (!(CustomText is null))
            fields.Add(ResourceStrings.Lookup(57363), CustomText);
    }

    protected override void Deserialize(JObject json)
    {
        // State is set before the reads, so it stays Loaded even if a following cast throws.
        State = ConfigState.Loaded;
        // A missing flag yields a null token, and the bool cast throws on it. A missing text casts
        // to null, which EffectiveText treats as the default text.
        UseCustomText = (bool)json[ResourceStrings.Lookup(57353)];
        CustomText = (string)json[ResourceStrings.Lookup(57358)];
    }

    protected void AppendText(StringBuilder builder)
    {
        builder.Append(string.Format(ResourceStrings.Lookup(57349), UseCustomText));
        if (UseCustomText)
            builder.Append(ResourceStrings.Lookup(57453) + CustomText?.Replace(ResourceStrings.Lookup(57521), ResourceStrings.Lookup(57516)) + ResourceStrings.Lookup(57513));
    }
}
