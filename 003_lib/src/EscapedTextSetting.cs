internal sealed class EscapedTextSetting : TextSettingBase {
    public override string Title => Localizer.Get(18415);

    protected override string Hint => Localizer.Get(18397);

    protected override CommandOption[] Choices =>
        new CommandOption[] { new CommandOption(Localizer.Get(18343), Localizer.Get(18531)) };

    protected override string ReadValue(TextEntry entry) {
        return entry.Text;
    }

    public override string FormatValue(Entry entry) {
        return ((TextEntry)entry).Text.Replace(Localizer.Get(18447), Localizer.Get(19129));
    }

    protected override void WriteValue(TextEntry entry, string value) {
        entry.Text = value.Replace(Localizer.Get(19061), Localizer.Get(19022))
            .Replace(Localizer.Get(19021), Localizer.Get(19611))
            .Replace(Localizer.Get(20846), Localizer.Get(20845));
    }
}
