/// <summary>
/// Port setting stored in settings.RemotePorts; only all ports or selected ports are accepted, and
/// the except-selected form is refused.
/// </summary>
internal sealed class OutgoingPortsSetting : PortsSettingBase
{
	protected override bool AllowsExceptSelectedPorts
	{
		get
		{
			return false;
		}
	}
	public override string Name
	{
		get
		{
			return ResourceStrings.Lookup(18921);
		}
	}
	protected override string Description
	{
		get
		{
			return ResourceStrings.Lookup(18889);
		}
	}
	protected override PortSet GetPorts(GuardSettings settings)
	{
		return settings.RemotePorts;
	}
	protected override void SetPorts(GuardSettings settings, PortSet ports)
	{
		settings.RemotePorts = ports;
	}
}
