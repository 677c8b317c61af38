using System;

namespace Configuration
{
    /// <summary>
    /// One secret of an account or route being sent to the service: its title, the password
    /// typed in this session, its auth settings and where to write the settings back.
    /// </summary>
    internal sealed class CredentialEntry
    {
        public string Title;

        public string Password;

        public AuthSettings Settings;

        public Action<string, AuthSettings> OnUpdate;
    }
}
