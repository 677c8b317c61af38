internal sealed class LabelOption : SettingCommandBase
{
  protected override CommandGroup2 Group => new HeightGroup();
  protected override int Index => 9;
  protected override CommandGroup2 Owner => new OptionalSetting();

  public override string Name => ResourceStrings.Lookup(29792);
  protected override string Description => ResourceStrings.Lookup(29782);
  protected override HelpOption[] Options => new[]
  {
    new HelpOption(ResourceStrings.Lookup(29762), ResourceStrings.Lookup(29880))
  };

  public override string FormatItem(SettingBase setting)
  {
    return ((MessageSettings)setting).EffectiveText;
  }

  public override string ResolveValue(SettingBase setting)
  {
    return string.Format(ResourceStrings.Lookup(29857), new HostInfo(FormatItem(setting)).Display);
  }

  public override void ApplyTo(SettingBase setting, string value)
  {
    var message = (MessageSettings)setting;
    message.UseCustomText = true;
    message.CustomText = value
      .Replace(ResourceStrings.Lookup(30017), ResourceStrings.Lookup(30142))
      .Replace(ResourceStrings.Lookup(30128), ResourceStrings.Lookup(30158))
      .Replace(ResourceStrings.Lookup(30155), ResourceStrings.Lookup(30150));
    if (message.CustomText.Length == 0)
    {
      message.CustomText = null;
    }
  }
}
