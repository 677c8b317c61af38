using System.Collections.Generic;
using System.Linq;

internal sealed class KindSetting : MappedSettingBase {
    protected override ResultParser Store => new KindResultParser();

    protected override int Width => 7;

    protected override Dictionary<string, string> NameMap =>
        KindTitles.Map.AllKeys.ToDictionary(kind => KindKeys.Map[kind].ToLower(), kind => KindTitles.Map[kind]);

    public override string ReadValue(Entry entry) {
        return KindTitles.Map[((KindEntry)entry).Kind];
    }

    public override void WriteValue(Entry entry, string value) {
        ((KindEntry)entry).Kind = KindKeys.Map[value];
    }
}
