using System.Collections.Generic;
using System.Linq;

internal sealed class MappedIdSetting : MappedSettingBase
{
    protected override ItemProvider Factory
    {
        get
        {
            return new IdProvider();
        }
    }

    protected override int Size
    {
        get
        {
            return 7;
        }
    }

    protected override Dictionary<string, string> KeyMap
    {
        get
        {
            return ((BiMap<IdKind, string>)IdKindDescriptions.Map).Keys.ToDictionary(kind => IdKindNames.Map[kind].ToLower(), kind => IdKindDescriptions.Map[kind]);
        }
    }

    public override string Format(SettingsTarget target)
    {
        return IdKindDescriptions.Map[((IdTarget)target).Kind];
    }

    public override void Parse(SettingsTarget target, string value)
    {
        ((IdTarget)target).Kind = IdKindNames.Map[value];
    }
}
