/*
 * Hides the leading part of IP addresses in text, but only while FileWatcher.Instance.IsWatching
 * is true; WriteMasked sends the result to Logger.i. MaskAddresses finds candidates with a
 * compiled regex, and MaskMatch checks each one with IPAddress.TryParse, either rewriting it or
 * returning it unchanged.
 */
using System;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Sockets;
using System.Globalization;
using System.Linq;

internal static class IpMasker
{
	private static readonly Regex AddressPattern = new Regex(StringTable.bj(54877), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

	public static string MaskAddresses(string text)
	{
		if (FileWatcher.Instance.IsWatching && !string.IsNullOrEmpty(text))
		{
			return AddressPattern.Replace(text, MaskMatch);
		}
		return text;
	}

	/// <summary>
	/// Characters trimmed from the end of the match end up in text3 and are appended again, so the
	/// surrounding text is preserved.
	/// </summary>
	private static string MaskMatch(Match match)
	{
		var value = match.Value;
		var text2 = value.TrimEnd('.');
		var text = string.Empty;
		if (!IPAddress.TryParse(text2, out var ipAddress))
		{
			text2 = text2.TrimEnd(':');
			// One leading prefix is set aside in text and restored in the result, unless the value
			// also starts with the string tested second.
			if (text2.StartsWith(StringTable.bj(59869)) && !text2.StartsWith(StringTable.bj(59851)))
			{
				text = StringTable.bj(59869);
				text2 = text2.Substring(1);
			}
			if (!IPAddress.TryParse(text2, out ipAddress))
			{
				return value;
			}
		}
		// IPAddress.TryParse accepts short IPv4 forms such as "10.1", so only addresses with
		// exactly three dots are masked.
		if (ipAddress.AddressFamily == AddressFamily.InterNetwork && text2.Count(s => s == '.') != 3)
		{
			return value;
		}
		var text3 = value.Substring(text.Length + text2.Length);
		// IPv4-mapped IPv6 addresses are shown as plain IPv4 and masked the same way.
		if (ipAddress.IsIPv4MappedToIPv6)
		{
			ipAddress = ipAddress.MapToIPv4();
		}
		if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
		{
			var text4 = ipAddress.ToString();
			return text + StringTable.bj(59898) + text4.Substring(text4.IndexOf('.')) + text3;
		}
		var address = ipAddress.GetAddressBytes();
		// Range(4, 4) yields indexes 4 to 7, so bytes 8 to 15, the last four 16-bit groups, are
		// kept, and the first four groups are replaced.
		var values = Enumerable.Range(4, 4).Select(index => (address[index * 2] * 256 + address[index * 2 + 1]).ToString(StringTable.bj(57830), CultureInfo.InvariantCulture));
		return text + StringTable.bj(59876) + string.Join(StringTable.bj(59869), values) + text3;
	}

	public static void WriteMasked(string text)
	{
		Logger.i(MaskAddresses(text));
	}
}
