internal sealed class TagsOption : SettingCommandBase
{
  public override string Name => ResourceStrings.Lookup(28679);
  protected override string Description => ResourceStrings.Lookup(28796);
  protected override HelpOption[] Options => new[]
  {
    new HelpOption(Name, ResourceStrings.Lookup(28774))
  };

  public override string FormatItem(SettingBase setting)
  {
    return string.Join(ResourceStrings.Lookup(28856), setting.Tags);
  }

  public override void ApplyTo(SettingBase setting, string value)
  {
    setting.Tags = StringExtensions.SplitOnComma(value);
  }
}
