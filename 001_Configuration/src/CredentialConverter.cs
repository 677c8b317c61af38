using System.Linq;

namespace Configuration
{
    /// <summary>
    /// The secrets of accounts and routes as CredentialEntry items, ordered by title, so that
    /// MessageHub can fill in auth settings before they are sent.
    /// </summary>
    internal static class CredentialConverter
    {
        public static CredentialEntry[] Convert(Credentials[] accounts) => (accounts ?? new Credentials[0])
            .Select(a => new CredentialEntry
            {
                Title = a.Host,
                Password = a.Password,
                Settings = a.Options,
                OnUpdate = (password, settings) => { a.Password = password; a.Options = settings; }
            })
            .OrderBy(e => e.Title, System.StringComparer.Ordinal).ToArray();

        public static CredentialEntry[] Convert(Route[] routes) => (routes ?? new Route[0])
            .Where(r => r.Extra != null)
            .Select(r => new CredentialEntry
            {
                Title = r.Label,
                Password = Secret(r.Extra),
                Settings = r.Extra.Options,
                OnUpdate = (password, settings) => r.Extra.Options = settings
            })
            .OrderBy(e => e.Title, System.StringComparer.Ordinal).ToArray();

        private static string Secret(AutomationTask task) => task switch
        {
            CredentialLogEntry entry => entry.Password,
            AccountLogEntry account => account.Token,
            ExecutionTask execution => execution.Command,
            _ => null
        };
    }
}
