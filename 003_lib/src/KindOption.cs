internal sealed class KindOption : SettingCommandBase
{
  public override string Name => ResourceStrings.Lookup(28617);
  protected override string Description => ResourceStrings.Lookup(29620);
  protected override HelpOption[] Options => new[]
  {
    new HelpOption(ResourceStrings.Lookup(29851), ResourceStrings.Lookup(29837) + KindTable.Map.JoinedValues)
  };

  public override string FormatItem(SettingBase setting)
  {
    return KindTable.Map[setting.Phase].ToLower();
  }

  public override void ApplyTo(SettingBase setting, string value)
  {
    setting.Phase = KindTable.Map[value];
  }
}
