using System;

namespace Configuration
{
    /// <summary>
    /// The service's settings (pipe 49) or a notice that they changed (51).
    /// </summary>
    internal sealed class ProfileEventArgs : EventArgs
    {
        public ProfileEventArgs()
        {
        }

        public ProfileEventArgs(string body)
        {
            Profile = SettingsProfile.Parse(body);
        }

        /// <summary>
        /// Null when the service only announced a change (pipe 51) without the settings.
        /// </summary>
        public SettingsProfile Profile { get; }
    }
}
