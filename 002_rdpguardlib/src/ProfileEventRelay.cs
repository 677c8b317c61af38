/// <summary>
/// Relays the shared EventLogMonitor2's detected and sent payloads as Updated and MessageSent.
/// </summary>
internal sealed class ProfileEventRelay : SipSessionBase
{
	protected override string DisplayName => StringTable.Get(4028);

	internal ProfileEventRelay(TrackerSettings a) : base(a)
	{
	}

	private EventLogMonitor2 Monitor
	{
		get
		{
			return (EventLogMonitor2)WorkerBase.GetShared(typeof(EventLogMonitor2), base.Host);
		}
	}

	protected override void Activate()
	{
		// Subscribe before Start so early payloads reach the handlers.
		Monitor.Detected += OnDetected;
		Monitor.Sent += OnSent;
		Monitor.Start();
	}

	private void OnDetected(object a, PayloadEnvelope b)
	{
		Dispatch(Updated, b);
	}

	private void OnSent(object a, PayloadEnvelope b)
	{
		Dispatch(MessageSent, b);
	}
}
