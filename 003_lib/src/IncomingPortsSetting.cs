/// <summary>
/// Port setting stored in settings.LocalPorts; every mode is accepted and the default is
/// SelectedOnly.
/// </summary>
internal sealed class IncomingPortsSetting : PortsSettingBase
{
	public override string Name
	{
		get
		{
			return ResourceStrings.Lookup(18773);
		}
	}
	protected override string Description
	{
		get
		{
			return ResourceStrings.Lookup(18838);
		}
	}
	protected override PortSet GetPorts(GuardSettings settings)
	{
		return settings.LocalPorts;
	}
	protected override void SetPorts(GuardSettings settings, PortSet ports)
	{
		settings.LocalPorts = ports;
	}
}
