using System.Linq;

internal sealed class FilterOption : SettingCommandBase
{
  public override string Name => ResourceStrings.Lookup(29928);
  protected override string Description => ResourceStrings.Lookup(29907);
  protected override HelpOption[] Options => new[]
  {
    new HelpOption(ResourceStrings.Lookup(29959), ResourceStrings.Lookup(30073))
  };

  public override string FormatItem(SettingBase setting)
  {
    if (!setting.AllowAll)
    {
      return string.Join(ResourceStrings.Lookup(30023), setting.Ranges);
    }

    return ResourceStrings.Lookup(30832);
  }

  public override void ApplyTo(SettingBase setting, string value)
  {
    if (value == ResourceStrings.Lookup(30831))
    {
      setting.AllowAll = true;
      setting.Ranges = new IpRange[0];
      return;
    }

    setting.AllowAll = false;
    setting.Ranges = StringExtensions.SplitOnComma(value).Select(IpRange.Parse).ToArray();
  }
}
