/// <summary>
/// On/off setting bound to settings.Enabled; text is converted both ways through BooleanSelector,
/// so the accepted words come from there.
/// </summary>
internal sealed class DisplayModeSetting : GuardSettingBase
{
	public override string Name
	{
		get
		{
			return ResourceStrings.Lookup(19107);
		}
	}
	protected override string Description
	{
		get
		{
			return ResourceStrings.Lookup(19093);
		}
	}
	protected override HelpOption[] Options
	{
		get
		{
			return this.CreateOptions(ResourceStrings.Lookup(19182), true, null);
		}
	}
	protected override string GetValue(GuardSettings settings)
	{
		return BooleanSelector.Instance[settings.Enabled];
	}
	protected override void SetValue(GuardSettings settings, string value)
	{
		settings.Enabled = BooleanSelector.Instance[value];
	}
}
