using System;

namespace Configuration
{
    /// <summary>
    /// Diagnostics for a support request (pipe 212).
    /// </summary>
    internal sealed class LookupResult : EventArgs
    {
        public LookupResult(string body)
        {
            qe = Record.FromXml(body);
        }

        public Record qe { get; }
    }
}
