internal sealed class StringListSetting : ListSettingBase {
    public override string Title => Localizer.Get(18662);

    protected override string Hint => Localizer.Get(18640);

    protected override CommandOption[] Choices =>
        new CommandOption[] {
            new CommandOption(Localizer.Get(18475), Localizer.Get(18435)) { DefaultValue = Localizer.Get(20061) },
        };

    protected override string ReadValue(ListEntry entry) {
        if (!CollectionHelper.IsNullOrEmpty(entry.Names)) {
            return string.Join(Localizer.Get(20466), entry.Names);
        }
        return string.Empty;
    }

    protected override void WriteValue(ListEntry entry, string value) {
        entry.Names = TextHelper.SplitList(value);
    }
}
