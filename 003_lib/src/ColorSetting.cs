internal sealed class ColorSetting : SummarySettingBase {
    public override string Title => Localizer.Get(19081);

    protected override string Hint => Localizer.Get(19885);

    protected override CommandOption[] Choices => CreateChoices(Localizer.Get(19870), true, Localizer.Get(19782));

    protected override string ReadValue(SummaryEntry entry) {
        return EnumNames.Map[entry.Color];
    }

    protected override void WriteValue(SummaryEntry entry, string value) {
        entry.Color = EnumNames.Map[value];
    }
}
