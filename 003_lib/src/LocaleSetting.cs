internal sealed class LocaleSetting : SummarySettingBase {
    public override string Title => Localizer.Get(18987);

    protected override string Hint => Localizer.Get(18954);

    protected override CommandOption[] Choices => CreateChoices(Localizer.Get(19393), true, null);

    protected override string ReadValue(SummaryEntry entry) {
        return EnumNames.Map[entry.Locale];
    }

    protected override void WriteValue(SummaryEntry entry, string value) {
        entry.Locale = EnumNames.Map[value];
    }
}
