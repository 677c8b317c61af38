using System.Collections.Generic;
using System.Linq;

internal sealed class MappedSetting : MappedSettingBase
{
    protected override ItemProvider Factory
    {
        get
        {
            return new KeyProvider();
        }
    }

    protected override int Size
    {
        get
        {
            return 5;
        }
    }

    protected override Dictionary<string, string> KeyMap
    {
        get
        {
            return ((BiMap<KeyKind, string>)KeyKindDescriptions.Map).Keys.ToDictionary(kind => KeyKindNames.Map[kind].ToLower(), kind => KeyKindDescriptions.Map[kind]);
        }
    }

    public override string Format(SettingsTarget target)
    {
        return KeyKindDescriptions.Map[((KeyTarget)target).Kind];
    }

    public override void Parse(SettingsTarget target, string value)
    {
        ((KeyTarget)target).Kind = KeyKindNames.Map[value];
    }
}
