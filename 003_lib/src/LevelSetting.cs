using System.Collections.Generic;
using System.Linq;

internal sealed class LevelSetting : MappedSettingBase {
    protected override ResultParser Store => new LevelResultParser();

    protected override int Width => 5;

    protected override Dictionary<string, string> NameMap =>
        LevelTitles.Map.AllKeys.ToDictionary(level => LevelKeys.Map[level].ToLower(), level => LevelTitles.Map[level]);

    public override string ReadValue(Entry entry) {
        return LevelTitles.Map[((LevelEntry)entry).Level];
    }

    public override void WriteValue(Entry entry, string value) {
        ((LevelEntry)entry).Level = LevelKeys.Map[value];
    }
}
