/// <summary>
/// Settings of the mail sending protection on port 25
/// </summary>
internal sealed class SmtpSettings : SettingBase
{
    /// <summary>
    /// This is separate from the inherited Kind, which is the fixed type number 5. It holds the
    /// chosen SmtpLevel and is saved as an integer.
    /// </summary>
    public SmtpLevel Kind2;

    /// <summary>
    /// Starts as a new instance, so AppendContent works even before any Deserialize.
    /// </summary>
    public FeatureFlags Content = new FeatureFlags();

    public override int Kind
        => 5;

    public override ushort[] Ports
    {
        get { return new ushort[] { 25 }; }
    }

    protected override void Serialize(System.Collections.Generic.Dictionary<string, object> json)
    {
        json.Add(KindKey, (int)this.Kind2);
        json.Add(ContentKey, this.Content);
    }

    /// <summary>
    /// Resets AllAddresses to false on every load. The level is cast from an integer, and a missing
    /// content key makes ToObject fail on the null token.
    /// </summary>
    protected override void Deserialize(Newtonsoft.Json.Linq.JObject obj)
    {
        this.AllAddresses = false;
        this.Kind2 = (SmtpLevel)((int)obj[KindKey]);
        this.Content = obj[ContentKey].ToObject<FeatureFlags>();
    }

    /// <summary>
    /// Uses LevelLabelMap, not KindLabelMap, to get the level name.
    /// </summary>
    protected string KindName()
    {
        return LevelLabelMap.Instance[this.Kind2];
    }

    protected void AppendContent(System.Text.StringBuilder builder)
    {
        builder.Append(this.Content.ToText());
    }

    private static readonly string KindKey = ResourceStrings.Lookup(8170);

    private static readonly string ContentKey = ResourceStrings.Lookup(57401);
}
