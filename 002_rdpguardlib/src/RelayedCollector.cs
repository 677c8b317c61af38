/// <summary>
/// Raises Updated with the sender's address for every captured packet whose header reads as a
/// request.
/// </summary>
internal abstract class RelayedCollector : CollectorFactory
{
	protected Provider Collector;

	internal RelayedCollector(ServiceSettings a) : base(a)
	{
	}

	protected override void Activate()
	{
		// When disabled, no handler is attached and the collector never starts.
		if ((Host as ServiceSettings).Enabled)
		{
			Collector.DataReceived += OnPacket;
			Collector.Start2();
		}
	}

	private void OnPacket(object a, DataEventArgs b)
	{
		if (new PacketHeader(b.Data).IsRequest)
		{
			RaiseAddress(Updated, b.Kind, "", "", null);
		}
	}
}
