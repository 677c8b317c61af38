/// <summary>
/// Display names of the SmtpLevel options
/// </summary>
internal sealed class LevelLabelMap : StringValueMap<SmtpLevel>
{
    /// <summary>
    /// Returns the single shared map. The first read builds it through the lazy field below, and
    /// every later read reuses it.
    /// </summary>
    public static LevelLabelMap Instance
    {
        get
        {
            return instance.Value;
        }
    }

    /// <summary>
    /// The constructor is private, so Instance is the only way to get a map. It pairs each of the
    /// nine named SmtpLevel values with a resource string. It also hands SmtpLevel.Unknown and a
    /// null string to the base constructor. SmtpSettings.KindName reads its level names from this
    /// map.
    /// </summary>
    private LevelLabelMap() : base(new System.Collections.Generic.Dictionary<SmtpLevel, string>
    {
        {
            SmtpLevel.First, ResourceStrings.Lookup(8047)
        },
        {
            SmtpLevel.Second, ResourceStrings.Lookup(8028)
        },
        {
            SmtpLevel.Third, ResourceStrings.Lookup(8018)
        },
        {
            SmtpLevel.Fourth, ResourceStrings.Lookup(8006)
        },
        {
            SmtpLevel.Fifth, ResourceStrings.Lookup(61313)
        },
        {
            SmtpLevel.Sixth, ResourceStrings.Lookup(64080)
        },
        {
            SmtpLevel.Seventh, ResourceStrings.Lookup(64156)
        },
        {
            SmtpLevel.Eighth, ResourceStrings.Lookup(64360)
        },
        {
            SmtpLevel.Ninth, ResourceStrings.Lookup(64348)
        }
    }, SmtpLevel.Unknown, (string)null)
    {
    }

    /// <summary>
    /// The factory runs at most once, even when several threads make the first read at the same
    /// time.
    /// </summary>
    private static readonly System.Lazy<LevelLabelMap> instance = new System.Lazy<LevelLabelMap>(() =>
    {
        return new LevelLabelMap();
    });
}
