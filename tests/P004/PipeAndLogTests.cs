extern alias library;
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Xunit;

using ResourceStringTable = library::ResourceStringTable;
using FramedStreamChannel = library::FramedStreamChannel;
using LogEntriesEventArgs = library::LogEntriesEventArgs;
using LogEntry = library::LogEntry;
using co = library::co;

namespace Tests.P004
{
    public class PipeAndLogTests
    {
        [Fact]
        public void FrameWrittenAndReadBackOverNamedPipe()
        {
            string name = "p004-" + Guid.NewGuid().ToString("N");
            using (var server = new NamedPipeServerStream(name, PipeDirection.InOut))
            {
                var channel = new FramedStreamChannel();
                byte[] received = null;
                var gotFrame = new ManualResetEventSlim();
                var closed = new ManualResetEventSlim();
                channel.MessageReceived += data => { received = data; gotFrame.Set(); };
                channel.Closed += () => closed.Set();

                var accept = server.BeginWaitForConnection(null, null);
                channel.Connect(name, 5000);
                server.EndWaitForConnection(accept);
                Assert.True(channel.IsConnected);

                byte[] frame = Encoding.UTF8.GetBytes("\u0040hello");
                server.Write(BitConverter.GetBytes(frame.Length), 0, 4);
                server.Write(frame, 0, frame.Length);
                server.Flush();
                Assert.True(gotFrame.Wait(5000));
                Assert.Equal(frame, received);

                // A length that arrives in two parts is read whole.
                gotFrame.Reset();
                received = null;
                server.Write(BitConverter.GetBytes(frame.Length), 0, 2);
                server.Flush();
                Thread.Sleep(200);
                server.Write(BitConverter.GetBytes(frame.Length), 2, 2);
                server.Write(frame, 0, frame.Length);
                server.Flush();
                Assert.True(gotFrame.Wait(5000));
                Assert.Equal(frame, received);

                channel.WriteFrame(new byte[] { 66, 1, 2 });
                var header = new byte[4];
                Assert.Equal(4, server.Read(header, 0, 4));
                var body = new byte[BitConverter.ToInt32(header, 0)];
                Assert.Equal(3, server.Read(body, 0, body.Length));
                Assert.Equal(new byte[] { 66, 1, 2 }, body);

                server.Disconnect();
                Assert.True(closed.Wait(5000));
                Assert.False(channel.IsConnected);
            }
        }

        [Fact]
        public void LogEntryFromXmlAndText()
        {
            string message = "failed login <admin>";
            long when = new DateTime(2026, 1, 2, 3, 4, 5).ToBinary();
            string Element(int id, object value) => "<" + ResourceStringTable.GetString(id) + ">" + value + "</" + ResourceStringTable.GetString(id) + ">";
            string xml = "<entry>" + Element(28192, 2) + Element(28194, Convert.ToBase64String(Encoding.UTF8.GetBytes(message))) + Element(28196, when) + "</entry>";

            var list = LogEntriesEventArgs.FromXmlList("<list>" + xml + xml + "</list>");
            Assert.Equal(2, list.Entries.Length);
            var entry = list.Entries[0];
            Assert.Equal(co.c, entry.Kind);
            Assert.EndsWith(message, entry.ToString());

            Assert.Same(LogEntry.Empty, LogEntry.Parse("[x] too short"));
            Assert.ThrowsAny<Exception>(() => LogEntry.FromXml("<entry>" + Element(28192, "two") + "</entry>"));
        }
    }
}
