internal sealed class FlaggedTextSetting : SettingBase {
    protected override ResultParser Store => new FlaggedResultParser();

    protected override int Width => 9;

    public override string Title => Localizer.Get(18200);

    protected override string Hint => Localizer.Get(19318);

    protected override CommandOption[] Choices =>
        new CommandOption[] { new CommandOption(Localizer.Get(19266), Localizer.Get(19246)) };

    public override string ReadValue(Entry entry) {
        return ((FlaggedEntry)entry).Value;
    }

    public override string FormatValue(Entry entry) {
        return string.Concat(Localizer.Get(19214), ReadValue(entry));
    }

    public override void WriteValue(Entry entry, string value) {
        ((FlaggedEntry)entry).HasNewValue = true;
        ((FlaggedEntry)entry).NewValue = value.Replace(Localizer.Get(19209), Localizer.Get(19591))
            .Replace(Localizer.Get(19578), Localizer.Get(19577))
            .Replace(Localizer.Get(19575), Localizer.Get(20530));
    }
}
