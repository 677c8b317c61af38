#pragma warning disable CA1812
internal sealed class OptionalSetting : ConsoleApp
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(29978);
        }
    }

    public override string ReadValue(AppSettings2 settings)
    {
        return settings.SchedulingProfile.EffectiveText;
    }

    public override void Apply(AppSettings2 settings, string value)
    {
        var messageSettings = settings.SchedulingProfile;
        messageSettings.CustomText = value;
        messageSettings.UseCustomText = true;
        settings.SchedulingProfile = messageSettings;
    }

    public override void Run(AppSettings2 settings)
    {
        var messageSettings = settings.SchedulingProfile;
        messageSettings.UseCustomText = false;
        messageSettings.CustomText = null;
        settings.SchedulingProfile = messageSettings;
    }
}
