/// <summary>
/// The name under which the SMTP traffic collectors derive from ProviderSession: Collector is its
/// packet source and Title its name; its records (the text of each packet to the watched ports)
/// that start with a known prefix raise the alerts (ProviderSession).
/// </summary>
internal abstract class TrackerCollector : ProviderSession
{
    protected TrackerCollector(TrackerSettings settings) : base(settings)
    {
    }

    protected Provider Collector
    {
        get { return Source; }
        set { Source = value; }
    }

    protected abstract string Title { get; }

    protected override string DisplayName => Title;
}
