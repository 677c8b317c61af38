internal sealed class PatternOption : WidthSettingBase
{
  protected override CommandGroup2 Owner => new NestedSetting();

  public override string Name => ResourceStrings.Lookup(29505);
  protected override string Description => ResourceStrings.Lookup(29585);
  protected override HelpOption[] Options => new[]
  {
    new HelpOption(ResourceStrings.Lookup(29695), ResourceStrings.Lookup(29685))
  };

  protected override string FormatItem(ConfigEntry entry)
  {
    return entry.Pattern;
  }

  public override string ResolveValue(SettingBase setting)
  {
    return string.Format(ResourceStrings.Lookup(29757), new HostInfo(FormatItem(setting)).Display);
  }

  protected override void ApplyTo(ConfigEntry entry, string value)
  {
    entry.Pattern = value
      .Replace(ResourceStrings.Lookup(29751), ResourceStrings.Lookup(29790))
      .Replace(ResourceStrings.Lookup(29785), ResourceStrings.Lookup(29780))
      .Replace(ResourceStrings.Lookup(29842), ResourceStrings.Lookup(29999));
  }
}
