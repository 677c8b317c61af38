using System.Collections.Generic;
using System.Linq;

internal sealed class MappedNameSetting : MappedSettingBase
{
    protected override ItemProvider Factory
    {
        get
        {
            return new NameProvider();
        }
    }

    protected override int Size
    {
        get
        {
            return 6;
        }
    }

    protected override Dictionary<string, string> KeyMap
    {
        get
        {
            return ((BiMap<NameKind, string>)NameKindDescriptions.Map).Keys.ToDictionary(kind => NameKindNames.Map[kind].ToLower(), kind => NameKindDescriptions.Map[kind]);
        }
    }

    public override string Format(SettingsTarget target)
    {
        return NameKindDescriptions.Map[((NameTarget)target).Kind];
    }

    public override void Parse(SettingsTarget target, string value)
    {
        ((NameTarget)target).Kind = NameKindNames.Map[value];
    }
}
