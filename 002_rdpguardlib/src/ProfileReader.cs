/*
 * Defines a set of named settings, each with a default, loads their values through
 * SettingsBase2.LoadFrom, and converts them into a ProfileInfo. All Setting fields are assigned
 * before LoadFrom is called at the end of the constructor.
 */
using System;

internal sealed class ProfileReader : SettingsBase2
{
    public Setting ProtocolOption;
    public Setting HostOption;
    public Setting PortOption;
    public Setting SecureOption;
    public Setting UserNameOption;
    public Setting PasswordOption;
    public Setting PathOption;

    public ProfileReader()
    {
        ProtocolOption = new Setting(StringTable.Get(15371), (string)null);
        HostOption     = new Setting(StringTable.Get(15392), (string)null);
        // Uses the same 8080 default as ProfileInfo.Port.
        PortOption     = new Setting(StringTable.Get(15445), 8080);
        SecureOption   = new Setting(StringTable.Get(15455), false);
        UserNameOption = new Setting(StringTable.Get(15435), (string)null);
        PasswordOption = new Setting(StringTable.Get(15481), (string)null);
        PathOption     = new Setting(StringTable.Get(15471), (string)null);
        LoadFrom(1, string.Concat(StringTable.Get(15495).ToLowerInvariant(), StringTable.Get(15496)));
    }

    /// <summary>
    /// An empty protocol setting gives false, with settings still set to a default ProfileInfo
    /// rather than null. Non-numeric protocol text makes int.Parse throw. Only Verdict.Value2
    /// copies the host fields, so any other protocol returns true with Port 8080 and the rest
    /// unset.
    /// </summary>
    public bool TryGetProxySettings(out ProfileInfo settings)
    {
        settings = new ProfileInfo();
        if (string.IsNullOrEmpty(ProtocolOption.Text))
            return false;

        settings.Protocol = (Verdict)int.Parse(ProtocolOption.Text);
        if (Verdict.Value2 == settings.Protocol)
        {
            settings.Host     = HostOption.Text;
            settings.Port     = PortOption.IntValue;
            settings.Secure   = SecureOption.BoolValue;
            settings.UserName = UserNameOption.Text;
            settings.Password = PasswordOption.Text;
            settings.Path     = PathOption.Text;
        }
        return true;
    }
}
