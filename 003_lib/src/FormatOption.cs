internal sealed class FormatOption : SettingCommandBase
{
  public override string Name => ResourceStrings.Lookup(28962);
  protected override string Description => ResourceStrings.Lookup(28952);
  protected override HelpOption[] Options => new[]
  {
    new HelpOption(Name, ResourceStrings.Lookup(28932))
  };

  public override string FormatItem(SettingBase setting)
  {
    return UShortCodec.Join(setting.Codes);
  }

  public override void ApplyTo(SettingBase setting, string value)
  {
    setting.Codes = UShortCodec.Parse(value, null);
  }
}
