/// <summary>
/// Codes of the ReportStatus options
/// </summary>
internal sealed class CodeNameMap : StringValueMap<ReportStatus>
{
    /// <summary>
    /// Returns the single shared map. The first read builds it through the lazy field below, and
    /// every later read gets that same object.
    /// </summary>
    public static CodeNameMap Instance
    {
        get
        {
            return instance.Value;
        }
    }

    /// <summary>
    /// The constructor is private, so Instance is the only way to get a map. It pairs each of the
    /// seven named ReportStatus values with a looked-up resource string. It also hands
    /// ReportStatus.Unknown and a null string to the base constructor.
    /// </summary>
    private CodeNameMap() : base(new System.Collections.Generic.Dictionary<ReportStatus, string>
    {
        {
            ReportStatus.First, ResourceStrings.Lookup(7379)
        },
        {
            ReportStatus.Second, ResourceStrings.Lookup(7362)
        },
        {
            ReportStatus.Third, ResourceStrings.Lookup(57493)
        },
        {
            ReportStatus.Fourth, ResourceStrings.Lookup(61385)
        },
        {
            ReportStatus.Fifth, ResourceStrings.Lookup(61378)
        },
        {
            ReportStatus.Sixth, ResourceStrings.Lookup(61468)
        },
        {
            ReportStatus.Seventh, ResourceStrings.Lookup(61565)
        }
    }, ReportStatus.Unknown, (string)null)
    {
    }

    /// <summary>
    /// A Lazy&lt;T&gt; created with only a factory runs that factory at most once, even when
    /// several threads read it first at the same time.
    /// </summary>
    private static readonly System.Lazy<CodeNameMap> instance = new System.Lazy<CodeNameMap>(() =>
    {
        return new CodeNameMap();
    });
}
