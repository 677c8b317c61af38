// Stand-in for Microsoft.Web.Administration (IIS configuration), which no registry here serves and
// which needs IIS. This machine has no IIS: ServerManager lists no site.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Web.Administration
{
    public sealed class ServerManager
    {
        public SiteCollection Sites { get; } = new SiteCollection();
    }

    public sealed class SiteCollection : IEnumerable<Site>
    {
        private readonly List<Site> sites = new List<Site>();

        public IEnumerator<Site> GetEnumerator() => sites.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => sites.GetEnumerator();
    }

    public sealed class Site
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public SiteLogFile LogFile { get; } = new SiteLogFile();

        public List<Application> Applications { get; } = new List<Application>();
    }

    public sealed class SiteLogFile
    {
        public string Directory { get; set; }
    }

    public sealed class Application
    {
        public string Path { get; set; }
    }
}
