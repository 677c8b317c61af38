internal sealed class CodeSetting : SettingBase {
    protected override ResultParser Store => new LevelResultParser();

    protected override int Width => 5;

    public override string Title => Localizer.Get(19118);

    protected override string Hint => Localizer.Get(19202);

    protected override CommandOption[] Choices =>
        new CommandOption[] {
            new CommandOption(Localizer.Get(19680), Localizer.Get(19705)) { Values = Codes.Examples },
        };

    public override string ReadValue(Entry entry) {
        return ((LevelEntry)entry).Code.ToText();
    }

    public override void WriteValue(Entry entry, string value) {
        ((LevelEntry)entry).Code = Codes.Parse(value);
    }
}
