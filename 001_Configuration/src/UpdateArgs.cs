using System;

namespace Configuration
{
    /// <summary>
    /// Account state after a session connect (pipe 26).
    /// </summary>
    internal sealed class UpdateArgs : EventArgs
    {
        public UpdateArgs(string body)
        {
            sn = AppSettings.Parse(body);
        }

        public AppSettings sn { get; }
    }
}
