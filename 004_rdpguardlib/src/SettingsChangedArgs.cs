/*
 * Event data whose Payload is built from a settings string by SettingsData.a.
 */
using System;

public class SettingsChangedArgs : EventArgs
{
    #region Arguments

    public SettingsData Payload = new SettingsData();
    #endregion

    #region Constructor

    public SettingsChangedArgs(string data) {
        this.Payload = SettingsData.a(data);
    }

    #endregion
}
