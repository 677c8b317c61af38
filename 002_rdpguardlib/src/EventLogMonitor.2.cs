/*
 * Turns alarm entries from a Windows event log channel into ban records and forwards each to one
 * of four categories. When no channel is configured, it instead reacts to subscribed events with
 * ID 1035. The constructor picks the mode: an empty first setting creates the subscription and
 * sets bb to false, otherwise it builds a LogChannelConfig that RunMonitorLoop polls once a
 * second. Each polled request may first run as a command, then goes through the category tests in
 * a fixed order, so the first match wins. A failure on one request is logged and polling goes on,
 * while any other failure ends the loop and is reported.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Threading;

internal sealed partial class EventLogMonitor : MonitorBase
{
    protected override string DisplayName
    {
        get { return StringResolver.bj(16913); }
    }

    protected override string Description
    {
        get
        {
            // ate is null in subscription mode because the constructor returns before assigning
            // it, so the description then ends with a fixed resolved string instead of the
            // channel's k.
            return $"{DisplayName}{StringResolver.bj(17006)}{((ate == null) ? StringResolver.bj(17011) : ate.k)}";
        }
    }

    internal EventLogMonitor(EngineDescriptor a) : base(a)
    {
        if (string.IsNullOrEmpty(ah_.x[0]))
        {
            new EventSubscription(new int[1] { 1035 })
            {
                // The handler is attached before a() is called, so events raised once the
                // subscription starts reach OnEventRecordWritten.
                ae = OnEventRecordWritten
            }.a();
            bb = false;
            return;
        }

        ate = new LogChannelConfig(ah_.x[0])
        {
            aya = new string[1] { StringResolver.bj(16969) },
            ayb = new string[2] { StringResolver.bj(16984), StringResolver.bj(17320) }
        };
    }

    protected override void RunMonitorLoop()
    {
        try
        {
            while (true)
            {
                // Sleeping before each poll means the first read happens one second after start,
                // and the loop has no normal exit.
                Thread.Sleep(1000);
                AlarmRequest[] array = ate.a();
                for (int i = 0; i < array.Length; i++)
                {
                    AlarmRequest request = array[i];
                    try
                    {
                        if (IsCommand(request))
                        {
                            // There is no continue after a command, so the same request still
                            // falls through to the category tests below.
                            ExecuteCommand(request);
                        }

                        BanRecord record = new BanRecord
                        {
                            ajg = request.j,
                            j = f(request.l)
                        };

                        // The order of these tests decides the category when a message matches
                        // more than one, for example both the first and the fourth.
                        if (MatchesFirstCategory(request))
                        {
                            b(ata, record);
                        }
                        else if (MatchesSecondCategory(request))
                        {
                            b(atd, record);
                        }
                        else if (MatchesThirdCategory(request))
                        {
                            b(atb, record);
                        }
                        else if (MatchesPatternPair(request))
                        {
                            b(atc, record);
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.j(string.Format(StringResolver.bj(17339), DisplayName, request, exception));
                    }
                }
            }
        }
        catch (Exception exception2)
        {
            ErrorReporter.bz_.a(exception2, null);
        }
    }

    private bool IsCommand(AlarmRequest request)
    {
        return request.m.ToLowerInvariant().StartsWith(StringResolver.bj(16564));
    }

    private void ExecuteCommand(AlarmRequest request)
    {
        // The prefix removed is the length of resolved string 16599, and the rest is trimmed and
        // passed with request.l to e.
        e(request.l, request.m.Substring(StringResolver.bj(16599).Length).Trim());
    }

    private bool MatchesFirstCategory(AlarmRequest request)
    {
        return request.m.ToLowerInvariant().Contains(StringResolver.bj(30754));
    }

    private bool MatchesSecondCategory(AlarmRequest request)
    {
        return request.m.ToLowerInvariant().StartsWith(StringResolver.bj(30732));
    }

    private bool MatchesThirdCategory(AlarmRequest request)
    {
        return request.m.ToLowerInvariant().Contains(StringResolver.bj(30794));
    }

    private bool MatchesPatternPair(AlarmRequest request)
    {
        // Both items of a pair must occur in the lowercased message, so only lowercase pattern
        // text can match.
        return z.Any((Tuple<string, string> pattern) =>
            request.m.ToLowerInvariant().Contains(pattern.Item1) && request.m.ToLowerInvariant().Contains(pattern.Item2));
    }

    private void OnEventRecordWritten(object sender, EventRecordWrittenEventArgs args)
    {
        try
        {
            // Empty strings and null fill the remaining arguments, and the target can be ea_ when
            // the record is rejected.
            a(ata, ResolveTarget(args.EventRecord), "", "", null);
        }
        catch (Exception ex)
        {
            Logger.j(string.Format(StringResolver.bj(31127), DisplayName, ex));
            ErrorReporter.bz_.a(ex, null);
        }
    }

    private ForwardTarget ResolveTarget(EventRecord record)
    {
        // Only level 3, Warning among the standard Windows levels, goes on. A record with no level
        // makes .Value throw, and the caller's catch handles that.
        if (3 != record.Level.Value)
        {
            return ForwardTarget.ea_;
        }

        bool isMatchingProvider;
        if (!record.ProviderName.ToUpperInvariant().Contains(StringResolver.bj(31172)))
        {
            isMatchingProvider = false;
        }
        else
        {
            isMatchingProvider = true;
        }

        if (!isMatchingProvider)
        {
            return ForwardTarget.ea_;
        }

        EventProperties properties = new EventProperties(record);
        // Records with fewer than four properties are rejected before any keyed lookup is tried.
        if (properties.p.Count < 4)
        {
            return ForwardTarget.ea_;
        }

        if (StringResolver.bj(29856) != properties.p[StringResolver.bj(29910)])
        {
            return ForwardTarget.ea_;
        }

        // The target is built from a single named property of the record.
        return ForwardTarget.i(properties.p[StringResolver.bj(27651)]);
    }

    static EventLogMonitor()
    {
        // Both pairs share the same second string, so they differ only in their first item.
        z = new Tuple<string, string>[2]
        {
            new Tuple<string, string>(StringResolver.bj(38679), StringResolver.bj(38684)),
            new Tuple<string, string>(StringResolver.bj(38757), StringResolver.bj(38684))
        };
    }
}
