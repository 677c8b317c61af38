/*
 * Polls a text file once a second for newly appended lines and turns each line into a keyed entry
 * for one of several counters. Run tries a fixed chain of parsers and stops at the first that
 * recognises the line. Each parser searches for a resource-table marker, cuts the following word
 * or the rest of the line and cleans it into an EntryKey and an optional detail. The five
 * user-event checks share TryParseUser and differ only in one extra keyword, so their order in the
 * chain decides which counter a line carrying several of those keywords reaches. The marker tables
 * set in the constructor are read by TryParseUser and TryParseAddress.
 */
using System;
using System.Linq;

internal sealed partial class LogSource : PollerBase
{
    protected override string DisplayName
    {
        get
        {
            return ResourceStrings.Get(12142);
        }
    }

    protected override string Summary
    {
        get
        {
            return DisplayName + ResourceStrings.Get(12190) + reader.FilePath + ResourceStrings.Get(12173);
        }
    }
    /// <summary>
    /// Both marker arrays must hold at least two items, because the parsers index [0] and [1]
    /// directly.
    /// </summary>
    internal LogSource(HostOptions options) : base(options)
    {
        this.UserMarkers = new string[]
        {
        ResourceStrings.Get(12175),
        ResourceStrings.Get(12228)
        };
        this.AddressMarkers = new string[]
        {
        ResourceStrings.Get(11322),
        ResourceStrings.Get(11291)
        };
        // Only the first configured path is followed.
        reader = new FileLineReader(options.Paths[0], -1L);
    }
    protected override void Run()
    {
        // There is no outer catch, so an exception from ReadNewLines leaves Run.
        while (true)
        {
            System.Threading.Thread.Sleep(1000);
            var lines = reader.ReadNewLines();
            for (int i = 0; i < lines.Length; i++)
            {
                try
                {
                    string line = lines[i];
                    ConfigEntry entry;
                    // The four direct marker checks come before the user-event checks, so a line
                    // holding one of these markers is never classified by the later parsers.
                    if (TryParseMarker(line, ResourceStrings.Get(11374), out entry))
                    {
                        Report(badPasswordCounter, entry);
                    }
                    else if (TryParseMarker(line, ResourceStrings.Get(11351), out entry))
                    {
                        Report(authFailureCounter, entry);
                    }
                    else if (TryParseMarker(line, ResourceStrings.Get(11449), out entry))
                    {
                        Report(BlockedCounter, entry);
                    }
                    else if (TryParseMarker(line, ResourceStrings.Get(11417), out entry))
                    {
                        Report(unknownUserCounter, entry);
                    }
                    else if (IsDefaultUserEvent(line, out entry))
                    {
                        Report(DefaultCounter, entry);
                    }
                    else if (IsAccessDeniedEvent(line, out entry))
                    {
                        Report(accessDeniedCounter, entry);
                    }
                    else if (IsUnknownUserEvent(line, out entry))
                    {
                        // unknownUserCounter, badPasswordCounter and authFailureCounter can each
                        // be reached by two different parsers.
                        Report(unknownUserCounter, entry);
                    }
                    else if (IsBadPasswordEvent(line, out entry))
                    {
                        Report(badPasswordCounter, entry);
                    }
                    else if (IsAuthFailureEvent(line, out entry))
                    {
                        Report(authFailureCounter, entry);
                    }
                    else if (TryParseAddress(line, out entry))
                    {
                        Report(addressCounter, entry);
                    }
                    else if (TryParseRelayAttempt(line, out entry))
                    {
                        Report(RelayCounter, entry);
                    }
                    else if (TryParseConnection(line, out entry))
                    {
                        Report(ConnectionCounter, entry);
                    }
                    else if (TryParseSender(line, out entry))
                    {
                        Report(senderCounter, entry);
                    }
                }
                catch (Exception e)
                {
                    // A line that makes a parser throw is logged with the source name, the
                    // exception and the line, and processing continues with the next line.
                    Log.Error(string.Format(ResourceStrings.Get(11398), DisplayName, e, lines[i]));
                }
            }
        }
    }

    /// <summary>
    /// Every parser starts from a fresh entry, so data left by an earlier, failed parser never
    /// leaks into the reported entry.
    /// </summary>
    private bool TryParseMarker(string line, string marker, out ConfigEntry entry)
    {
        entry = new ConfigEntry() { };
        if (!line.Contains(marker))
        {
            return false;
        }
        int num = line.IndexOf(marker) + marker.Length;
        // The space search starts one past the marker's end, so a single space right after the
        // marker stays in the token and is trimmed later. If no space follows, the token runs to
        // the end of the line.
        int num2 = line.IndexOf(' ', num + 1);
        if (-1 == num2)
        {
            num2 = line.Length;
        }
        // The trims run in a fixed order: dots, then commas, then whitespace. " abc," becomes "
        // abc" and then "abc", but "abc.," keeps its dot, because the dot trim runs while the
        // comma is still last.
        entry.Key = EntryKey.Parse(line.Substring(num, num2 - num).Trim(new char[]{'.'}).Trim(new char[]{','}).Trim());
        // The detail is optional: everything after this marker, with dots and spaces trimmed. The
        // method returns true whether or not the detail is found.
        if (line.Contains(ResourceStrings.Get(11713)))
        {
            int num3 = line.IndexOf(ResourceStrings.Get(11713)) + ResourceStrings.Get(11713).Length;
            entry.Detail = line.Substring(num3).Trim(new char[]{'.'}).Trim();
        }
        return true;
    }

    private bool IsDefaultUserEvent(string line, out ConfigEntry entry)
    {
        // && short-circuits, so the keyword test runs only after TryParseUser has matched and
        // filled the entry; on failure Run discards that entry.
        var result = TryParseUser(line, out entry) && line.Contains(ResourceStrings.Get(8805));
        return result;
    }

    private bool IsAccessDeniedEvent(string line, out ConfigEntry entry)
    {
        return TryParseUser(line, out entry) && line.Contains(ResourceStrings.Get(8786));
    }

    private bool IsUnknownUserEvent(string line, out ConfigEntry entry)
    {
        return TryParseUser(line, out entry) && line.Contains(ResourceStrings.Get(8867));
    }

    private bool IsAuthFailureEvent(string line, out ConfigEntry entry)
    {
        return TryParseUser(line, out entry) && line.Contains(ResourceStrings.Get(8844));
    }

    private bool IsBadPasswordEvent(string line, out ConfigEntry entry)
    {
        return TryParseUser(line, out entry) && line.Contains(ResourceStrings.Get(9041));
    }

    private bool TryParseUser(string line, out ConfigEntry entry)
    {
        entry = new ConfigEntry()
        {
        
        };
        // A line qualifies either by one fixed marker or by carrying both user markers together.
        bool flag = line.Contains(ResourceStrings.Get(9036));
        bool flag2 = line.Contains(UserMarkers[0]) && line.Contains(UserMarkers[1]);
        if (!flag2 && !flag)
        {
            return false;
        }
        // The key is everything after this marker up to the end of the line.
        int num3 = line.IndexOf(ResourceStrings.Get(9127)) + ResourceStrings.Get(9127).Length;
        entry.Key = EntryKey.Parse(line.Substring(num3).Trim(new char[]{'.'}).Trim());
        // When both user markers are present, UserMarkers[0] locates the detail in preference to
        // the single fixed marker.
        string text = flag2 ? UserMarkers[0] : ResourceStrings.Get(9036);
        if (line.Contains(text))
        {
            int num = line.IndexOf(text) + text.Length;
            int num2 = line.IndexOf(' ', num + 1);
            entry.Detail = line.Substring(num, num2 - num).Trim(new char[]{'.'}).Trim();
        }
        return true;
    }

    /// <summary>
    /// The result is the parsed key's IsValid, so a token EntryKey does not accept lets Run try the
    /// remaining parsers.
    /// </summary>
    private bool TryParseAddress(string line, out ConfigEntry entry)
    {
        entry = new ConfigEntry() { };
        if (line.Contains(this.AddressMarkers[0]) && line.Contains(this.AddressMarkers[1]))
        {
            int num = line.IndexOf(this.AddressMarkers[0]) + this.AddressMarkers[0].Length;
            int num2 = line.IndexOf(' ', num + 1);
            entry.Key = EntryKey.Parse(line.Substring(num, num2 - num).Trim(new char[]{','}).Trim());
        }
        return entry.Key.IsValid;
    }

    private bool TryParseRelayAttempt(string line, out ConfigEntry entry)
    {
        entry = new ConfigEntry()
        {
        
        };
        // The line is selected by one marker, but the key comes from the word after a different
        // marker. The detail runs from the selecting marker to the next comma.
        if (!line.Contains(ResourceStrings.Get(9207)))
        {
            return false;
        }
        int num = line.IndexOf(ResourceStrings.Get(14984)) + ResourceStrings.Get(14984).Length;
        int num2 = line.IndexOf(' ', num + 1);
        int num3 = line.IndexOf(ResourceStrings.Get(9207)) + ResourceStrings.Get(9207).Length;
        int num4 = line.IndexOf(',', num3 + 1);
        entry.Key = EntryKey.Parse(line.Substring(num, num2 - num).Trim(new char[]{'.'}).Trim(new char[]{','}).Trim());
        entry.Detail = line.Substring(num3, num4 - num3).Trim(new char[]{','}).Trim();
        return true;
    }

    private bool TryParseConnection(string line, out ConfigEntry entry)
    {
        entry = new ConfigEntry()
        {
        
        };
        // As in the relay parser, the gating marker differs from the marker the key is read after;
        // no detail is set.
        if (!line.Contains(ResourceStrings.Get(15163)))
        {
            return false;
        }
        int num = line.IndexOf(ResourceStrings.Get(15228)) + ResourceStrings.Get(15228).Length;
        int num2 = line.IndexOf(' ', num + 1);
        entry.Key = EntryKey.Parse(line.Substring(num, num2 - num).Trim(new char[]{'.'}).Trim(new char[]{','}).Trim());
        return true;
    }

    private bool TryParseSender(string line, out ConfigEntry entry)
    {
        entry = new ConfigEntry()
        {
        
        };
        if (!line.Contains(ResourceStrings.Get(15168)))
        {
            return false;
        }
        // The detail is the word after this marker, with angle brackets, dots and commas stripped
        // from its ends. The key is the rest of the line after a second marker.
        int num = line.IndexOf(ResourceStrings.Get(15168)) + ResourceStrings.Get(15168).Length;
        int num2 = line.IndexOf(' ', num + 1);
        entry.Detail = line.Substring(num, num2 - num).Trim(new char[]{'<', '>', '.', ','}).Trim();
        int num3 = line.IndexOf(ResourceStrings.Get(15238)) + ResourceStrings.Get(15238).Length;
        entry.Key = EntryKey.Parse(line.Substring(num3).Trim(new char[]{'.'}).Trim(new char[]{','}).Trim());
        return true;
    }
}
