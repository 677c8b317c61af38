using System;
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
        private static readonly object StartLock = new object();

        private static bool started;

        private static string PipeName => StringTable.bj(24918);

        public ServicePipeTests()
        {
            TestEnvironment.Init();
            lock (StartLock)
            {
                if (!started)
                {
                    var service = new ProtectionService();
                    typeof(ProtectionService).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { new string[0] });
                    started = true;
                }
            }
        }

        private static List<KeyValuePair<byte, string>> Call(byte code, string body = "", byte expect = 0)
        {
            var replies = new List<KeyValuePair<byte, string>>();
            using (var client = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
            {
                client.Connect(5000);
                FramedStream.WriteFrame(client, new[] { code }.Concat(Encoding.UTF8.GetBytes(body)).ToArray());
                var deadline = DateTime.Now.AddSeconds(5);
                while (DateTime.Now < deadline)
                {
                    var frame = FramedStream.ReadFrame(client);
                    var reply = new KeyValuePair<byte, string>(frame[0], Encoding.UTF8.GetString(frame, 1, frame.Length - 1));
                    replies.Add(reply);
                    // Log lines (210) are pushed to every client; the reply to the request is the
                    // other frame.
                    if (reply.Key != 210 || expect == 210)
                    {
                        break;
                    }
                }
            }
            return replies;
        }

        private static KeyValuePair<byte, string> Reply(byte code, string body = "") => Call(code, body).Last();

        [Fact]
        public void ServiceStartsItsMonitorAndPipeServer()
        {
            // The monitor's engines are built when the service starts: the RDP engine (default
            // settings) listens to the Security log.
            Assert.NotNull(BlockMonitorService.Instance);
            Assert.Contains(Logger.Entries, e => e.ToString().Contains(StringTable.Get(50622)));
            Assert.Equal(81, Reply(80).Key);
        }

        [Fact]
        public void WhitelistAndBlacklistSnapshotsAnswer()
        {
            var whitelist = Reply(80);
            Assert.Equal(81, whitelist.Key);
            Assert.Contains("positionals", whitelist.Value);
            Assert.Equal(97, Reply(96).Key);
        }

        [Fact]
        public void LogIsAppendedAndRead()
        {
            var entry = new CacheEntry4(Phase.Value0, "pipe test line " + Guid.NewGuid().ToString("N"));
            var before = Logger.Entries.Length;
            Call(210, new EntriesEventArgs(new[] { entry }).Render());
            Thread.Sleep(300);
            Assert.True(Logger.Entries.Length > before);
            Assert.Equal(209, Reply(208).Key);
        }

        [Fact]
        public void UnknownCommandGetsAnError()
        {
            Assert.Equal(1, Reply(250).Key);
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
            Assert.Equal(81, Reply(80).Key);
        }

        [Fact]
        public void NonElevatedClientMaySendOnlyUserCommands()
        {
            if (!File.Exists("/usr/bin/python3") || !File.Exists("/usr/bin/su"))
            {
                return;
            }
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

        [Fact(Skip = "Blocked: the blocked list (64), block (66), unblock (68/70) and list changes (82/84/98/100) go through RecordHub, whose SnapshotBuilder cannot be created (GUIDs behind hidden strings).")]
        public void BlockedListAnswers()
        {
            Assert.Equal(65, Reply(64).Key);
        }
    }
}
