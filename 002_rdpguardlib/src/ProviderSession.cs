using System;

internal abstract class ProviderSession : SipSessionBase
{
    /// <summary>
    /// A derived class must assign this before Start runs.
    /// </summary>
    protected Provider Source;

    protected bool HasKnownPrefix(string value)
    {
        return value.StartsWith(StringTable.Get(3169))
            || value.StartsWith(StringTable.Get(3181))
            || value.StartsWith(StringTable.Get(3177));
    }

    internal ProviderSession(TrackerSettings settings) : base(settings)
    {
    }

    protected override void Start()
    {
        Source.RecordReceived += new EventHandler<StatusArgs>(OnRecordReceived);
        Source.Start2();
    }

    private void OnRecordReceived(object sender, StatusArgs args)
    {
        // Labels without a known prefix are dropped. Matching args must be RecordArgs or the cast
        // throws.
        if (HasKnownPrefix(args.Label))
        {
            RaiseAddress(Updated, ((RecordArgs)args).Kind, "", "", null);
        }
    }
}
