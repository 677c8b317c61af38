internal sealed class NoteTextSetting : LanguageSettingBase {
    public override string Title => Localizer.Get(19926);

    protected override string Hint => Localizer.Get(20988);

    protected override CommandOption[] Choices =>
        new CommandOption[] { new CommandOption(Localizer.Get(20903), Localizer.Get(23626)) };

    protected override string ReadValue(LanguageEntry entry) {
        return entry.Note;
    }

    public override string FormatValue(Entry entry) {
        return ((LanguageEntry)entry).Note.Replace(Localizer.Get(23602), Localizer.Get(24016));
    }

    protected override void WriteValue(LanguageEntry entry, string value) {
        entry.Note = value.Replace(Localizer.Get(23981), Localizer.Get(23974))
            .Replace(Localizer.Get(23973), Localizer.Get(23968))
            .Replace(Localizer.Get(23998), Localizer.Get(25016));
    }
}
