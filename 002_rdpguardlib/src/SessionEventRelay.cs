/// <summary>
/// Maps the shared source's events onto session events: Connected to Updated, Failed to Started,
/// Warned to Stopped.
/// </summary>
internal sealed class SessionEventRelay : SipSessionBase
{
	protected override string DisplayName => StringTable.Get(4086);

	internal SessionEventRelay(TrackerSettings a) : base(a)
	{
	}

	private EventSourceSix Source
	{
		get
		{
			return (EventSourceSix)WorkerBase.GetShared(typeof(EventSourceSix), base.Host);
		}
	}

	protected override void Activate()
	{
		// All three handlers are attached before Start so no early event is missed.
		Source.Connected += OnConnected;
		Source.Failed += OnFailed;
		Source.Warned += OnWarned;
		Source.Start();
	}

	private void OnConnected(object a, PayloadEnvelope b)
	{
		Dispatch(Updated, b);
	}

	private void OnFailed(object a, PayloadEnvelope b)
	{
		Dispatch(Started, b);
	}

	private void OnWarned(object a, PayloadEnvelope b)
	{
		Dispatch(Stopped, b);
	}
}
