internal sealed class PriorityOption : NumericSettingBase
{
  public override string Name => ResourceStrings.Lookup(31666);
  protected override string Description => ResourceStrings.Lookup(17455);
  protected override HelpOption[] Options => CreateOptions(ResourceStrings.Lookup(17511), true, ResourceStrings.Lookup(17570));

  protected override string FormatItem(ToggleSettings settings)
  {
    return BooleanSelector.Instance[settings.IsEnabled];
  }

  protected override void ApplyTo(ToggleSettings settings, string value)
  {
    settings.IsEnabled = BooleanSelector.Instance[value];
  }
}
