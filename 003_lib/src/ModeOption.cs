internal sealed class ModeOption : SettingCommandBase
{
  public override string Name => ResourceStrings.Lookup(28294);
  protected override string Description => ResourceStrings.Lookup(28414);
  protected override HelpOption[] Options => CreateOptions(ResourceStrings.Lookup(28387), true, null);

  public override string FormatItem(SettingBase setting)
  {
    return BooleanSelector.Instance[setting.Monitored];
  }

  public override void ApplyTo(SettingBase setting, string value)
  {
    setting.Monitored = BooleanSelector.Instance[value];
  }
}
