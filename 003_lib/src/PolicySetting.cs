internal sealed class PolicySetting : RuleSettingBase {
    public override string Title => Localizer.Get(17747);

    protected override string Hint => Localizer.Get(17690);

    protected override CommandOption[] Choices => CreateChoices(Localizer.Get(18122), true, null);

    protected override string ReadValue(RuleEntry entry) {
        return EnumNames.Map[entry.Policy];
    }

    protected override void WriteValue(RuleEntry entry, string value) {
        entry.Policy = EnumNames.Map[value];
    }
}
