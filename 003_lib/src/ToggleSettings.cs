/// <summary>
/// Settings with an enabled and a required flag
/// </summary>
internal sealed class ToggleSettings : SettingBase
{
    /// <summary>
    /// Both flags start false and are written as booleans by Serialize.
    /// </summary>
    public bool IsEnabled;

    public bool IsRequired;

    public override int Kind
        => 1;

    protected override void Serialize(System.Collections.Generic.Dictionary<string, object> json)
    {
        json.Add(ResourceStrings.Lookup(7712), this.IsEnabled);
        json.Add(ResourceStrings.Lookup(7697), this.IsRequired);
    }

    /// <summary>
    /// Each key is read only when present. A missing key leaves its flag unchanged, which is false
    /// for a new instance, but a present non-boolean token makes its cast throw.
    /// </summary>
    protected override void Deserialize(Newtonsoft.Json.Linq.JObject obj)
    {
        Newtonsoft.Json.Linq.JToken enabledToken;
        if (obj.TryGetValue(ResourceStrings.Lookup(7746), out enabledToken))
        {
            this.IsEnabled = (bool)enabledToken;
        }

        Newtonsoft.Json.Linq.JToken requiredToken;
        if (obj.TryGetValue(ResourceStrings.Lookup(7870), out requiredToken))
        {
            this.IsRequired = (bool)requiredToken;
        }
    }

    /// <summary>
    /// Returns the same looked-up string for every instance.
    /// </summary>
    protected string Label()
    {
        return ResourceStrings.Lookup(7859);
    }

    /// <summary>
    /// Appends the enabled flag, then the required flag, each through its own format string.
    /// </summary>
    protected void AppendDetails(System.Text.StringBuilder builder)
    {
        builder.Append(string.Format(ResourceStrings.Lookup(7855), (object)this.IsEnabled));
        builder.Append(string.Format(ResourceStrings.Lookup(7944), (object)this.IsRequired));
    }
}
