/// <summary>
/// Settings of an endpoint with its mode, host and active flag
/// </summary>
internal sealed class EndpointSettings : SettingBase
{
    /// <summary>
    /// Fixed kind number for this settings type.
    /// </summary>
    public override int Kind
        => 8;

    /// <summary>
    /// The mode is written as its integer value, and Deserialize casts it back the same way. The
    /// three keys here must match the ones Deserialize reads.
    /// </summary>
    protected override void Serialize(System.Collections.Generic.Dictionary<string, object> json)
    {
        json.Add(TransportKey, (int)this.Transport);
        json.Add(ActiveKey, this.IsActive);
        json.Add(HostKey, this.Host);
    }

    /// <summary>
    /// Marks State as Loaded before reading the fields. A missing transport or active key makes its
    /// cast throw. A missing host just leaves Host null.
    /// </summary>
    protected override void Deserialize(Newtonsoft.Json.Linq.JObject obj)
    {
        this.State = ConfigState.Loaded;
        this.Transport = (EndpointMode)((int)obj[TransportKey]);
        this.IsActive = (bool)obj[ActiveKey];
        this.Host = (string)obj[HostKey];
    }

    /// <summary>
    /// Always appends the mode name from MuNameMap and stops there for Automatic or any mode other
    /// than Manual. Manual then adds the active flag, the host only when inactive, and the address
    /// scope. The joined address list is added only when AllAddresses is false.
    /// </summary>
    protected void AppendDescription(System.Text.StringBuilder builder)
    {
        builder.Append(string.Concat(ResourceStrings.Lookup(7158), MuNameMap.Instance[this.Transport], ResourceStrings.Lookup(7137)));

        if (this.Transport == EndpointMode.Automatic)
        {
            return;
        }

        if (this.Transport == EndpointMode.Manual)
        {
            builder.Append(string.Format(ResourceStrings.Lookup(7128), (object)this.IsActive));

            if (!this.IsActive)
            {
                builder.Append(string.Concat(ResourceStrings.Lookup(7224), this.Host, ResourceStrings.Lookup(7137)));
            }

            builder.Append(string.Format(ResourceStrings.Lookup(7213), (object)this.AllAddresses));

            if (!this.AllAddresses)
            {
                builder.Append(string.Concat(ResourceStrings.Lookup(7186), string.Join(ResourceStrings.Lookup(7177), this.Addresses), ResourceStrings.Lookup(7137)));
            }
        }
    }

    /// <summary>
    /// Stays null until Deserialize or a caller sets it.
    /// </summary>
    public string Host;

    /// <summary>
    /// A new instance is Automatic and active until Deserialize overwrites both.
    /// </summary>
    public EndpointMode Transport = EndpointMode.Automatic;

    public bool IsActive = true;

    /// <summary>
    /// These JSON key names are looked up once, when the class is first used.
    /// </summary>
    private static readonly string TransportKey = ResourceStrings.Lookup(7172);

    private static readonly string ActiveKey = ResourceStrings.Lookup(7169);

    private static readonly string HostKey = ResourceStrings.Lookup(7276);
}
