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
    /// request sent on connect (the watch state and the blocked list), and pushed events. A server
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

        [Fact]
        public void HubGetsTheStatusBlockedListAndPushesFromTheService()
        {
            TestEnvironment.StartService();
            string dir = Scm.NewStateDirectory();
            // The service is registered with another live process first, so the pipe's server
            // (this process) is not the service's process and the connection is refused.
            Scm.Install(dir, "service.exe", 1, ServiceName);

            var status = new ManualResetEventSlim();
            var pushed = new ManualResetEventSlim();
            var answered = new ManualResetEventSlim();
            var added = new ManualResetEventSlim();
            BlockEventArgs list = null, addedList = null;
            Block("198.51.100.90");
            MessageHub.Connected += (s, e) =>
            {
                // As DashboardViewModel.RequestFullRefresh: the watch state and the blocked list.
                MessageHub.SendReset();
                MessageHub.SendClose();
            };
            MessageHub.StateChanged += state => status.Set();
            MessageHub.Login += (s, e) => { list = e; answered.Set(); };
            MessageHub.Logout += (s, e) => { addedList = e; added.Set(); };
            MessageHub.Flushed += (s, e) => pushed.Set();

            MessageHub.StartPoller();
            Thread.Sleep(1500);
            Assert.False(MessageHub.IsRunning);

            Scm.Install(dir, "service.exe", Process.GetCurrentProcess().Id, ServiceName);
            Assert.True(SpinWait.SpinUntil(() => MessageHub.IsRunning, 10000));
            Assert.True(status.Wait(10000));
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
