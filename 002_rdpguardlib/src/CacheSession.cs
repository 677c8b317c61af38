using System;

internal sealed class CacheRelaySession : SipSessionBase
{
    internal CacheRelaySession(TrackerSettings settings) : base(settings)
    {
    }

    private NullCache Cache
    {
        get
        {
            return (NullCache)WorkerBase.Create(typeof(NullCache), Host);
        }
    }

    protected override string LookupKey
    {
        get
        {
            return StringTable.Get(3188);
        }
    }

    protected override void Start()
    {
        // Subscribed before Start2 so payloads raised during start-up are not missed.
        Cache.Updated += new EventHandler<PayloadEnvelope>(OnPayload);
        Cache.Start2();
    }

    /// <summary>
    /// Cache payloads are forwarded unchanged.
    /// </summary>
    private void OnPayload(object sender, PayloadEnvelope envelope)
    {
        Dispatch(Updated, envelope);
    }
}
