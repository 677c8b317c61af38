using System.Text;
using _ = StringTable;

internal sealed class StringSetting : SettingsBase {

    private static readonly string b = _.Get(16747);

    public string Value = string.Empty;

    public override int TypeIndex => 12;

    protected override void WriteFields(System.Collections.Generic.Dictionary<string, object> a)
        => a.Add(b, this.Value);

    protected override void ReadFields(Newtonsoft.Json.Linq.JObject a)
        => this.Value = a.TryGetValue(b, out var x)
            && (string)x is string y
                ? y
                : string.Empty;

    protected override void AppendHeader(StringBuilder a) {}

    protected override void AppendDetails(StringBuilder a) {}

    protected override void AppendExtra(StringBuilder a) {
        // An empty value adds nothing to the summary.
        if(this.Value.Length > 0)
            a.Append(_.Get(28322) + this.Value.Replace(_.Get(28375), _.Get(16710)) + _.Get(16744));
    }
}
