internal sealed class ModeSetting : RuleSettingBase {
    public override string Title => Localizer.Get(18402);

    protected override string Hint => Localizer.Get(18337);

    protected override CommandOption[] Choices => CreateChoices(Localizer.Get(18332), true, Localizer.Get(18244));

    protected override string ReadValue(RuleEntry entry) {
        return EnumNames.Map[entry.Mode];
    }

    protected override void WriteValue(RuleEntry entry, string value) {
        entry.Mode = EnumNames.Map[value];
    }
}
