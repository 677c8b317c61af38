using System.Collections.Generic;
using System.Linq;

internal sealed class ValueMapOption : DictionaryCommandBase
{
    protected override CommandGroup2 Group => new BorderGroup();

    protected override int Index => 5;

    protected override Dictionary<string, string> Lookup =>
        LevelLabelMap.Instance.Keys.ToDictionary(key => KindLabelMap.Instance[key].ToLower(),
                                                 key => LevelLabelMap.Instance[key]);

    public override string FormatItem(SettingBase setting) => LevelLabelMap.Instance[((SmtpSettings)setting).Kind2];

    public override void ApplyTo(SettingBase setting, string input) => ((SmtpSettings)setting).Kind2 = KindLabelMap.Instance[input];
}

internal sealed class TypedValueOption : SettingCommandBase
{
    protected override CommandGroup2 Group => new BorderGroup();

    protected override int Index => 5;

    public override string Name => ResourceStrings.Lookup(30729);

    protected override string Description => ResourceStrings.Lookup(9121);

    protected override HelpOption[] Options => new[]
                                               {
                                                   new HelpOption(ResourceStrings.Lookup(9091), ResourceStrings.Lookup(9204))
                                                   {
                                                       Choices = FeatureFlags.DisplayNames
                                                   }
                                               };

    public override string FormatItem(SettingBase setting) => ((SmtpSettings)setting).Content.ToEnabledList();

    public override void ApplyTo(SettingBase setting, string input) => ((SmtpSettings)setting).Content = FeatureFlags.Parse(input);
}

internal sealed class MapLookupOption : DictionaryCommandBase
{
    protected override CommandGroup2 Group => new ShadowGroup();

    protected override int Index => 7;

    protected override Dictionary<string, string> Lookup =>
        StatusNameMap.Instance.Keys.ToDictionary(key => CodeNameMap.Instance[key].ToLower(),
                                                 key => StatusNameMap.Instance[key]);

    public override string FormatItem(SettingBase setting) => StatusNameMap.Instance[((StatusReport)setting).Status];

    public override void ApplyTo(SettingBase setting, string input) => ((StatusReport)setting).Status = CodeNameMap.Instance[input];
}

internal sealed class ModeMapOption : DictionaryCommandBase
{
    protected override CommandGroup2 Group => new ModeGroup();

    protected override int Index => 6;

    protected override Dictionary<string, string> Lookup =>
        ModeNameMap.Instance.Keys.ToDictionary(key => ModeKeyMap.Instance[key].ToLower(),
                                               key => ModeNameMap.Instance[key]);

    public override string FormatItem(SettingBase setting) => ModeNameMap.Instance[((ModeSettings)setting).Mode];

    public override void ApplyTo(SettingBase setting, string input) => ((ModeSettings)setting).Mode = ModeKeyMap.Instance[input];
}

internal sealed class ReverseMapOption : DictionaryCommandBase
{
    protected override CommandGroup2 Group => new CodeGroup();

    protected override int Index => 4;

    protected override Dictionary<string, string> Lookup =>
        CodeKeyMap.Instance.Keys.ToDictionary(key => CodeKeyMap.Instance[key],
                                              key => CodeLabelMap.Instance[key]);

    public override string FormatItem(SettingBase setting) => CodeLabelMap.Instance[((MessageSettings)setting).Code];

    public override void ApplyTo(SettingBase setting, string input) => ((MessageSettings)setting).Code = CodeKeyMap.Instance[input];
}
