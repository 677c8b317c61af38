/// <summary>
/// On/off setting bound to settings.DebugMode; text is converted both ways through BooleanSelector,
/// so the accepted words come from there.
/// </summary>
internal sealed class TimeZoneSetting : GuardSettingBase
{
	public override string Name
	{
		get
		{
			return ResourceStrings.Lookup(19590);
		}
	}
	protected override string Description
	{
		get
		{
			return ResourceStrings.Lookup(19666);
		}
	}
	protected override HelpOption[] Options
	{
		get
		{
			return this.CreateOptions(ResourceStrings.Lookup(19758), true, null);
		}
	}
	protected override string GetValue(GuardSettings settings)
	{
		return BooleanSelector.Instance[settings.DebugMode];
	}
	protected override void SetValue(GuardSettings settings, string value)
	{
		settings.DebugMode = BooleanSelector.Instance[value];
	}
}
