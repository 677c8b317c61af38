/*
 * Event data that builds a RuntimeSettings from a string through RuntimeSettings.Create.
 */
#region Using Directives

using System;

#endregion

public class SettingsEventArgs : EventArgs
{
    public RuntimeSettings Settings;

    public SettingsEventArgs(string advancedBlockingSettingsString)
    {
        Settings = RuntimeSettings.Create(advancedBlockingSettingsString);
    }
}
