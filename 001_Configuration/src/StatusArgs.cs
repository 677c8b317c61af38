using System;

namespace Configuration
{
    /// <summary>
    /// Result of a support request (pipe 214).
    /// </summary>
    internal sealed class StatusArgs : EventArgs
    {
        public StatusArgs(string body)
        {
            qg = bool.TryParse(body, out bool success) && success;
        }

        /// <summary>
        /// True when the service reports that the request succeeded.
        /// </summary>
        public bool qg { get; }
    }
}
