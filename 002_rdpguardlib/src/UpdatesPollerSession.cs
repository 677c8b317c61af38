using System;

internal sealed class UpdatesPollerSession : SipSessionBase
{
    internal UpdatesPollerSession(TrackerSettings settings) : base(settings)
    {
    }

    private UpdatesPoller Poller
    {
        get
        {
            return (UpdatesPoller)WorkerBase.Create(typeof(UpdatesPoller), Host);
        }
    }

    protected override string LookupKey
    {
        get
        {
            return StringTable.Get(4009);
        }
    }

    protected override void Start()
    {
        // Attached before Start2 so payloads the poller raises as soon as it starts still reach
        // OnPayload.
        Poller.Updated = new EventHandler<PayloadEnvelope>(OnPayload);
        ((StartableBase)Poller).Start2();
    }

    /// <summary>
    /// Payloads pass to listeners unchanged.
    /// </summary>
    private void OnPayload(object sender, PayloadEnvelope envelope)
    {
        Dispatch(Updated, envelope);
    }
}
