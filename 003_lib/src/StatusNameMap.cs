/// <summary>
/// Display names of the ReportStatus options
/// </summary>
internal sealed class StatusNameMap : StringValueMap<ReportStatus>
{
    /// <summary>
    /// Returns the single shared map. The first read builds it through the lazy field below, and
    /// every later read reuses it.
    /// </summary>
    public static StatusNameMap Instance
    {
        get
        {
            return instance.Value;
        }
    }

    /// <summary>
    /// The constructor is private, so Instance is the only way to get a map. It pairs the seven
    /// named ReportStatus values with display strings. It also hands ReportStatus.Unknown and a
    /// null string to the base constructor. CodeNameMap holds a second string set for the same
    /// enum.
    /// </summary>
    private StatusNameMap() : base(new System.Collections.Generic.Dictionary<ReportStatus, string>
    {
        {
            ReportStatus.First, ResourceStrings.Lookup(7252)
        },
        {
            ReportStatus.Second, ResourceStrings.Lookup(7242)
        },
        {
            ReportStatus.Third, ResourceStrings.Lookup(7352)
        },
        {
            ReportStatus.Fourth, ResourceStrings.Lookup(7340)
        },
        {
            ReportStatus.Fifth, ResourceStrings.Lookup(7303)
        },
        {
            ReportStatus.Sixth, ResourceStrings.Lookup(7410)
        },
        {
            ReportStatus.Seventh, ResourceStrings.Lookup(7391)
        }
    }, ReportStatus.Unknown, (string)null)
    {
    }

    /// <summary>
    /// The factory runs at most once, even under concurrent first reads.
    /// </summary>
    private static readonly System.Lazy<StatusNameMap> instance = new System.Lazy<StatusNameMap>(() =>
    {
        return new StatusNameMap();
    });
}
