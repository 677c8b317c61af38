/// <summary>
/// Kind labels of the SmtpLevel options
/// </summary>
internal sealed class KindLabelMap : StringValueMap<SmtpLevel>
{
    /// <summary>
    /// Returns the single shared map. The first read builds it through the lazy field below, and
    /// every later read gets that same object.
    /// </summary>
    public static KindLabelMap Instance
    {
        get
        {
            return instance.Value;
        }
    }

    /// <summary>
    /// The constructor is private, so Instance is the only way to get a map. It pairs each of the
    /// nine named SmtpLevel values with a resource string. It also hands SmtpLevel.Unknown and a
    /// null string to the base constructor. The same enum has a second string set in LevelLabelMap.
    /// </summary>
    private KindLabelMap() : base(new System.Collections.Generic.Dictionary<SmtpLevel, string>
    {
        {
            SmtpLevel.First, ResourceStrings.Lookup(64331)
        },
        {
            SmtpLevel.Second, ResourceStrings.Lookup(64428)
        },
        {
            SmtpLevel.Third, ResourceStrings.Lookup(64426)
        },
        {
            SmtpLevel.Fourth, ResourceStrings.Lookup(64408)
        },
        {
            SmtpLevel.Fifth, ResourceStrings.Lookup(64507)
        },
        {
            SmtpLevel.Sixth, ResourceStrings.Lookup(64498)
        },
        {
            SmtpLevel.Seventh, ResourceStrings.Lookup(64479)
        },
        {
            SmtpLevel.Eighth, ResourceStrings.Lookup(64452)
        },
        {
            SmtpLevel.Ninth, ResourceStrings.Lookup(64557)
        }
    }, SmtpLevel.Unknown, (string)null)
    {
    }

    /// <summary>
    /// The factory runs at most once, even when several threads make the first read at the same
    /// time.
    /// </summary>
    private static readonly System.Lazy<KindLabelMap> instance = new System.Lazy<KindLabelMap>(() =>
    {
        return new KindLabelMap();
    });
}
