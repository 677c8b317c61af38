#pragma warning disable CA1812
internal sealed class ListSetting : ConsoleApp
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(31958);
        }
    }

    public override string CommandName
    {
        get
        {
            return ResourceStrings.Lookup(32061);
        }
    }

    public override string CommandKey
    {
        get
        {
            return ResourceStrings.Lookup(32053);
        }
    }

    public override TextEditor CreateParser(string text)
    {
        return new TextEditor(text);
    }

    public override string ReadValue(AppSettings2 settings)
    {
        return string.Join(ResourceStrings.Lookup(32066), settings.FormatProfile.Items);
    }

    public override void Apply(AppSettings2 settings, string value)
    {
        var profile = settings.FormatProfile;
        profile.Items = CreateParser(value).Items;
        settings.FormatProfile = profile;
    }

    public override void Run(AppSettings2 settings)
    {
        var profile = settings.FormatProfile;
        profile.Items = new FormatSettings().Items;
        settings.FormatProfile = profile;
    }
}
