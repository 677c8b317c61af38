#pragma warning disable CA1812
internal sealed class NestedSetting : ConsoleApp
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(29993);
        }
    }

    public override string ReadValue(AppSettings2 settings)
    {
        return settings.TracingProfile.Pattern;
    }

    public override void Apply(AppSettings2 settings, string value)
    {
        var entry = settings.TracingProfile;
        entry.Pattern = value;
        settings.TracingProfile = entry;
    }

    public override void Run(AppSettings2 settings)
    {
        Apply(settings, new ConfigEntry().Pattern);
    }
}
