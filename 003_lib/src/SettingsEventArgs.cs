using System;

/// <summary>
/// Carries a settings store loaded from a file path through an event.
/// </summary>
internal sealed class SettingsEventArgs : EventArgs
{
    public AppSettings2 Settings;

    public SettingsEventArgs()
    {
    }

    public SettingsEventArgs(string args)
    {
        // Loads with apply true, so constructing this also resets JobRecord.DefaultHours.
        Settings = AppSettings2.Create(args, true);
    }
}
