/// <summary>
/// Relay collector that reads through a DeviceScanTask.
/// </summary>
internal sealed class PrimaryRelayCollector : RelayedCollector
{
	protected override string DisplayName => StringTable.Get(3060);

	internal PrimaryRelayCollector(ServiceSettings a) : base(a)
	{
		Collector = new DeviceScanTask(a, false);
	}
}
