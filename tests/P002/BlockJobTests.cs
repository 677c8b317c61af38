extern alias library;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace Tests.P002
{
    [Collection("P002")]
    public class BlockJobTests
    {
        public BlockJobTests()
        {
            TestEnvironment.Init();
        }

        [Fact]
        public void WhitelistedAndLocalAddressesAreNotReady()
        {
            var whitelisted = IpAddressRange.Parse("192.0.2.47");
            PolicyStore.Instance.SetEntries(PolicyStore.Instance.GetEntries().Concat(new[] { new HostEntry { Range = whitelisted, Label = "test" } }).ToArray());
            Assert.True(TestEnvironment.WaitFor(() => PolicyStore.Instance.Contains(whitelisted)));

            Assert.False(NotificationHub.EnsureReady(new IpAddressRange(IPAddress.Loopback)));
            Assert.False(NotificationHub.EnsureReady(whitelisted));
            Assert.True(NotificationHub.EnsureReady(IpAddressRange.Parse("192.0.2.45")));
            // A client's request (pipe 66) for such an address is refused with an error.
            Assert.Throws<InvalidOperationException>(() => NotificationHub.EnsureReady(whitelisted, true));
        }

        /// <summary>
        /// An FTP reply log with its header (columns date, time, client address, user, reply) as the
        /// slot-3 worker reads it; the column names are the service's hidden strings.
        /// </summary>
        private static string FtpLog(string address, params string[] users)
        {
            return StringTable.bj(1513) + " " + string.Join(" ", new[] { 977, 908, 804, 863, 905 }.Select(StringTable.bj)) + "\n" +
                   string.Concat(users.Select(u => DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + " " + address + " " + u + " 530\n"));
        }

        private static void AppendFtpLog(string folder, string text) => File.AppendAllText(Path.Combine(folder, StringTable.bj(60070)), text);

        [Fact]
        public void TheSameAttemptInTwoLogFoldersCountsOnce()
        {
            TestEnvironment.StartService();
            const string address = "192.0.2.151";
            var log = FtpLog(address, "u1", "u2");
            AppendFtpLog(TestEnvironment.FtpLogs, log);
            AppendFtpLog(TestEnvironment.FtpLogs2, log);
            Thread.Sleep(2500);
            Assert.False(TestEnvironment.IsBlocked(address));

            AppendFtpLog(TestEnvironment.FtpLogs, FtpLog(address, "u3"));
            Assert.True(TestEnvironment.WaitFor(() => TestEnvironment.IsBlocked(address)));
        }

        [Fact]
        public void FailedLogonLinesOfTheSlot8LogPastThresholdReachTheBlockDecision()
        {
            TestEnvironment.StartService();
            // The worker follows the log from the end it found at its first read.
            Thread.Sleep(1500);
            const string address = "192.0.2.160";
            File.AppendAllText(TestEnvironment.ScanLog, string.Concat(Enumerable.Range(1, 3).Select(i => "2024-05-01 10:00:0" + i + " Logon failed for user admin from " + address + "\n")));
            Assert.True(TestEnvironment.WaitFor(() => TestEnvironment.IsBlocked(address)));
        }

        [Fact]
        public void MailLogRelayPastThresholdReachesTheBlockDecision()
        {
            TestEnvironment.StartService();
            Thread.Sleep(1500);
            const string address = "192.0.2.170";
            File.AppendAllText(TestEnvironment.MailLog, string.Concat(Enumerable.Repeat(StringTable.Get(8651) + " " + address + "\n", 3)));
            Assert.True(TestEnvironment.WaitFor(() => TestEnvironment.IsBlocked(address)));
        }

        /// <summary>
        /// A session line of the RDP session poller without an address gives no alert instead of
        /// ending the poller's thread.
        /// </summary>
        [Fact]
        public void SessionLineWithoutAnAddressGivesNoAlert()
        {
            Assert.Null(new ParsedLine(" rdp-tcp#1 Active id: admin").Item);
            Assert.Equal(IpAddressRange.Parse("192.0.2.5"), new ParsedLine(" rdp-tcp#1 Active id: admin [192.0.2.5]").Item.Address);
        }

        [Fact]
        public void VersionOneStoredPasswordDecrypts()
        {
            var stored = library::CipherDispatcher.Encrypt("pass wörd 123", "key-one", 1);
            Assert.Equal("pass wörd 123", CipherDispatcher.Decrypt(stored, "key-one", 1));
        }

        [Fact]
        public void FailedLogonsPastThresholdAddAFirewallRuleThatExpires()
        {
            TestEnvironment.StartService();
            const string address = "192.0.2.99";

            // Below the threshold (3 failed logons by default) nothing is blocked.
            for (var i = 0; i < 2; i++)
                TestEnvironment.WriteEvent(TestEnvironment.SecurityLog, TestEnvironment.LogonEvent(4625, address, DateTime.Now));
            Thread.Sleep(1500);
            Assert.False(TestEnvironment.IsBlocked(address));

            var activeBefore = RecordHub.Instance.Items.Where(x => x.IsActive).ToArray();
            TestEnvironment.WriteEvent(TestEnvironment.SecurityLog, TestEnvironment.LogonEvent(4625, address, DateTime.Now));
            Assert.True(TestEnvironment.WaitFor(() => TestEnvironment.IsBlocked(address)), "blocked");

            // The block time is whole hours in the settings; a block moved to end now is lifted by
            // the service's expiry loop. The rule reaches the firewall file before the entry is
            // listed.
            Assert.True(TestEnvironment.WaitFor(() => RecordHub.Instance.Items.Any(x => x.Alert.Address == IpAddressRange.Parse(address))));
            // The expiry loop's pass that read its list of active entries before the block keeps it.
            NotificationHub.SyncRules(activeBefore, false);
            Assert.True(TestEnvironment.IsBlocked(address));
            var entry = RecordHub.Instance.Items.Single(x => x.Alert.Address == IpAddressRange.Parse(address));
            NotificationHub.TraceWithTime(entry.Alert, null, DateTime.Now.AddMilliseconds(300), false);
            Assert.True(TestEnvironment.WaitFor(() => !TestEnvironment.IsBlocked(address)));
            Assert.DoesNotContain(RecordHub.Instance.Items, x => x.Alert.Address == IpAddressRange.Parse(address));
        }
    
        [Fact]
        public void ReplayedFtpCommandsBeforeLoginFromTheCaptureAreBlocked()
        {
            // The service builds the FTP engine (slot 7) on the capture device.
            TestEnvironment.StartService();
            // Commands an FTP client sends before logging in; only those to port 21 count.
            TestEnvironment.Capture("198.51.100.122", 22, "PWD\r\n", 3);
            TestEnvironment.Capture("198.51.100.121", 21, "PWD\r\n", 3);
            Assert.True(TestEnvironment.WaitFor(() => TestEnvironment.IsBlocked("198.51.100.121")), "blocked");
            Assert.False(TestEnvironment.IsBlocked("198.51.100.122"));
        }

        [Fact]
        public void ReplayedSmtpAuthCommandsFromTheCaptureAreBlocked()
        {
            TestEnvironment.StartService();
            // The service's slot 5 runs its log relay in this setup (one engine a slot), so the test
            // builds the slot's traffic collector (mode a, on the capture device) itself and joins it
            // to the block decision as the service joins the engines it builds.
            var engine = SipSessionBase.Create(new TrackerSettings { IsEnabled = true, Mode = ModeKind.a, Kind = Tristate.Positive, Format = new ConfigEntry { Name = "replay0" } });
            engine.Updated = (s, e) => BlockMonitorService.Instance.HandleAlerts(e, "smtp");
            engine.Start2();
            // Client commands to port 25: those with one of the collector's (hidden) prefixes count.
            TestEnvironment.Capture("198.51.100.126", 25, "EHLO client\r\n", 3);
            TestEnvironment.Capture("198.51.100.125", 25, StringTable.Get(3169) + " LOGIN\r\n", 3);
            Assert.True(TestEnvironment.WaitFor(() => TestEnvironment.IsBlocked("198.51.100.125")), "blocked");
            Assert.False(TestEnvironment.IsBlocked("198.51.100.126"));
        }

        /// <summary>
        /// A REGISTER from the client's port 5070 to this machine's SIP port over UDP, with Digest
        /// credentials when a nonce is given, and the server's final response to it, into the capture.
        /// </summary>
        private static void CaptureRegister(string client, int cseq, string nonce, string status)
        {
            var headers = "Via: SIP/2.0/UDP " + client + ":5070;branch=z9hG4bK" + cseq + "\r\nFrom: <sip:100@example.test>;tag=a1\r\nTo: <sip:100@example.test>\r\n" +
                          "Call-ID: c1@" + client + "\r\nCSeq: " + cseq + " REGISTER\r\n";
            var credentials = nonce == null ? "" : "Authorization: Digest username=\"100\", realm=\"example.test\", nonce=\"" + nonce + "\", uri=\"sip:example.test\", response=\"0f\"\r\n";
            TestEnvironment.Capture(client, 5060, "REGISTER sip:example.test SIP/2.0\r\n" + headers + credentials + "Content-Length: 0\r\n\r\n", 1, "127.0.0.1", 5070, true);
            TestEnvironment.Capture("127.0.0.1", 5070, "SIP/2.0 " + status + "\r\n" + headers + "WWW-Authenticate: Digest realm=\"example.test\", nonce=\"n" + (cseq + 1) + "\"\r\nContent-Length: 0\r\n\r\n", 1, client, 5060, true);
        }

        [Fact]
        public void FailedSipRegistrationsFromTheCapturePastThresholdReachTheBlockDecision()
        {
            TestEnvironment.StartService();
            const string client = "198.51.100.130";
            // The challenge to a REGISTER without credentials is no failure; a challenge to the
            // credentials of its realm and a refusal are.
            CaptureRegister(client, 1, null, "401 Unauthorized");
            CaptureRegister(client, 2, "n2", "401 Unauthorized");
            CaptureRegister(client, 3, "n3", "401 Unauthorized");
            Thread.Sleep(1500);
            Assert.False(TestEnvironment.IsBlocked(client));
            CaptureRegister(client, 4, "n4", "403 Forbidden");
            Assert.True(TestEnvironment.WaitFor(() => TestEnvironment.IsBlocked(client)));
        }

        [Fact]
        public void BlockOnSelectedPortsIsReadBackFromTheFirewallAndLifted()
        {
            TestEnvironment.StartService();
            var address = IpAddressRange.Parse("198.51.100.123");
            RecordHub.Instance.InsertItemsAt(new[] { new CacheEntry { aqq = new Alert { Address = address } } }, "ports", new IPFilterConfig { Mode = IPFilterMode.SelectedOnly, ValuesV6 = new ushort[] { 3389 } });
            var filters = TestEnvironment.Filters().Where(f => f["Addresses"].Any(a => (string)a == "198.51.100.123")).ToArray();
            Assert.Equal(new[] { 6, 17 }, filters.Select(f => (int)f["Protocol"]).OrderBy(x => x));
            Assert.All(filters, f => Assert.Equal("3389", (string)f["LocalPort"]));
            using (var builder = new SnapshotBuilder())
            {
                Assert.Equal(2, builder.FindRules("ports").Count(r => r.Detail == new Placement(3389) && r.Items.Single().Alert.Address == address));
            }
            RecordHub.Instance.RemoveByName("ports");
            Assert.False(TestEnvironment.IsBlocked("198.51.100.123"));
        }

        [Fact]
        public void AllowOnlyModeBlocksTheAddressesOutsideTheAllowedCountries()
        {
            TestEnvironment.StartService();
            // One country's ranges in the form the country database's files give them.
            var country = new PageFilter { Title = "s1", Tags = new[] { "198.18.0.0/15" } };
            var config = Newtonsoft.Json.JsonConvert.DeserializeObject<GeoIpConfig>("{\"Active\":true,\"GeoIPMode\":1}");
            config.Countries = new[] { country };
            ServiceSettings2.Instance.CurrentPage = config;
            try
            {
                Journal.Instance.Update(config, new[] { (country.Key, country.Tags.Select(IpAddressRange.Parse).ToArray()) });
                FirewallRules.Commit();
                Assert.True(TestEnvironment.IsBlocked("203.0.113.150"));
                Assert.False(TestEnvironment.IsBlocked("198.19.0.7"));
            }
            finally
            {
                ServiceSettings2.Instance.CurrentPage = new GeoIpConfig();
                Journal.Instance.Synchronize(new GeoIpConfig());
            }
            Assert.False(TestEnvironment.IsBlocked("203.0.113.150"));
        }
}
}
