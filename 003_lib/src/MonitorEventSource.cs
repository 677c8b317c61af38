using System;

/// <summary>
/// Waits for the secondary list. Subscribing also requests it, and Prepare attaches to change
/// notifications.
/// </summary>
internal sealed class MonitorEventSource : EventWaiter<DataBundle>
{
	protected override void Subscribe(EventHandler<DataBundle> handler)
	{
		// The handler is attached before the request is sent, so a reply that arrives straight
		// away is not missed.
		EventHub.SecondaryListReceived += handler;
		EventHub.RequestSecondaryList();
	}
	protected override void Unsubscribe(EventHandler<DataBundle> handler)
	{
		EventHub.SecondaryListReceived -= handler;
	}
	protected override void Prepare(EventHandler<DataBundle> handler)
	{
		EventHub.SecondaryListChanged += handler;
	}
	protected override void Release(EventHandler<DataBundle> handler)
	{
		EventHub.SecondaryListChanged -= handler;
	}
}
