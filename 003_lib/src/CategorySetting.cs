using System.Collections.Generic;
using System.Linq;

internal sealed class CategorySetting : MappedSettingBase {
    protected override ResultParser Store => new CategoryResultParser();

    protected override int Width => 6;

    protected override Dictionary<string, string> NameMap =>
        CategoryTitles.Map.AllKeys.ToDictionary(category => CategoryKeys.Map[category].ToLower(), category => CategoryTitles.Map[category]);

    public override string ReadValue(Entry entry) {
        return CategoryTitles.Map[((CategoryEntry)entry).Category];
    }

    public override void WriteValue(Entry entry, string value) {
        ((CategoryEntry)entry).Category = CategoryKeys.Map[value];
    }
}
