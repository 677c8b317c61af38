/*
 * Splits a raw syslog line into the optional leading digits (parsed into Level), a bracketed
 * number (Key) and the message body (Text), then classifies the body with case-insensitive regex
 * sets. Parse tries PrimaryPattern first and falls back to FallbackPattern, and TryMatch fills a
 * fresh instance either way. All patterns are compiled once in the static constructor and shared
 * by every instance. The Is properties and TryExtract only read Text, so they are meaningful only
 * after Parse.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

internal sealed class LineParser
{
    private static readonly Regex PrimaryPattern;
    private static readonly Regex FallbackPattern;
    private static readonly Regex[] ExtractPatterns;
    private static readonly Regex TrailerPattern;
    private static readonly Regex CommandPattern;
    private static readonly Regex[] HeaderPatterns;
    private static readonly Regex[] DataPatterns;
    private static readonly Regex[] ErrorPatterns;
    private static readonly Regex[] WarningPatterns;

    public static LineParser Parse(string text)
    {
        if (TryMatch(text, PrimaryPattern, out var result))
        {
            return result;
        }
        // The fallback result is returned even when it fails to match, in which case Level, Key
        // and Text keep their empty defaults.
        TryMatch(text, FallbackPattern, out result);
        return result;
    }

    public static bool TryMatch(string text, Regex pattern, out LineParser result)
    {
        result = new LineParser();
        var match = pattern.Match(text);
        if (!match.Success || match.Groups.Count < 3)
        {
            return false;
        }
        // Groups.Count comes from the pattern, not the match: PrimaryPattern has three capture
        // groups (Count 4) and FallbackPattern has two (Count 3). For "<34>Failed password for
        // root from" the primary match leaves group 1 empty, so Key is "34" and Text is "Failed
        // password for root from".
        var flag = match.Groups.Count > 3;
        result.Level = IpAddressRange.Parse(match.Groups[1].Value);
        result.Key = match.Groups[flag ? 2 : 1].Value;
        result.Text = match.Groups[flag ? 3 : 2].Value;
        return true;
    }

    public bool TryExtract(out string value)
    {
        // The capture from the first matching pattern in array order is returned. It is the token
        // just before the phrase, so "admin maximum login failures reached" yields "admin".
        value = string.Empty;
        foreach (var regex in ExtractPatterns)
        {
            var match2 = regex.Match(Text);
            if (match2.Success && match2.Groups.Count == 2)
            {
                value = match2.Groups[1].Value;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each of these properties only tests whether a pattern matches; the capture groups in the
    /// patterns are never read.
    /// </summary>
    public bool IsTrailer => TrailerPattern.IsMatch(Text);

    public bool IsCommand => CommandPattern.IsMatch(Text);

    public bool IsHeader => HeaderPatterns.Any(MatchesHeader);

    public bool IsData => DataPatterns.Any(MatchesData);

    public bool IsError => ErrorPatterns.Any(MatchesError);

    public bool IsWarning => WarningPatterns.Any(MatchesWarning);

    /// <summary>
    /// The defaults keep the fields non-null when neither pattern matched.
    /// </summary>
    public IpAddressRange Level = IpAddressRange.Empty;

    public string Key = string.Empty;

    public string Text = string.Empty;

    static LineParser()
    {
        // The lookahead rejects any line whose body contains "syslogd" followed later by "start".
        // The first optional group takes digits only when another <number> follows them.
        PrimaryPattern = new Regex("^(?:<(\\d?\\d?\\d))?(?:<.*>.*<.*>.*)?<(\\d?\\d?\\d)>(?!.*syslogd.*start)(.*)$", RegexOptions.Compiled);
        FallbackPattern = new Regex("^(?:<(\\d?\\d?\\d))?(?:<.*>.*<.*>.*)?(?!.*syslogd.*start)(.*)$", RegexOptions.Compiled);
        ExtractPatterns = new[]
        {
            new Regex("(\\S+) maximum authentication attempts exceeded", RegexOptions.Compiled),
            new Regex("(\\S+) exceeded maximum authentication attempts", RegexOptions.Compiled),
            new Regex("(\\S+) maximum login failures reached", RegexOptions.Compiled),
            new Regex("(\\S+) failed password attempt max connections from", RegexOptions.Compiled),
            new Regex("(\\S+) max authentication tries exceeded", RegexOptions.Compiled)
        };
        TrailerPattern = new Regex("(?i)(?-s).*Accepted password for (\\S+) from", RegexOptions.Compiled);
        CommandPattern = new Regex("(?i)(?-s).*RDPDR: Starting user logged on session.*\"(.+)\"", RegexOptions.Compiled);
        HeaderPatterns = new[]
        {
            new Regex("(?i)(?-s).*RDP_TCP.* logon failure.*\"(.+)\"", RegexOptions.Compiled),
            new Regex("(?i)(?-s).*SharedAccess.* logon failure.*\"(.+)\"", RegexOptions.Compiled)
        };
        DataPatterns = new[]
        {
            new Regex("(?i)(?-s)Failed password for (\\S+) from", RegexOptions.Compiled),
            new Regex("(?i)(?-s)Failed password for invalid user (\\S+) from", RegexOptions.Compiled)
        };
        ErrorPatterns = new[]
        {
            new Regex("(?i)(?-s).*stream_socket.*Failed login from (\\S+)", RegexOptions.Compiled),
            new Regex("(?i)(?-s).*error: PAM: AUTH_ERR for ([^ ]+) from", RegexOptions.Compiled)
        };
        WarningPatterns = new[]
        {
            new Regex("(?i)(?-s).*The account ([^\\s]+) logged into this computer successfully", RegexOptions.Compiled),
            new Regex("(?i)(?-s)connection completed: ([^ ]+) from", RegexOptions.Compiled)
        };
    }

    /// <summary>
    /// These are instance methods so they can be passed to Any as predicates that read this line's
    /// Text.
    /// </summary>
    private bool MatchesHeader(Regex pattern)
    {
        return pattern.IsMatch(Text);
    }

    private bool MatchesData(Regex pattern)
    {
        return pattern.IsMatch(Text);
    }

    private bool MatchesError(Regex pattern)
    {
        return pattern.IsMatch(Text);
    }

    private bool MatchesWarning(Regex pattern)
    {
        return pattern.IsMatch(Text);
    }
}
