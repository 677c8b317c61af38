internal sealed class ProfileKeySetting : ProfileSettingBase {
    public override string Title => Localizer.Get(18651);

    protected override string Hint => string.Concat(Localizer.Get(18574), Store.Name, Localizer.Get(18571));

    protected override CommandOption[] Choices =>
        new CommandOption[] { new CommandOption(Localizer.Get(18561), ProfileKeys.Map.Description) };

    protected override string ReadValue(ProfileEntry entry) {
        return ProfileKeys.Map[entry.Key];
    }

    protected override void WriteValue(ProfileEntry entry, string value) {
        entry.Key = ProfileKeys.Map[value];
    }
}
