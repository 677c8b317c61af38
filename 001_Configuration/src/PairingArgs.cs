using System;

namespace Configuration
{
    /// <summary>
    /// Answer to a linking request (pipe 19): the request id and the account state.
    /// </summary>
    internal sealed class PairingArgs : EventArgs
    {
        public PairingArgs(Guid id, string text)
        {
            SessionId = id;
            Settings = AppSettings.Parse(text);
        }

        public Guid SessionId { get; }

        public AppSettings Settings { get; }
    }
}
