extern alias library;
using System.Linq;
using System.Net;
using Xunit;

using IpRange = library::IpRange;
using IpNumber = library::IpNumber;
using IpBlock = library::IpBlock;

namespace Tests.P004
{
    public class IpRangeTests
    {
        [Fact]
        public void StartEndRangeSplitsIntoCidrBlocks()
        {
            var range = IpRange.Parse("10.0.0.1-10.0.0.20");
            Assert.True(range.IsValidRange);
            Assert.Equal(new IpNumber(20), range.Size);
            Assert.Equal(32, range.PrefixLength);

            var blocks = IpBlock.EnumerateRange(IPAddress.Parse("10.0.0.1"), IPAddress.Parse("10.0.0.20")).Select(b => b.ToShortString());
            Assert.Equal(new[] { "10.0.0.1", "10.0.0.2/31", "10.0.0.4/30", "10.0.0.8/29", "10.0.0.16/30", "10.0.0.20" }, blocks);
        }

        [Fact]
        public void CidrAndSingleAddressParse()
        {
            var cidr = IpRange.Parse("192.168.1.77/22");
            Assert.Equal(IPAddress.Parse("192.168.0.0"), library::IpAddressConverter.ToIpAddress(cidr.Start));
            Assert.Equal(IPAddress.Parse("192.168.3.255"), library::IpAddressConverter.ToIpAddress(cidr.End));
            Assert.Equal(22, cidr.PrefixLength);
            Assert.True(cidr.Contains(IpRange.Parse("192.168.2.1")));
            Assert.False(cidr.Contains(IpRange.Parse("192.168.4.0")));

            Assert.False(cidr.Contains(IpRange.Parse("192.168.3.0-192.168.4.10")));

            var single = IpRange.ParseHost("203.0.113.5:8080");
            Assert.False(single.HasEnd);
            Assert.True(single.Contains(single));
            Assert.Equal(new IpNumber(1), single.Size);
            Assert.Equal(single, IpRange.FromJson(single.ToJson()));
        }

        [Fact]
        public void Ipv6RangeKeepsUpperBits()
        {
            var range = IpRange.Parse("2001:db8::/126");
            Assert.True(range.IsIpv6);
            Assert.Equal(new IpNumber(4), range.Size);
            Assert.Equal(IPAddress.Parse("2001:db8::3"), library::IpAddressConverter.ToIpAddress(range.End));
            Assert.Equal(range, IpRange.FromJson(range.ToJson()));
        }

        [Theory]
        [InlineData("10.0.0.300")]
        [InlineData("10.0.0.0/33")]
        [InlineData("")]
        [InlineData("10.0.0.50-10.0.0.10")]
        public void MalformedRangeIsInvalid(string text)
        {
            Assert.False(IpRange.Parse(text).IsValidRange);
        }
    }
}
