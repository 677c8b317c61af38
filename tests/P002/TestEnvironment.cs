using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.P002
{
    /// <summary>
    /// Points the service's settings folder, event-log stand-in, firewall stand-in and capture file at
    /// a fresh temporary folder before any service type is used. All P002 tests share one collection, so they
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
            Environment.SetEnvironmentVariable("CAPTURE_STANDIN_FILE", CaptureFile);
        }

        public static string CaptureFile => Path.Combine(Root, "capture.pcap");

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
                    EnableLogEngines();
                    var service = new ProtectionService();
                    typeof(ProtectionService).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { new string[0] });
                    started = true;
                }
            }
        }

        /// <summary>
        /// Log folders and files of the engines the tests feed: FTP replies (slot 3, two folders), the
        /// slot-8 log and a mail log (slot 5, kind a); FTP (slot 7, port 21) and SIP (slot 10) read the
        /// capture device.
        /// </summary>
        public static readonly string FtpLogs = Path.Combine(Root, "ftp1"), FtpLogs2 = Path.Combine(Root, "ftp2"),
            ScanLog = Path.Combine(Root, "scan.log"), MailLog = Path.Combine(Root, "mail.log");

        /// <summary>
        /// A run can't enable these engines (the settings file's markup is hidden strings), so the
        /// tests' setup does, pointing them at their log folders and files.
        /// </summary>
        private static void EnableLogEngines()
        {
            Directory.CreateDirectory(FtpLogs);
            Directory.CreateDirectory(FtpLogs2);
            File.WriteAllText(ScanLog, "");
            File.WriteAllText(MailLog, "");
            Enable(ServiceSettings2.Instance.Option2, new ItemOptions { Hosts = new[] { FtpLogs, FtpLogs2 } });
            Enable(ServiceSettings2.Instance.Option7, new ScanSettings { Mode2 = OptionKind.windows, Hosts = new[] { ScanLog } });
            Enable(ServiceSettings2.Instance.Option4, new TrackerSettings { Mode = ModeKind.b, Kind4 = ProfileClass.a, Hosts = new[] { MailLog } });
            Enable(ServiceSettings2.Instance.Option6, new ProviderState { Mode = ModeKind.windows, Kind = Tristate.Positive, Ports = new ushort[] { 21 } }, "replay0");
            Enable(ServiceSettings2.Instance.Option11, new SipTransport { Kind = Tristate.Positive }, "replay0");
        }

        /// <summary>
        /// Stores an engine's settings, enabled and with its own hosts. ConfigEntry (the settings'
        /// format field, with the capture device's name) writes its fields under other hidden names
        /// than it reads them, so the stored text names them as the service reads them.
        /// </summary>
        private static void Enable(Setting option, SettingsBase settings, string device = "")
        {
            settings.IsEnabled = true;
            settings.UseDefaultHosts = false;
            var json = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(settings.Serialize())));
            json[StringTable.Get(1723)] = new JObject { [StringTable.bj(11628)] = device, [StringTable.bj(11624)] = "", [StringTable.bj(11626)] = 0 };
            option.Text = Convert.ToBase64String(Encoding.UTF8.GetBytes(json.ToString()));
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
        /// True when a filter of the firewall file blocks the address (equal to or in one of its
        /// remote addresses).
        /// </summary>
        public static bool IsBlocked(string address) => Filters().Any(f => (int)f["Action"] == (int)Category.Value4097 &&
            f["Addresses"].Any(a => IpAddressRange.Parse((string)a) == IpAddressRange.Parse(address) || IpAddressRange.Parse((string)a).Includes(IpAddressRange.Parse(address))));

        public static JToken[] Filters()
        {
            var file = Environment.GetEnvironmentVariable("FIREWALL_STANDIN_FILE");
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file))["Filters"].ToArray() : new JToken[0];
        }

        /// <summary>
        /// Adds an event file to a log's folder of the event-log stand-in, as the README's example does.
        /// </summary>
        public static void WriteEvent(string log, string xml, string root = null)
        {
            var folder = Path.Combine(root ?? Environment.GetEnvironmentVariable("EVENTLOG_STANDIN_DIR"), log);
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, DateTime.UtcNow.Ticks.ToString("D20") + "-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(file + ".tmp", xml);
            File.Move(file + ".tmp", file + ".xml");
        }

        /// <summary>
        /// Appends packets from the address (port fromPort) to the port of address to, each with the
        /// payload, to the capture file (a libpcap file of Ethernet frames): TCP, or UDP when udp is set.
        /// </summary>
        public static void Capture(string address, ushort port, string payload, int count, string to = "192.0.2.1", ushort fromPort = 40000, bool udp = false)
        {
            using (var file = new BinaryWriter(File.Open(CaptureFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
            {
                if (file.BaseStream.Position == 0)
                {
                    file.Write(new uint[] { 0xa1b2c3d4, 0x00040002, 0, 0, 65535, 1 }.SelectMany(BitConverter.GetBytes).ToArray());
                }
                var data = Encoding.ASCII.GetBytes(payload);
                var header = udp ? 8 : 20;
                var frame = new byte[34 + header + data.Length];
                frame[12] = 0x08;
                new byte[] { 0x45, 0, (byte)((frame.Length - 14) >> 8), (byte)(frame.Length - 14), 0, 0, 0x40, 0, 64, (byte)(udp ? 17 : 6), 0, 0 }.CopyTo(frame, 14);
                System.Net.IPAddress.Parse(address).GetAddressBytes().CopyTo(frame, 26);
                System.Net.IPAddress.Parse(to).GetAddressBytes().CopyTo(frame, 30);
                new byte[] { (byte)(fromPort >> 8), (byte)fromPort, (byte)(port >> 8), (byte)port }.CopyTo(frame, 34);
                if (udp)
                {
                    frame[38] = (byte)((8 + data.Length) >> 8);
                    frame[39] = (byte)(8 + data.Length);
                }
                else
                {
                    frame[46] = 0x50;
                    frame[47] = 0x18;
                }
                data.CopyTo(frame, 34 + header);
                for (var i = 0; i < count; i++)
                {
                    file.Write((uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
                    file.Write(0u);
                    file.Write(frame.Length);
                    file.Write(frame.Length);
                    file.Write(frame);
                }
            }
        }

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
