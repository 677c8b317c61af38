/// <summary>
/// On/off setting bound to settings.Logging; text is converted both ways through BooleanSelector,
/// so the accepted words come from there.
/// </summary>
internal sealed class ThemeSetting : GuardSettingBase
{
	public override string Name
	{
		get
		{
			return ResourceStrings.Lookup(19262);
		}
	}
	protected override string Description
	{
		get
		{
			return ResourceStrings.Lookup(19221);
		}
	}
	protected override HelpOption[] Options
	{
		get
		{
			return this.CreateOptions(ResourceStrings.Lookup(19297), true, null);
		}
	}
	protected override string GetValue(GuardSettings settings)
	{
		return BooleanSelector.Instance[settings.Logging];
	}
	protected override void SetValue(GuardSettings settings, string value)
	{
		settings.Logging = BooleanSelector.Instance[value];
	}
}
