/*
 * Pulls IP addresses out of free text, such as pasted lists or log lines. Every run of hex digits,
 * colons and dots is taken as a candidate. A candidate is dropped if it is followed by a slash and
 * a digit, if it has an IPv4 port that is not a valid port number, or if the system parser rejects
 * it. IPv4 candidates are also dropped unless they have exactly four dotted decimal parts.
 * Survivors are converted to canonical text and de-duplicated, and the result keeps the order in
 * which each address first appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Configuration
{
    /// <summary>
    /// Extracts and canonicalises IPv4/IPv6 addresses from arbitrary text. Addresses followed
    /// by a prefix length (address/bits) are skipped and IPv4 port suffixes are dropped.
    /// </summary>
    internal static class IpAddressExtractor
    {
        private static readonly Regex candidatePattern = new Regex(@"[0-9A-Fa-f:.]+", RegexOptions.Compiled);

        public static string[] ExtractIpAddresses(string text)
        {
            List<string> valid = new List<string>();
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (System.Text.RegularExpressions.Match match in candidatePattern.Matches(text ?? string.Empty))
            {
                int end = match.Index + match.Length;
                if (end + 1 < text.Length && '/' == text[end] && '0' <= text[end + 1] && text[end + 1] <= '9')
                {
                    // A network range, not a single address.
                    continue;
                }

                string candidate = match.Value.TrimEnd('.');

                int colon = candidate.IndexOf(':');
                // Exactly one colon, not in first position, plus a dot means IPv4 with a port.
                // IPv6 forms always have two or more colons, so they never take this path.
                if (colon > 0 && colon == candidate.LastIndexOf(':') && candidate.IndexOf('.') >= 0)
                {
                    // IPv4:port; drop the port (unless port is itself malformed)
                    if (colon + 1 < candidate.Length)
                    {
                        ushort port;
                        if (!ushort.TryParse(candidate.Substring(colon + 1), out port))
                        {
                            continue;
                        }
                    }
                    candidate = candidate.Substring(0, colon);
                }

                System.Net.IPAddress address;
                if (!System.Net.IPAddress.TryParse(candidate, out address))
                {
                    continue;
                }

                // The system parser also accepts shorthand IPv4 such as "10.1" or a single number,
                // so IPv4 results are re-checked against the text as written.
                if (System.Net.Sockets.AddressFamily.InterNetwork == address.AddressFamily)
                {
                    string[] octets = candidate.Split('.');
                    if (4 != octets.Length)
                    {
                        continue;
                    }
                    // A part is rejected if it is empty, has a leading zero ("010"), has more than
                    // three characters, or contains a non-digit. A lone "0" passes.
                    if (octets.Any(delegate(string octet) {
                        if (octet.Length == 0)
                        {
                            return true;
                        }
                        if ('0' == octet[0])
                        {
                            return octet.Length > 1;
                        }
                        if (octet.Length > 3)
                        {
                            return true;
                        }
                        return octet.Any(delegate(char ch) { return !('0' <= ch && ch <= '9'); });
                    }))
                    {
                        continue;
                    }
                }

                if (address.IsIPv4MappedToIPv6)
                {
                    address = address.MapToIPv4();
                }

                string canonical = address.ToString();
                // "2001:DB8::1" and "2001:db8:0::1" both print as "2001:db8::1", so only the first
                // is kept.
                if (seen.Add(canonical))
                {
                    valid.Add(canonical);
                }
            }

            return valid.ToArray();
        }
    }
}
