namespace Tests.P001
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Pipes;
    using System.Threading;
    using Configuration;
    using Xunit;

    /// <summary>
    /// MessageHub and PipeClient against a pipe server that frames like the service's FramedStream
    /// (4-byte length, command byte, UTF-8 body): a request is answered, an event is pushed, and a
    /// server that is not the service's process is refused.
    /// </summary>
    [Collection("scm")]
    public class PipeClientTests
    {
        // The service's name as PipeClient asks the service manager for it.
        private static readonly string ServiceName = StringLookup.dna(7914);

        private static readonly long Date = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc).ToBinary();

        [Fact]
        public void HubGetsTheBlockedListAndPushedEventsFromTheServicePipe()
        {
            string dir = Scm.NewStateDirectory();
            int self = Process.GetCurrentProcess().Id;
            // The service is registered with another live process first, so the pipe's server
            // (this process) is not the service's process and the connection is refused.
            Scm.Install(dir, "service.exe", 1, ServiceName);

            var answered = new ManualResetEventSlim();
            var pushed = new ManualResetEventSlim();
            BlockEventArgs list = null, removed = null;
            MessageHub.Login += (s, e) => { list = e; answered.Set(); };
            MessageHub.Logout += (s, e) => { removed = e; pushed.Set(); };

            var server = new Thread(Serve) { IsBackground = true };
            server.Start();

            MessageHub.StartPoller();
            Thread.Sleep(1500);
            Assert.False(MessageHub.IsRunning);

            Scm.Install(dir, "service.exe", self, ServiceName);
            Assert.True(SpinWait.SpinUntil(() => MessageHub.IsRunning, 10000));

            MessageHub.SendClose();
            Assert.True(answered.Wait(10000));
            Assert.Equal(2, list.Entries.Length);
            Assert.Equal("203.0.113.7", list.Entries[0].Target.Host.ToString());
            Assert.Equal("user1", list.Entries[0].Target.UserName);
            Assert.Equal("198.51.100.0-198.51.100.255", list.Entries[1].Target.Host.ToRangeString());

            Assert.True(pushed.Wait(10000));
            Assert.Single(removed.Entries);
            Assert.Equal(list.Entries[0], removed.Entries[0]);

            bool? watching = null;
            MessageHub.StateChanged += state => watching = state;
            MessageHub.SendReset();
            Assert.True(SpinWait.SpinUntil(() => watching.HasValue, 10000));
            Assert.True(watching.Value);
            Scm.Remove(dir);
        }

        /// <summary>
        /// Accepts clients until one sends requests: the list of blocked items (64) gets its reply
        /// (65) and then the removal of an item (67) is pushed; the watch state (32) is answered
        /// with 33.
        /// </summary>
        private static void Serve()
        {
            while (true)
            {
                using (var pipe = new NamedPipeServerStream(BinaryFraming.Header, PipeDirection.InOut, 4, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    pipe.WaitForConnection();
                    try
                    {
                        while (true)
                        {
                            BinaryFraming.TryDecodePrefix(BinaryFraming.ReadFrame(pipe), out byte command, out string body);
                            if (command == 64)
                            {
                                // The block list in its XML form (version 1: one address; version 2: a range).
                                string first = "<Block><Address>203.0.113.7</Address><BlockDate>" + Date + "</BlockDate><Protocol>RDP</Protocol><Username>user1</Username></Block>";
                                string second = "<Block><Version>2</Version><Address>198.51.100.0/24</Address><BlockDate>" + Date + "</BlockDate></Block>";
                                BinaryFraming.WriteFrame(pipe, BinaryFraming.EncodeWithPrefix(65, "<Blocks>" + first + second + "</Blocks>"));
                                BinaryFraming.WriteFrame(pipe, BinaryFraming.EncodeWithPrefix(67, "<Blocks>" + first + "</Blocks>"));
                            }
                            else if (command == 32)
                            {
                                BinaryFraming.WriteFrame(pipe, BinaryFraming.EncodeWithPrefix(33, StringDecoder.Decode(12943)));
                            }
                        }
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }
    }
}
