using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests.P002
{
    /// <summary>
    /// The service as the program joins it to ServiceBase.Run, and its pipe command server reached
    /// through a real named-pipe client.
    /// </summary>
    [Collection("P002")]
    public class ServicePipeTests
    {
        private static string PipeName => StringTable.bj(24918);

        public ServicePipeTests()
        {
            TestEnvironment.StartService();
        }

        /// <summary>
        /// One client connection: frames are sent as FramedStream writes them and every frame the
        /// server sends (replies and pushes) is queued for Next.
        /// </summary>
        private sealed class Client : IDisposable
        {
            private readonly NamedPipeClientStream pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);

            private readonly BlockingCollection<KeyValuePair<byte, string>> frames = new BlockingCollection<KeyValuePair<byte, string>>();

            public Client()
            {
                pipe.Connect(5000);
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var frame = FramedStream.ReadFrame(pipe);
                            frames.Add(new KeyValuePair<byte, string>(frame[0], Encoding.UTF8.GetString(frame, 1, frame.Length - 1)));
                        }
                    }
                    catch (Exception)
                    {
                        frames.CompleteAdding();
                    }
                }) { IsBackground = true }.Start();
            }

            public Client Send(byte code, string body = "")
            {
                FramedStream.WriteFrame(pipe, new[] { code }.Concat(Encoding.UTF8.GetBytes(body ?? string.Empty)).ToArray());
                return this;
            }

            /// <summary>
            /// The next frame with one of the codes (others are skipped); code 0 when none comes in
            /// time.
            /// </summary>
            public KeyValuePair<byte, string> Next(params byte[] codes)
            {
                var deadline = DateTime.Now.AddSeconds(5);
                while (DateTime.Now < deadline)
                {
                    if (frames.TryTake(out var frame, 100) && codes.Contains(frame.Key))
                    {
                        return frame;
                    }
                    if (frames.IsCompleted)
                    {
                        break;
                    }
                }
                return default(KeyValuePair<byte, string>);
            }

            public void Dispose() => pipe.Dispose();
        }

        /// <summary>
        /// Sends one request on a new connection and returns the reply (the error reply 1 or the
        /// expected code).
        /// </summary>
        private static KeyValuePair<byte, string> Reply(byte code, string body, byte expect)
        {
            using (var client = new Client())
            {
                return client.Send(code, body).Next(1, expect);
            }
        }

        private static string Alerts(params Alert[] alerts) => new PayloadEnvelope(alerts).ToJson();

        private static Alert NewAlert(string address, LabelKind kind = LabelKind.a) => new Alert { Address = IpAddressRange.Parse(address), Mode = kind };

        [Fact]
        public void BlockListBlockAndUnblock()
        {
            using (var listener = new Client())
            {
                Assert.Equal(81, listener.Send(80).Next(81).Key);

                Assert.Equal(74, Reply(66, Alerts(NewAlert("198.51.100.66")), 74).Key);
                Assert.Contains(ItemsEventArgs.b(listener.Next(67).Value).Items, x => x.Alert.Address == IpAddressRange.Parse("198.51.100.66"));
                Assert.True(TestEnvironment.IsBlocked("198.51.100.66"));

                var list = Reply(64, "", 65);
                Assert.Equal(65, list.Key);
                var entry = ItemsEventArgs.b(list.Value).Items.Single(x => x.Alert.Address == IpAddressRange.Parse("198.51.100.66"));

                Assert.Equal(75, Reply(68, new ItemsEventArgs(new[] { entry }).a(), 75).Key);
                Assert.Contains(ItemsEventArgs.b(listener.Next(69).Value).Items, x => x.Alert.Address == IpAddressRange.Parse("198.51.100.66"));
                Assert.False(TestEnvironment.IsBlocked("198.51.100.66"));
                Assert.DoesNotContain(ItemsEventArgs.b(Reply(64, "", 65).Value).Items, x => x.Alert.Address == IpAddressRange.Parse("198.51.100.66"));
            }
        }

        [Fact]
        public void UnblockByKindAndAll()
        {
            Assert.Equal(74, Reply(66, Alerts(NewAlert("198.51.100.70", LabelKind.b), NewAlert("198.51.100.71", LabelKind.c)), 74).Key);
            Assert.True(TestEnvironment.IsBlocked("198.51.100.70") && TestEnvironment.IsBlocked("198.51.100.71"));

            Assert.Equal(71, Reply(70, ((int)LabelKind.b).ToString(), 71).Key);
            Assert.False(TestEnvironment.IsBlocked("198.51.100.70"));
            Assert.True(TestEnvironment.IsBlocked("198.51.100.71"));

            Assert.Equal(71, Reply(70, ((int)LabelKind.d).ToString(), 71).Key);
            Assert.Empty(RecordHub.Instance.Items);
            Assert.Empty(TestEnvironment.Filters());
        }

        [Fact]
        public void WhitelistGetSetAdd()
        {
            Assert.Equal(74, Reply(66, Alerts(NewAlert("198.51.100.84"), NewAlert("203.0.113.84")), 74).Key);
            var snapshot = new HostSnapshot(new[] { new HostEntry("203.0.113.80", "first") }).ToJson();
            Assert.Equal(83, Reply(82, snapshot, 83).Key);
            Assert.Contains("first", Reply(80, "", 81).Value);

            using (var client = new Client())
            {
                // 84 has no reply; the next request on the same connection is answered after it.
                client.Send(84, IpAddressRange.Parse("203.0.113.84").ToJson());
                Assert.Equal(81, client.Send(80).Next(81).Key);
            }
            var entries = HostSnapshot.Parse(Reply(80, "", 81).Value).Entries.Select(x => x.Range).ToArray();
            Assert.Contains(IpAddressRange.Parse("203.0.113.80"), entries);
            Assert.Contains(IpAddressRange.Parse("203.0.113.84"), entries);
            Assert.True(TestEnvironment.WaitFor(() => PolicyStore.Instance.Contains(IpAddressRange.Parse("203.0.113.84"))));
            // The change lifts the block the whitelist now covers and keeps the other one in the
            // firewall; taking the service's lock waits until it has finished handling the change.
            Assert.True(TestEnvironment.WaitFor(() => !TestEnvironment.IsBlocked("203.0.113.84")));
            lock (Holder.SyncRoot)
            {
                Assert.True(TestEnvironment.IsBlocked("198.51.100.84"));
            }
            // An entry of the older XML list keeps its block's prefix.
            Assert.Equal(IpAddressRange.Parse("10.0.0.0/24"), HostSnapshot.Parse("<l><e><CIDR>10.0.0.0/24</CIDR></e></l>").Entries.Single().Range);
        }

        [Fact]
        public void BlacklistGetSetAddBlocksTheAddresses()
        {
            var snapshot = new HostSnapshot(new[] { new HostEntry("203.0.113.96", "listed") }).ToJson();
            Assert.Equal(99, Reply(98, snapshot, 99).Key);
            Assert.Contains("listed", Reply(96, "", 97).Value);
            Assert.True(TestEnvironment.IsBlocked("203.0.113.96"));

            using (var client = new Client())
            {
                client.Send(100, IpAddressRange.Parse("203.0.113.100").ToJson());
                Assert.Equal(97, client.Send(96).Next(97).Key);
            }
            Assert.True(TestEnvironment.IsBlocked("203.0.113.100"));

            var request = new ClientMessage { Id = "r1", Items = new[] { new HostEntry("203.0.113.101", "added"), new HostEntry("203.0.113.96", "again") } };
            var response = ClientMessage.FromJson(Reply(101, request.ToJson(), 102).Value);
            Assert.Equal("r1", response.Id);
            Assert.Equal(1, response.Revision);
            Assert.True(TestEnvironment.IsBlocked("203.0.113.101"));

            // An empty list takes the blacklist's blocks away.
            Assert.Equal(99, Reply(98, new HostSnapshot(new HostEntry[0]).ToJson(), 99).Key);
            Assert.False(TestEnvironment.IsBlocked("203.0.113.96"));
        }

        [Fact]
        public void AuditPolicyIsEnforcedAndReadBack()
        {
            var before = AuditPolicy.Query();
            Assert.False(before.SuccessAuditing || before.FailureAuditing);
            using (var client = new Client())
            {
                // 36 has no reply; the next request on the same connection is answered after it.
                client.Send(36);
                Assert.Equal(81, client.Send(80).Next(81).Key);
            }
            var after = AuditPolicy.Query();
            Assert.True(after.SuccessAuditing && after.FailureAuditing);
        }

        [Fact]
        public void MalformedFrameClosesTheConnection()
        {
            using (var client = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
            {
                client.Connect(5000);
                client.Write(BitConverter.GetBytes(0), 0, 4);
                client.Flush();
                var buffer = new byte[4];
                var read = 0;
                var deadline = DateTime.Now.AddSeconds(5);
                while (DateTime.Now < deadline)
                {
                    read = client.Read(buffer, 0, 4);
                    if (read == 0) break;
                    // Pushed log frames may still arrive before the server closes the connection.
                    var length = BitConverter.ToInt32(buffer, 0);
                    var skip = new byte[length];
                    for (var got = 0; got < length;) got += client.Read(skip, got, length - got);
                }
                Assert.Equal(0, read);
            }
            // The server keeps serving other clients.
            Assert.Equal(81, Reply(80, "", 81).Key);
        }

        [Fact]
        public void NonElevatedClientMaySendOnlyUserCommands()
        {
            // A client running as the unprivileged user "nobody": 80 is a user command, 70 is not.
            var script = "import socket,struct,sys\n" +
                         "def call(code):\n" +
                         " s=socket.socket(socket.AF_UNIX,socket.SOCK_STREAM); s.connect('" + Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + PipeName) + "')\n" +
                         " d=bytes([code,0x33]); s.sendall(struct.pack('<i',len(d))+d)\n" +
                         " while True:\n" +
                         "  n=struct.unpack('<i',s.recv(4,socket.MSG_WAITALL))[0]; b=s.recv(n,socket.MSG_WAITALL)\n" +
                         "  if b[0]!=210: return b[0]\n" +
                         "print(call(80), call(70))\n";
            var file = Path.Combine(TestEnvironment.Root, "client.py");
            File.WriteAllText(file, script);
            var info = new ProcessStartInfo("/usr/bin/su", "nobody -s /bin/sh -c \"/usr/bin/python3 " + file + "\"") { RedirectStandardOutput = true, UseShellExecute = false };
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit(10000);
                Assert.Equal("81 1", output);
            }
        }
    }
}
