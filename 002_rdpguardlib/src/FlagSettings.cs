/*
 * Adds two switches to the base settings profile, writes them into the same JSON dictionary the
 * base class fills, reads them back, and appends them to the base description.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

internal sealed class FlagSettings : SettingsBase
{
    public bool IsStrict;

    public bool IsLegacy;

    public override int TypeIndex
    {
        get { return 1; }
    }

    protected override void WriteFields(Dictionary<string, object> json)
    {
        json.Add(StringTable.Get(12441), IsStrict);
        json.Add(StringTable.Get(12424), IsLegacy);
    }

    /// <summary>
    /// Each flag is assigned only when its key is present, so data without it keeps the current
    /// value; a non-boolean token throws, and Create catches that.
    /// </summary>
    protected override void ReadFields(JObject json)
    {
        JToken strict;
        if (json.TryGetValue(StringTable.Get(12477), out strict))
            IsStrict = (bool)strict;

        JToken legacy;
        if (json.TryGetValue(StringTable.Get(12473), out legacy))
            IsLegacy = (bool)legacy;
    }

    protected override string GetTitle()
    {
        return StringTable.Get(12457);
    }

    protected override void AppendExtra(StringBuilder builder)
    {
        builder.Append(string.Format(StringTable.Get(12551), IsStrict));
        builder.Append(string.Format(StringTable.Get(16360), IsLegacy));
    }
}
