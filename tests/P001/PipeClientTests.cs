namespace Tests.P001
{
    using System;
    using System.Diagnostics;
    using System.IO.Pipes;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Configuration;
    using Tests.P002;
    using Xunit;

    /// <summary>
    /// MessageHub and PipeClient against the service's pipe command server (002, started in this
    /// process as the P002 tests start it), used as DashboardViewModel uses them: connect, a
    /// request sent on connect (the blocked list), and pushed events. A server
    /// that is not the service's process is refused.
    /// </summary>
    [Collection("scm")]
    public class PipeClientTests
    {
        // The service's name as PipeClient asks the service manager for it.
        private static readonly string ServiceName = StringLookup.dna(7914);

        // Blocks the address through the service's pipe (command 66, acknowledged with 74 after the
        // push 67 that every client gets).
        private static void Block(string address)
        {
            using (var pipe = new NamedPipeClientStream(".", BinaryFraming.Header, PipeDirection.InOut))
            {
                pipe.Connect(5000);
                var alerts = new PayloadEnvelope(new[] { new Alert { Address = IpAddressRange.Parse(address), Account = "user1" } }).ToJson();
                BinaryFraming.WriteFrame(pipe, new byte[] { 66 }.Concat(Encoding.UTF8.GetBytes(alerts)).ToArray());
                while (BinaryFraming.ReadFrame(pipe)[0] != 74)
                {
                }
            }
        }

        // Connects the hub to the service started in this process, as the service's own process.
        private static string Connect()
        {
            TestEnvironment.StartService();
            string dir = Scm.NewStateDirectory();
            Scm.Install(dir, "service.exe", Process.GetCurrentProcess().Id, ServiceName);
            MessageHub.StartPoller();
            Assert.True(SpinWait.SpinUntil(() => MessageHub.IsRunning, 10000));
            return dir;
        }

        [Fact]
        public void UnblockFromTheGridLiftsTheBlock()
        {
            string dir = Connect();
            Block("198.51.100.92");
            Assert.True(TestEnvironment.WaitFor(() => TestEnvironment.IsBlocked("198.51.100.92")));
            // The grid's rows come from the blocked list (65); unblocking sends their entries (68).
            BlockEventArgs list = null;
            var answered = new ManualResetEventSlim();
            EventHandler<BlockEventArgs> onList = (s, e) => { list = e; answered.Set(); };
            MessageHub.Login += onList;
            MessageHub.SendClose();
            Assert.True(answered.Wait(10000));
            MessageHub.Login -= onList;
            MessageHub.SendEntries(list.Entries.Where(x => x.Target.Host.ToString() == "198.51.100.92").ToArray());
            Assert.True(TestEnvironment.WaitFor(() => !TestEnvironment.IsBlocked("198.51.100.92")));
            Scm.Remove(dir);
        }

        [Fact]
        public void EventLogWindowBlockListAddsTheAddressesToTheBlacklist()
        {
            string dir = Connect();
            // As EventLogWindow sends the addresses of its block dialog (the id's format is a hidden
            // string, so the id is formatted here), then the blacklist as its editor reads it (96).
            MessageHub.SendFrame(new SyncMessage { RequestId = Guid.NewGuid().ToString(), Hosts = new[] { new HostEntry("203.0.113.7", null), new HostEntry("203.0.113.8", null) } });
            HostListMessage blacklist = null;
            var answered = new ManualResetEventSlim();
            EventHandler<HostListMessage> onList = (s, e) => { blacklist = e; answered.Set(); };
            MessageHub.Fetch += onList;
            MessageHub.SendFlush();
            Assert.True(answered.Wait(10000));
            MessageHub.Fetch -= onList;
            Assert.Equal(2, blacklist.Hosts.Count(x => x.Range.ToString() == "203.0.113.7" || x.Range.ToString() == "203.0.113.8"));
            Scm.Remove(dir);
        }

        [Fact]
        public void HubGetsTheBlockedListAndPushesFromTheService()
        {
            TestEnvironment.StartService();
            string dir = Scm.NewStateDirectory();
            // The service is registered with another live process first, so the pipe's server
            // (this process) is not the service's process and the connection is refused.
            Scm.Install(dir, "service.exe", 1, ServiceName);

            var pushed = new ManualResetEventSlim();
            var answered = new ManualResetEventSlim();
            var added = new ManualResetEventSlim();
            BlockEventArgs list = null, addedList = null;
            Block("198.51.100.90");
            MessageHub.Connected += (s, e) =>
            {
                // As DashboardViewModel.RequestFullRefresh: the blocked list. (The watch state, 32,
                // is answered with a hidden string that 001 compares with another one.)
                MessageHub.SendClose();
            };
            MessageHub.Login += (s, e) => { list = e; answered.Set(); };
            MessageHub.Logout += (s, e) => { addedList = e; added.Set(); };
            MessageHub.Flushed += (s, e) => pushed.Set();

            MessageHub.StartPoller();
            // The hub is shared by the tests of this class; a connection left by another is closed.
            MessageHub.Shutdown();
            Thread.Sleep(1500);
            Assert.False(MessageHub.IsRunning);

            Scm.Install(dir, "service.exe", Process.GetCurrentProcess().Id, ServiceName);
            Assert.True(SpinWait.SpinUntil(() => MessageHub.IsRunning, 10000));
            Assert.True(answered.Wait(10000));
            var entry = list.Entries.Single(x => x.Target.Host.ToString() == "198.51.100.90");
            Assert.Equal("user1", entry.Target.UserName);
            // A block made while connected is pushed (67).
            Block("198.51.100.91");
            Assert.True(added.Wait(10000));
            Assert.Contains(addedList.Entries, x => x.Target.Host.ToString() == "198.51.100.91");
            // Another client's "settings applied" (52) is pushed to this one.
            using (var other = new NamedPipeClientStream(".", BinaryFraming.Header, PipeDirection.InOut))
            {
                other.Connect(5000);
                BinaryFraming.WriteFrame(other, new byte[] { 52 });
                Assert.True(pushed.Wait(10000));
            }
            Scm.Remove(dir);
        }
    }
}
