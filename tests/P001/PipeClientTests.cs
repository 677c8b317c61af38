namespace Tests.P001
{
    using System;
    using System.Diagnostics;
    using System.IO.Pipes;
    using System.Threading;
    using Configuration;
    using Tests.P002;
    using Xunit;

    /// <summary>
    /// MessageHub and PipeClient against the service's pipe command server (002, started in this
    /// process as the P002 tests start it), used as DashboardViewModel uses them: connect, a
    /// request sent on connect, and a pushed event. A server that is not the service's process is
    /// refused.
    /// </summary>
    [Collection("scm")]
    public class PipeClientTests
    {
        // The service's name as PipeClient asks the service manager for it.
        private static readonly string ServiceName = StringLookup.dna(7914);

        [Fact]
        public void HubGetsTheStatusAndPushesFromTheService()
        {
            TestEnvironment.StartService();
            string dir = Scm.NewStateDirectory();
            // The service is registered with another live process first, so the pipe's server
            // (this process) is not the service's process and the connection is refused.
            Scm.Install(dir, "service.exe", 1, ServiceName);

            var status = new ManualResetEventSlim();
            var pushed = new ManualResetEventSlim();
            MessageHub.Connected += (s, e) =>
            {
                // As DashboardViewModel.RequestFullRefresh: the watch state. (The blocked list, 64,
                // is answered in a body that BlockEventArgs.Parse does not read yet.)
                MessageHub.SendReset();
            };
            MessageHub.StateChanged += state => status.Set();
            MessageHub.Flushed += (s, e) => pushed.Set();

            MessageHub.StartPoller();
            Thread.Sleep(1500);
            Assert.False(MessageHub.IsRunning);

            Scm.Install(dir, "service.exe", Process.GetCurrentProcess().Id, ServiceName);
            Assert.True(SpinWait.SpinUntil(() => MessageHub.IsRunning, 10000));
            Assert.True(status.Wait(10000));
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
