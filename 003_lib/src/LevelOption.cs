internal sealed class LevelOption : SettingCommandBase
{
  public override string Name => ResourceStrings.Lookup(28514);
  protected override string Description => ResourceStrings.Lookup(28563);
  protected override HelpOption[] Options => new[]
  {
    new HelpOption(ResourceStrings.Lookup(28656), ResourceStrings.Lookup(28655) + LevelTable.Map.JoinedValues)
  };

  public override string FormatItem(SettingBase setting)
  {
    return LevelTable.Map[setting.Level].ToLower();
  }

  public override void ApplyTo(SettingBase setting, string value)
  {
    setting.Level = LevelTable.Map[value];
  }
}
