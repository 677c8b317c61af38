using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Tests.P002
{
    /// <summary>
    /// Points the service's settings folder, event-log stand-in and firewall stand-in at a fresh
    /// temporary folder before any service type is used. All P002 tests share one collection, so they
    /// run one after another in one process (the service keeps its state in static singletons).
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "p002-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Directory.CreateDirectory(Path.Combine(Root, "home"));
            Environment.SetEnvironmentVariable("SERVICE_HOME", Path.Combine(Root, "home"));
            Environment.SetEnvironmentVariable("EVENTLOG_STANDIN_DIR", Path.Combine(Root, "eventlog"));
            Environment.SetEnvironmentVariable("FIREWALL_STANDIN_FILE", Path.Combine(Root, "firewall.json"));
        }

        private static readonly object StartLock = new object();

        private static bool started;

        private static long recordId = DateTime.Now.Ticks;

        public static void Init()
        {
        }

        /// <summary>
        /// Starts the service once, as ServiceBase.Run would (ProtectionService.OnStart).
        /// </summary>
        public static void StartService()
        {
            lock (StartLock)
            {
                if (!started)
                {
                    // The tests begin behind the licence check: without a licence protection is off.
                    FileWatcher.Instance.IsWatching = true;
                    var service = new ProtectionService();
                    typeof(ProtectionService).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { new string[0] });
                    started = true;
                }
            }
        }

        /// <summary>
        /// Polls until the condition holds or the time is up; returns the last result.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var deadline = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < deadline)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>
        /// True when a filter in the firewall stand-in holds the address.
        /// </summary>
        public static bool IsBlocked(string address) => aj.ReadAll().Any(f => f.Addresses.Any(a => a == address || a.StartsWith(address + "/")));

        /// <summary>
        /// A Security-log event as the event-log stand-in serves it. The event-data element and field
        /// names are the service's hidden strings, so they come from the same accessor the service uses.
        /// </summary>
        public static string LogonEvent(int id, string address, DateTime time, string user = "admin")
        {
            return "<Event xmlns=\"http://schemas.microsoft.com/win/2004/08/events/event\"><System>" +
                   "<Provider Name=\"Microsoft-Windows-Security-Auditing\" /><EventID>" + id + "</EventID><Level>0</Level>" +
                   "<TimeCreated SystemTime=\"" + time.ToUniversalTime().ToString("o") + "\" /><EventRecordID>" + Interlocked.Increment(ref recordId) + "</EventRecordID>" +
                   "<Channel>Security</Channel></System>" +
                   "<" + StringTable.Get(53275) + " />" +
                   "<" + StringTable.Get(853) + ">" +
                   "<Data " + StringTable.Get(997) + "=\"" + StringTable.Get(836) + "\">" + address + "</Data>" +
                   "<Data " + StringTable.Get(997) + "=\"" + StringTable.Get(816) + "\">" + user + "</Data>" +
                   "</" + StringTable.Get(853) + "></Event>";
        }

        /// <summary>
        /// Name of the Security log as the service asks for it (a hidden string).
        /// </summary>
        public static string SecurityLog => StringTable.bj(8866);
    }

    [CollectionDefinition("P002", DisableParallelization = true)]
    public class P002Collection
    {
    }
}
