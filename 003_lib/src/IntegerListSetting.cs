using System.Linq;

internal sealed class IntegerListSetting : ListSettingBase {
    public override string Title => Localizer.Get(18671);

    protected override string Hint => Localizer.Get(18673);

    protected override CommandOption[] Choices =>
        new CommandOption[] {
            new CommandOption(Localizer.Get(20255), string.Concat(Localizer.Get(21594), string.Join<int>(Localizer.Get(23007), ListEntry.KnownIds))),
        };

    protected override string ReadValue(ListEntry entry) {
        if (!CollectionHelper.IsNullOrEmpty(entry.Ids)) {
            return string.Join<int>(Localizer.Get(22959), entry.Ids);
        }
        return string.Empty;
    }

    protected override void WriteValue(ListEntry entry, string value) {
        string[] parts = TextHelper.SplitList(value);
        string[] unknownIds = parts.Where(part => !int.TryParse(part, out int id) || !ListEntry.KnownIds.Contains(id)).ToArray();
        if (unknownIds.Any()) {
            ConsoleOutput.Error(string.Concat(Localizer.Get(22966), string.Join(Localizer.Get(22891), unknownIds), Localizer.Get(22886)));
        }
        string[] knownIds = parts.Where(part => int.TryParse(part, out int id) && ListEntry.KnownIds.Contains(id)).ToArray();
        if (knownIds.Any()) {
            entry.Ids = knownIds.Select(int.Parse).ToArray();
        }
    }
}
