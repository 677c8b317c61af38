/// <summary>
/// On/off setting bound to settings.ShowWarnings; text is converted both ways through
/// BooleanSelector, so the accepted words come from there.
/// </summary>
internal sealed class LanguageSetting : GuardSettingBase
{
	public override string Name
	{
		get
		{
			return ResourceStrings.Lookup(19372);
		}
	}
	protected override string Description
	{
		get
		{
			return ResourceStrings.Lookup(19410);
		}
	}
	protected override HelpOption[] Options
	{
		get
		{
			return this.CreateOptions(ResourceStrings.Lookup(19546), true, null);
		}
	}
	protected override string GetValue(GuardSettings settings)
	{
		return BooleanSelector.Instance[settings.ShowWarnings];
	}
	protected override void SetValue(GuardSettings settings, string value)
	{
		settings.ShowWarnings = BooleanSelector.Instance[value];
	}
}
