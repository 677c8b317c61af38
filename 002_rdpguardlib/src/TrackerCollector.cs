/// <summary>
/// A traffic monitor built from a packet source (Collector): it starts the source and passes on the
/// alerts the source reports.
/// </summary>
internal abstract class TrackerCollector : SipSessionBase
{
    protected Provider Collector;

    protected TrackerCollector(TrackerSettings settings) : base(settings)
    {
    }

    protected abstract string Title { get; }

    protected override string DisplayName => Title;

    protected override void Activate()
    {
        Collector.Updated = (sender, e) => Dispatch(Updated, e);
        Collector.Removed = (sender, e) => Dispatch(Removed, e);
        Collector.Start2();
    }
}
