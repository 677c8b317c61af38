internal sealed class SummaryTextSetting : SummarySettingBase {
    public override string Title => Localizer.Get(19087);

    protected override string Hint => Localizer.Get(19055);

    protected override CommandOption[] Choices =>
        new CommandOption[] { new CommandOption(Localizer.Get(19067), Localizer.Get(19016)) };

    protected override string ReadValue(SummaryEntry entry) {
        return entry.Summary;
    }

    public override string FormatValue(Entry entry) {
        return string.Concat(Localizer.Get(19029), ReadValue(entry));
    }

    protected override void WriteValue(SummaryEntry entry, string value) {
        entry.HasNewSummary = true;
        entry.NewSummary = value.Replace(Localizer.Get(18990), Localizer.Get(18959))
            .Replace(Localizer.Get(19558), Localizer.Get(19553))
            .Replace(Localizer.Get(19583), Localizer.Get(19570));
    }
}
