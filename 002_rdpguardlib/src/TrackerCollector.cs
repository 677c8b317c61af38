/// <summary>
/// The name under which the SMTP traffic collectors derive from ProviderSession: Collector is its
/// packet source and Title its name; the source's records with a known reply raise the alerts.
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
