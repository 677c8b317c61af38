/*
 * Holds the settings for one provider type (TypeIndex 7, default port 110). It saves Kind5 as an
 * integer under "SourceType", reads it back the same way, and uses it to look up the title.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

internal sealed class ProviderState : SettingsBase
{
    private static readonly string SourceTypeKey = "SourceType";

    public LayoutMode Kind5;
    public override int TypeIndex => 7;
    public override ushort[] DefaultPorts => new ushort [] { 110 };
    protected override void WriteFields(Dictionary<string, object> values) { values.Add(SourceTypeKey, (int)this.Kind5); }

    protected override void ReadFields(JObject json)
    {
        // Loading saved settings always turns off default hosts.
        UseDefaultHosts = false;
        // The stored integer is cast straight to LayoutMode, and the value is not checked.
        this.Kind5 = (LayoutMode)((int)json[SourceTypeKey]);
    }

    protected override string GetTitle() { return StateLabels.Instance[this.Kind5]; }
}
