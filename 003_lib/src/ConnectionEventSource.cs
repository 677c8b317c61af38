using System;

/// <summary>
/// Waits for the primary list. Subscribing also requests it, and Prepare attaches to change
/// notifications.
/// </summary>
internal sealed class ConnectionEventSource : EventWaiter<DataBundle>
{
	protected override void Subscribe(EventHandler<DataBundle> handler)
	{
		// The handler is attached before the request is sent, so a reply that arrives straight
		// away is not missed.
		EventHub.PrimaryListReceived += handler;
		EventHub.RequestPrimaryList();
	}
	protected override void Unsubscribe(EventHandler<DataBundle> handler)
	{
		EventHub.PrimaryListReceived -= handler;
	}
	protected override void Prepare(EventHandler<DataBundle> handler)
	{
		EventHub.PrimaryListChanged += handler;
	}
	protected override void Release(EventHandler<DataBundle> handler)
	{
		EventHub.PrimaryListChanged -= handler;
	}
}
