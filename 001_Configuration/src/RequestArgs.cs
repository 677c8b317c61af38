using System;

namespace Configuration
{
    /// <summary>
    /// Licence/account state sent by the service (pipe 17, 21, 23).
    /// </summary>
    internal sealed class RequestArgs : EventArgs
    {
        public RequestArgs(string body)
        {
            sn = AppSettings.Parse(body);
        }

        public AppSettings sn { get; }
    }
}
