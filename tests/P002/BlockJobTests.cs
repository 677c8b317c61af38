extern alias library;

using System;
using System.Collections.Generic;
using System.IO;
using EventLogStandIn = System.Diagnostics.Eventing.Reader.EventLogStandIn;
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
        public void FailedLogonEventIsReadWithItsAddress()
        {
            var file = EventLogStandIn.Write("parse-test", TestEnvironment.LogonEvent(4625, "203.0.113.7", DateTime.Now));
            var info = new LogonEventInfo(EventLogStandIn.Read("parse-test").Single());
            Assert.True(info.IsFailedLogon);
            Assert.True(info.IsRecent);
            Assert.Equal(IpAddressRange.Parse("203.0.113.7"), info.Level);
            Assert.Equal("admin", info.TargetAccount);
        }

        [Fact]
        public void SecurityMonitorReportsFailedLogonsFromTheWatchedLog()
        {
            var seen = new List<int>();
            SecurityEventMonitor.Instance.RecordWritten += (s, e) => { lock (seen) seen.Add(e.EventRecord.Id); };
            Thread.Sleep(500);
            EventLogStandIn.Write(TestEnvironment.SecurityLog, TestEnvironment.LogonEvent(4625, "198.51.100.20", DateTime.Now));
            for (var i = 0; i < 40 && seen.Count == 0; i++) Thread.Sleep(100);
            lock (seen) Assert.Contains(4625, seen);
        }

        [Fact]
        public void AddressIsForwardedOnlyAfterTheThreshold()
        {
            var cache = new ItemCache(24, 3);
            var alert = new Alert { Address = IpAddressRange.Parse("192.0.2.44"), Time = DateTime.Now };
            cache.Add(alert);
            cache.Add(alert);
            Assert.Empty(cache.FrequentItems);
            cache.Add(alert);
            Assert.Single(cache.FrequentItems);
        }

        [Fact]
        public void WhitelistedAndLocalAddressesAreNotReady()
        {
            Assert.False(NotificationHub.EnsureReady(new IpAddressRange(IPAddress.Loopback)));
            Assert.True(NotificationHub.EnsureReady(IpAddressRange.Parse("192.0.2.45")));
        }

        [Fact]
        public void BlockEntryIsActiveUntilItsEndTime()
        {
            var entry = new CacheEntry { aqq = new Alert { Address = IpAddressRange.Parse("192.0.2.46") }, aqr = DateTime.Now.AddMilliseconds(300) };
            Assert.True(entry.IsActive);
            Thread.Sleep(400);
            Assert.False(entry.IsActive);
            Assert.True(new CacheEntry { aqq = entry.aqq }.IsActive);
        }

        [Fact]
        public void WithoutLicenceFailedLogonsAreNotBlocked()
        {
            TestEnvironment.StartService();
            const string address = "192.0.2.97";
            FileWatcher.Instance.IsWatching = mq.ci_.j;
            try
            {
                for (var i = 0; i < 4; i++)
                    EventLogStandIn.Write(TestEnvironment.SecurityLog, TestEnvironment.LogonEvent(4625, address, DateTime.Now));
                Thread.Sleep(2500);
                Assert.False(TestEnvironment.IsBlocked(address));
            }
            finally
            {
                FileWatcher.Instance.IsWatching = true;
            }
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
        public void FtpLoginRefusalsPastThresholdReachTheBlockDecision()
        {
            TestEnvironment.StartService();
            const string address = "192.0.2.150";
            AppendFtpLog(TestEnvironment.FtpLogs, FtpLog(address, "u1", "u2", "u3"));
            Assert.True(TestEnvironment.WaitFor(() => TestEnvironment.IsBlocked(address)));
        }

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
            const string address = "192.0.2.99", whitelisted = "192.0.2.98";
            PolicyStore.Instance.SetEntries(PolicyStore.Instance.GetEntries().Concat(new[] { new HostEntry { Range = IpAddressRange.Parse(whitelisted), Label = "test" } }).ToArray());
            Assert.True(TestEnvironment.WaitFor(() => PolicyStore.Instance.Contains(IpAddressRange.Parse(whitelisted))), "whitelist");

            // Below the threshold (3 failed logons by default) nothing is blocked.
            for (var i = 0; i < 2; i++)
            {
                EventLogStandIn.Write(TestEnvironment.SecurityLog, TestEnvironment.LogonEvent(4625, whitelisted, DateTime.Now));
                EventLogStandIn.Write(TestEnvironment.SecurityLog, TestEnvironment.LogonEvent(4625, address, DateTime.Now));
            }
            Thread.Sleep(1500);
            Assert.False(TestEnvironment.IsBlocked(address));

            EventLogStandIn.Write(TestEnvironment.SecurityLog, TestEnvironment.LogonEvent(4625, whitelisted, DateTime.Now));
            EventLogStandIn.Write(TestEnvironment.SecurityLog, TestEnvironment.LogonEvent(4625, address, DateTime.Now));
            Assert.True(TestEnvironment.WaitFor(() => TestEnvironment.IsBlocked(address)), "blocked");
            Assert.False(TestEnvironment.IsBlocked(whitelisted));

            // The block time is whole hours in the settings; a block moved to end now is lifted by
            // the service's expiry loop.
            var entry = RecordHub.Instance.Items.Single(x => x.Alert.Address == IpAddressRange.Parse(address));
            NotificationHub.TraceWithTime(entry.Alert, null, DateTime.Now.AddMilliseconds(300), false);
            Assert.True(TestEnvironment.WaitFor(() => !TestEnvironment.IsBlocked(address)));
            Assert.DoesNotContain(RecordHub.Instance.Items, x => x.Alert.Address == IpAddressRange.Parse(address));
        }
    }
}
