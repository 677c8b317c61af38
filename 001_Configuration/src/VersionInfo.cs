using System;

namespace Configuration
{
    /// <summary>
    /// The service's version (pipe 35).
    /// </summary>
    internal sealed class VersionInfo : EventArgs
    {
        public System.Version Version { get; private set; }

        /// <summary>
        /// The service's version; it is also kept for the log (Configuration.Version.LongProtection).
        /// </summary>
        public static VersionInfo Parse(string body)
        {
            var info = new VersionInfo { Version = System.Version.Parse(body.Trim()) };
            Configuration.Version.LongProtection = info.Version.ToString();
            return info;
        }
    }
}
