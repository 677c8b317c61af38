using System.Collections.Generic;
using System.Linq;

internal sealed class RegionSetting : MappedSettingBase {
    protected override ResultParser Store => new RegionResultParser();

    protected override int Width => 3;

    protected override Dictionary<string, string> NameMap =>
        RegionTitles.Map.AllKeys.ToDictionary(region => RegionKeys.Map[region].ToLower(), region => RegionTitles.Map[region]);

    public override string ReadValue(Entry entry) {
        return RegionTitles.Map[((RegionEntry)entry).Region];
    }

    public override void WriteValue(Entry entry, string value) {
        ((RegionEntry)entry).Region = RegionKeys.Map[value];
    }
}
