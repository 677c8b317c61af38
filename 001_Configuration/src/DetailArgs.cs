using System;

namespace Configuration
{
    /// <summary>
    /// Progress of a support request (pipe 215).
    /// </summary>
    internal sealed class DetailArgs : EventArgs
    {
        public DetailArgs(string body)
        {
            qf = body ?? string.Empty;
        }

        /// <summary>
        /// Progress text of a support request being sent.
        /// </summary>
        public string qf { get; }
    }
}
