/// <summary>
/// Settings of the mail retrieval protection on port 110
/// </summary>
internal sealed class StatusReport : SettingBase
{
    /// <summary>
    /// Saved as an integer, and cast back on load, so numbers outside the named values are kept
    /// unchanged.
    /// </summary>
    public ReportStatus Status;

    public override int Kind
        => 7;

    public override ushort[] Ports
    {
        get { return new ushort[] { 110 }; }
    }

    protected override void Serialize(System.Collections.Generic.Dictionary<string, object> json)
    {
        json.Add(StatusKey, (int)this.Status);
    }

    protected override void Deserialize(Newtonsoft.Json.Linq.JObject obj)
    {
        // Clears AllAddresses on every load, before reading the status.
        this.AllAddresses = false;
        this.Status = (ReportStatus)((int)obj[StatusKey]);
    }

    protected string StatusName()
    {
        // Display names come from StatusNameMap, not CodeNameMap.
        return StatusNameMap.Instance[this.Status];
    }

    private static readonly string StatusKey = ResourceStrings.Lookup(61606);
}
