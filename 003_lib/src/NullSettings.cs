/// <summary>
/// Settings without any stored values
/// </summary>
internal sealed class NullSettings : SettingBase
{
    public override int Kind
        => 11;

    protected override void Serialize(System.Collections.Generic.Dictionary<string, object> json) {}

    protected override void Deserialize(Newtonsoft.Json.Linq.JObject obj) {}
}
