internal sealed class StateOption : NumericSettingBase
{
  public override string Name => ResourceStrings.Lookup(29282);
  protected override string Description => ResourceStrings.Lookup(29353);
  protected override HelpOption[] Options => CreateOptions(ResourceStrings.Lookup(29740), true, null);

  protected override string FormatItem(ToggleSettings settings)
  {
    return BooleanSelector.Instance[settings.IsRequired];
  }

  protected override void ApplyTo(ToggleSettings settings, string value)
  {
    settings.IsRequired = BooleanSelector.Instance[value];
  }
}
