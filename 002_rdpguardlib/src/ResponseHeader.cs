using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// The start line and the headers of one SIP message (RFC 3261), read for SipMessageRouter to pair a
/// request with its final response and to judge the response; the body is not read. a(text, out
/// message) parses the header block without its closing blank line; it is false for text that does
/// not start with a SIP request or status line, or whose header lines or Content-Length are malformed.
/// Short names as the router and SegmentReassembler read them: m a response, n its status code, o the
/// CSeq method, p the CSeq number, q the Call-ID, r the From tag, s the branch of the top Via, u the
/// Content-Length (null when absent), v and w the request's Authorization and Proxy-Authorization
/// credentials, x and y the response's WWW-Authenticate and Proxy-Authenticate challenges, z a request
/// that carries credentials, aa a message with the Call-ID, CSeq, From and Via that pairing needs.
/// </summary>
internal sealed class ResponseHeader
{
    private const string Version = "SIP/2.0";

    public bool IsResponse;

    public int StatusCode;

    public string Method;

    public uint Sequence;

    public string CallId;

    public string FromTag;

    public string Branch;

    public int? ContentLength;

    public SipHeader[] Credentials, ProxyCredentials, Challenges, ProxyChallenges;

    public bool IsComplete;

    public bool m => IsResponse;

    public int n => StatusCode;

    public string o => Method;

    public uint p => Sequence;

    public string q => CallId;

    public string r => FromTag;

    public string s => Branch;

    public int? u => ContentLength;

    public SipHeader[] v => Credentials;

    public SipHeader[] w => ProxyCredentials;

    public SipHeader[] x => Challenges;

    public SipHeader[] y => ProxyChallenges;

    public bool z => Credentials.Concat(ProxyCredentials).Any(header => header.e);

    public bool aa => IsComplete;

    internal static bool a(string text, out ResponseHeader message)
    {
        message = null;
        var lines = new List<string>();
        foreach (var line in text.Split('\n').Select(line => line.TrimEnd('\r')))
        {
            // A line starting with a space or tab continues the header line before it.
            if (lines.Count > 1 && line.Length > 0 && (line[0] == ' ' || line[0] == '\t'))
                lines[lines.Count - 1] += " " + line.Trim();
            else
                lines.Add(line);
        }

        var result = new ResponseHeader();
        var start = lines[0].Split(new[] { ' ' }, 3);
        if (start.Length >= 2 && start[0].Equals(Version, StringComparison.OrdinalIgnoreCase))
        {
            // Status line: version, three-digit code, reason.
            if (start[1].Length != 3 || !int.TryParse(start[1], NumberStyles.None, CultureInfo.InvariantCulture, out result.StatusCode) || result.StatusCode < 100)
                return false;
            result.IsResponse = true;
        }
        else if (start.Length != 3 || start[0].Length == 0 || !start[2].Equals(Version, StringComparison.OrdinalIgnoreCase))
        {
            // Not a request line (method, URI, version) either.
            return false;
        }

        var headers = new[] { new List<SipHeader>(), new List<SipHeader>(), new List<SipHeader>(), new List<SipHeader>() };
        bool hasFrom = false, hasVia = false;
        foreach (var line in lines.Skip(1))
        {
            var colon = line.IndexOf(':');
            if (colon <= 0)
                return false;
            var value = line.Substring(colon + 1).Trim();
            // Names are case-insensitive and some have a compact form (RFC 3261, 7.3.3).
            switch (line.Substring(0, colon).Trim().ToLowerInvariant())
            {
                case "call-id":
                case "i":
                    result.CallId = value;
                    break;
                case "cseq":
                    var parts = value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 2 && uint.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out result.Sequence))
                        result.Method = parts[1];
                    break;
                case "from":
                case "f":
                    // The tag is a header parameter: after the bracketed address, or after the
                    // address itself when it is not bracketed.
                    hasFrom = true;
                    Fields(value.Substring(value.LastIndexOf('>') + 1), ';').TryGetValue("tag", out result.FromTag);
                    break;
                case "via":
                case "v":
                    // The top Via is the first value of the first Via header.
                    if (!hasVia)
                        Fields(value.Split(',')[0], ';').TryGetValue("branch", out result.Branch);
                    hasVia = true;
                    break;
                case "content-length":
                case "l":
                    if (!int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var length))
                        return false;
                    result.ContentLength = length;
                    break;
                case "authorization":
                    headers[0].Add(new SipHeader(value));
                    break;
                case "proxy-authorization":
                    headers[1].Add(new SipHeader(value));
                    break;
                case "www-authenticate":
                    headers[2].Add(new SipHeader(value));
                    break;
                case "proxy-authenticate":
                    headers[3].Add(new SipHeader(value));
                    break;
            }
        }

        result.Credentials = headers[0].ToArray();
        result.ProxyCredentials = headers[1].ToArray();
        result.Challenges = headers[2].ToArray();
        result.ProxyChallenges = headers[3].ToArray();
        // A request's CSeq names its own method.
        result.IsComplete = result.CallId != null && result.Method != null && hasFrom && hasVia && (result.IsResponse || result.Method == start[0]);
        message = result;
        return true;
    }

    /// <summary>
    /// The name=value items of a list split at the separator outside quoted strings, by name
    /// (case-insensitive), quotes removed; items without a value are left out.
    /// </summary>
    private static Dictionary<string, string> Fields(string text, char separator)
    {
        var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var quoted = false;
        var from = 0;
        for (var i = 0; i <= text.Length; i++)
        {
            if (i < text.Length && quoted && text[i] == '\\')
            {
                i++;
            }
            else if (i < text.Length && text[i] == '"')
            {
                quoted = !quoted;
            }
            else if (i == text.Length || (text[i] == separator && !quoted))
            {
                var item = text.Substring(from, i - from);
                var equals = item.IndexOf('=');
                if (equals > 0)
                    fields[item.Substring(0, equals).Trim()] = item.Substring(equals + 1).Trim().Trim('"');
                from = i + 1;
            }
        }
        return fields;
    }

    /// <summary>
    /// One authentication header: a challenge of a response or the credentials of a request (RFC
    /// 3261, 22; RFC 2617). Short names: a the realm, b the scheme, c the algorithm, d the nonce, e
    /// credentials that answer a challenge (user name and response given), f no nonce, g a challenge
    /// marked stale (the request's nonce was out of date, not its password wrong).
    /// </summary>
    internal sealed class SipHeader
    {
        public readonly string Scheme;

        public readonly string Realm;

        public readonly string Algorithm;

        public readonly string Nonce;

        public readonly bool HasResponse;

        public readonly bool IsStale;

        internal SipHeader(string value)
        {
            var space = value.IndexOfAny(new[] { ' ', '\t' });
            Scheme = space < 0 ? value : value.Substring(0, space);
            var fields = Fields(space < 0 ? string.Empty : value.Substring(space + 1), ',');
            fields.TryGetValue("realm", out Realm);
            fields.TryGetValue("nonce", out Nonce);
            Algorithm = fields.TryGetValue("algorithm", out var algorithm) ? algorithm.ToUpperInvariant() : null;
            HasResponse = fields.ContainsKey("username") && fields.ContainsKey("response");
            IsStale = fields.TryGetValue("stale", out var stale) && stale.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public string a => Realm;

        public string b => Scheme;

        public string c => Algorithm;

        public string d => Nonce;

        public bool e => HasResponse;

        public bool f => Nonce == null;

        public bool g => IsStale;
    }
}
