namespace Tests.P001
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using Configuration;
    using Xunit;

    /// <summary>
    /// Rules the verbs and the pipe client rest on: the relaunch arguments, the pipe's framing
    /// and the 128-bit address numbers.
    /// </summary>
    public class RelaunchAndFramingRulesTests
    {
        private static readonly string Key = GlobalConstants.LaunchParameters.ParentProcessPIDKey;

        [Fact]
        public void RelaunchArgumentsNeedKeyPidModeAndCount()
        {
            Assert.Equal(GridColumn.Rule, RelaunchHelper.GetRelaunchMode(new[] { Key, "42", "8", "3" }));
            Assert.Equal(3, RelaunchHelper.GetRelaunchCount(new[] { Key, "42", "8", "3" }));

            // Wrong key, mode outside 0..9, signs, a non-positive pid or another count of arguments
            // fall back to the default mode and count.
            foreach (string[] args in new[]
            {
                new[] { "other", "42", "8", "3" },
                new[] { Key, "42", "10", "3" },
                new[] { Key, "42", "-1", "3" },
                new[] { Key, "0", "8", "3" },
                new[] { Key, "42", "8", "+3" },
                new[] { Key, "42", "8" },
                new[] { Key, "42", "8", "3", "4" },
                null
            })
            {
                Assert.Equal(GridColumn.Address, RelaunchHelper.GetRelaunchMode(args));
                Assert.Equal(0, RelaunchHelper.GetRelaunchCount(args));
            }
        }

        [Fact]
        public void WaitForParentExitWaitsUntilTheParentEnds()
        {
            // A live parent is waited for until it ends; a gone one is not.
            using (var parent = Process.Start(new ProcessStartInfo("sleep", "1") { UseShellExecute = false }))
            {
                RelaunchHelper.WaitForParentExit(new[] { Key, parent.Id.ToString(), "1", "0" });
                Assert.True(parent.HasExited);
            }
            var watch = Stopwatch.StartNew();
            RelaunchHelper.WaitForParentExit(new[] { Key, int.MaxValue.ToString(), "1", "0" });
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void FramesCarryLengthCommandAndUtf8Text()
        {
            byte[] body = BinaryFraming.EncodeWithPrefix(7, "ab\u00e9");
            Assert.Equal(new byte[] { 7, (byte)'a', (byte)'b', 0xC3, 0xA9 }, body);
            Assert.Equal(new byte[] { 64 }, BinaryFraming.EncodeWithPrefix(64, null));

            var stream = new MemoryStream();
            BinaryFraming.WriteFrame(stream, body);
            Assert.Equal(BitConverter.GetBytes(5), stream.ToArray().AsSpanPrefix(4));
            stream.Position = 0;
            Assert.True(BinaryFraming.TryDecodePrefix(BinaryFraming.ReadFrame(stream), out byte command, out string text));
            Assert.Equal(7, command);
            Assert.Equal("ab\u00e9", text);
            Assert.Throws<EndOfStreamException>(() => BinaryFraming.ReadFrame(stream));
            Assert.False(BinaryFraming.TryDecodePrefix(new byte[0], out _, out _));
            Assert.Throws<InvalidDataException>(() => BinaryFraming.WriteFrame(new MemoryStream(), new byte[0]));

            // A length below one or a cut body is refused.
            Assert.Throws<InvalidDataException>(() => BinaryFraming.ReadFrame(new MemoryStream(BitConverter.GetBytes(0))));
            var cut = new MemoryStream();
            cut.Write(BitConverter.GetBytes(10), 0, 4);
            cut.Write(new byte[3], 0, 3);
            cut.Position = 0;
            Assert.Throws<IOException>(() => BinaryFraming.ReadFrame(cut));
        }

        [Fact]
        public void AddressNumbersAdd128Bits()
        {
            SortKey.k(out SortKey max64, ulong.MaxValue, 0);
            SortKey sum = max64 + 1ul;
            Assert.Equal(0ul, sum.cc);
            Assert.Equal(1ul, sum.cd);
            Assert.Equal(max64, sum - 1ul);
            Assert.True(sum > max64);
            Assert.Equal("18446744073709551616", sum.ToString());

            var range = IpRange.Parse("10.0.0.0/30");
            Assert.Equal((SortKey)4ul, range.AddressCount);
            Assert.Equal(IPAddress.Parse("10.0.0.3"), IpAddressHelper.GetIpAddress(range.End));
            Assert.Equal("1", new IpRange(IPAddress.Parse("2001:db8::1")).AddressCount.l("N0"));
            // The blocked list's address filter holds only the ranges that lie within it.
            Assert.False(range.Contains(IpRange.Parse("10.0.0.0/24")));
        }

        [Fact]
        public void UiLogHoldsOneEntryALine()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var log = new LogFile(folder);
            log.WriteEntry("first", null, false);
            log.WriteEntry("second", null, false);
            Assert.Equal(2, File.ReadAllLines(Path.Combine(folder, "ui.log")).Length);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void PortListsParseWithDefaults()
        {
            Assert.Equal(new ushort[] { 80, 443 }, ShortArrayCodec.Parse("80, 443", null));
            Assert.Equal(new ushort[] { 3389 }, ShortArrayCodec.Parse(" ", new ushort[] { 3389 }));
            Assert.Empty(ShortArrayCodec.Parse("80,x", new ushort[] { 3389 }));
            Assert.Equal("80, 443", ShortArrayCodec.Format(new ushort[] { 80, 443 }));
        }
    }

    internal static class ArrayPrefix
    {
        public static byte[] AsSpanPrefix(this byte[] bytes, int count)
        {
            var prefix = new byte[count];
            Array.Copy(bytes, prefix, count);
            return prefix;
        }
    }
}
