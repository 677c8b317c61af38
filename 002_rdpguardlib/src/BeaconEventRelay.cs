/// <summary>
/// Forwards the shared CommandWatcher's detected, received and sent payloads as this session's
/// Updated, MessageReceived and MessageSent events.
/// </summary>
internal sealed class BeaconEventRelay : SipSessionBase
{
	protected override string DisplayName => StringTable.Get(3974);

	internal BeaconEventRelay(TrackerSettings a) : base(a)
	{
	}

	private CommandWatcher Watcher
	{
		get
		{
			return (CommandWatcher)WorkerBase.GetShared(typeof(CommandWatcher), base.Host);
		}
	}

	protected override void Activate()
	{
		// Handlers are attached before Start so no payload raised at start-up is lost.
		Watcher.Detected += OnDetected;
		Watcher.Received += OnReceived;
		Watcher.Sent += OnSent;
		Watcher.Start();
	}

	private void OnDetected(object a, PayloadEnvelope b)
	{
		Dispatch(Updated, b);
	}

	private void OnReceived(object a, PayloadEnvelope b)
	{
		Dispatch(MessageReceived, b);
	}

	private void OnSent(object a, PayloadEnvelope b)
	{
		Dispatch(MessageSent, b);
	}
}
