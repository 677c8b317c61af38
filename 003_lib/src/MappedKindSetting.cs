using System.Collections.Generic;
using System.Linq;

internal sealed class MappedKindSetting : MappedSettingBase
{
    protected override ItemProvider Factory
    {
        get
        {
            return new EntryProvider();
        }
    }

    protected override int Size
    {
        get
        {
            return 3;
        }
    }

    protected override Dictionary<string, string> KeyMap
    {
        get
        {
            return ((BiMap<EntryKind, string>)EntryKindDescriptions.Map).Keys.ToDictionary(kind => EntryKindNames.Map[kind].ToLower(), kind => EntryKindDescriptions.Map[kind]);
        }
    }

    public override string Format(SettingsTarget target)
    {
        return EntryKindDescriptions.Map[((EntryTarget)target).Kind];
    }

    public override void Parse(SettingsTarget target, string value)
    {
        ((EntryTarget)target).Kind = EntryKindNames.Map[value];
    }
}
