/// <summary>
/// Display names of the EndpointMode options
/// </summary>
internal sealed class MuNameMap : StringValueMap<EndpointMode>
{
    /// <summary>
    /// Returns the single shared map. The first read builds it, and every later read reuses it.
    /// </summary>
    public static MuNameMap Instance
    {
        get
        {
            return instance.Value;
        }
    }

    /// <summary>
    /// Only Manual and Automatic get names. EndpointMode.Unknown and a null string go to the base
    /// constructor. EndpointSettings uses this map for its mode name.
    /// </summary>
    private MuNameMap() : base(new System.Collections.Generic.Dictionary<EndpointMode, string>
    {
        {
            EndpointMode.Manual, ResourceStrings.Lookup(63553)
        },
        {
            EndpointMode.Automatic, ResourceStrings.Lookup(63660)
        }
    }, EndpointMode.Unknown, (string)null)
    {
    }

    /// <summary>
    /// The factory runs at most once, even under concurrent first reads.
    /// </summary>
    private static readonly System.Lazy<MuNameMap> instance = new System.Lazy<MuNameMap>(() =>
    {
        return new MuNameMap();
    });
}
