/// <summary>
/// On/off setting bound to settings.AutoBlock; text is converted both ways through BooleanSelector,
/// so the accepted words come from there.
/// </summary>
internal sealed class SortOrderSetting : GuardSettingBase
{
	public override string Name
	{
		get
		{
			return ResourceStrings.Lookup(19199);
		}
	}
	protected override string Description
	{
		get
		{
			return ResourceStrings.Lookup(19167);
		}
	}
	protected override HelpOption[] Options
	{
		get
		{
			return this.CreateOptions(ResourceStrings.Lookup(19250), true, null);
		}
	}
	protected override string GetValue(GuardSettings settings)
	{
		return BooleanSelector.Instance[settings.AutoBlock];
	}
	protected override void SetValue(GuardSettings settings, string value)
	{
		settings.AutoBlock = BooleanSelector.Instance[value];
	}
}
