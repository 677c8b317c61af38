/// <summary>
/// Relay collector that reads through a CaptureTask.
/// </summary>
internal sealed class SecondaryRelayCollector : RelayedCollector
{
	protected override string DisplayName => StringTable.Get(3565);

	internal SecondaryRelayCollector(ServiceSettings a) : base(a)
	{
		Collector = new CaptureTask(a, false);
	}
}
