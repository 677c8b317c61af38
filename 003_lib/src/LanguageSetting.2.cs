internal sealed class LanguageSetting : LanguageSettingBase {
    public override string Title => Localizer.Get(19568);

    protected override string Hint => Localizer.Get(19551);

    protected override CommandOption[] Choices => CreateChoices(Localizer.Get(19489), true, Localizer.Get(19463));

    protected override string ReadValue(LanguageEntry entry) {
        return EnumNames.Map[entry.Language];
    }

    protected override void WriteValue(LanguageEntry entry, string value) {
        entry.Language = EnumNames.Map[value];
    }
}
