using rdpguard.lib;

/// <summary>
/// Port setting stored in settings.ExcludedPorts; only all ports or all-except-selected are
/// accepted, and plain input defaults to except-selected.
/// </summary>
internal sealed class ExcludedPortsSetting : PortsSettingBase
{
	protected override bool AllowsSelectedPorts
	{
		get
		{
			return false;
		}
	}
	protected override PortsMode DefaultPortsMode
	{
		get
		{
			return PortsMode.AllExceptSelected;
		}
	}
	public override string Name
	{
		get
		{
			return ResourceStrings.Lookup(18948);
		}
	}
	protected override string Description
	{
		get
		{
			return ResourceStrings.Lookup(19045);
		}
	}
	protected override PortSet GetPorts(GuardSettings settings)
	{
		return settings.ExcludedPorts;
	}
	protected override void SetPorts(GuardSettings settings, PortSet ports)
	{
		settings.ExcludedPorts = ports;
	}
}
