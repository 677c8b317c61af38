/// <summary>
/// Settings of the remote desktop protection on its configured port
/// </summary>
internal sealed class SessionOptions : SettingBase
{
    /// <summary>
    /// Nullable, so an unset value falls back to the Windows-version default in IsEnabled. Once
    /// assigned, that default no longer applies.
    /// </summary>
    private bool? isEnabled;

    public override int Kind
        => 0;

    public override ushort[] Ports
    {
        // Builds a new one-element array on each read, holding whatever port PortSettings reports.
        get { return new ushort[] { PortSettings.Port }; }
    }

    public bool IsEnabled
    {
        get
        {
            // With no stored value, this is on before Windows 8 and off on Windows 8 or later.
            return this.isEnabled.GetValueOrDefault(!WindowsVersion.IsWindows8OrLater);
        }
        set
        {
            this.isEnabled = value;
        }
    }

    /// <summary>
    /// Writes the effective IsEnabled. An unset flag is therefore stored as its version default and
    /// read back later as an explicit value.
    /// </summary>
    protected override void Serialize(System.Collections.Generic.Dictionary<string, object> json)
    {
        json.Add(EnabledKey, this.IsEnabled);
        json.Add(NoteKey, this.Note);
    }

    /// <summary>
    /// A missing enabled key makes the cast throw. A missing or null note becomes empty, so
    /// BuildSummary can safely read Note.Length.
    /// </summary>
    protected override void Deserialize(Newtonsoft.Json.Linq.JObject obj)
    {
        this.IsEnabled = (bool)obj[EnabledKey];
        this.Note = (string)obj[NoteKey] ?? string.Empty;
    }

    /// <summary>
    /// Returns null when Monitored is false. Otherwise it starts with the monitored flag and adds
    /// the note, with one substring replaced, only when the note is non-empty. It then adds the
    /// enabled flag and appends the address list only when enabled.
    /// </summary>
    public string BuildSummary()
    {
        if (!this.Monitored)
        {
            return null;
        }

        System.Text.StringBuilder builder = new System.Text.StringBuilder(string.Format(ResourceStrings.Lookup(7293), (object)this.Monitored));

        if (this.Note.Length > 0)
        {
            builder.Append(ResourceStrings.Lookup(7279) + this.Note.Replace(ResourceStrings.Lookup(7260), ResourceStrings.Lookup(7263)) + ResourceStrings.Lookup(7247));
        }

        builder.Append(string.Format(ResourceStrings.Lookup(7328), (object)this.IsEnabled));

        if (!this.IsEnabled)
        {
            return builder.ToString();
        }

        this.AppendAddressList(builder);
        return builder.ToString();
    }

    public string Note = string.Empty;

    private static readonly string EnabledKey = ResourceStrings.Lookup(7366);

    private static readonly string NoteKey = ResourceStrings.Lookup(7480);
}
