/*
 * Polls a line cache once a second and sorts each returned syslog line into one of six events.
 * Each line is parsed by LineParser; a line naming an account in an extract phrase goes to
 * HandleExtracted. Any other line becomes an Alert built from the parsed address and the resolved
 * user, raised on the first line kind that matches. An error while handling one line is logged and
 * that line is skipped, while an exception escaping the loop ends polling.
 */
using System;
using System.Linq;
using System.Threading;

internal sealed partial class LineDispatcher : WorkerBase
{
    /// <summary>
    /// Built once in the constructor from the first configured host, then read by Run on every
    /// pass.
    /// </summary>
    private readonly FileLineCache lineCache;

    /// <summary>
    /// Subscribers attach directly to these fields; the if-chain in ProcessLine raises at most one
    /// of them per line.
    /// </summary>
    internal EventHandler<PayloadEnvelope> HeaderReceived;
    internal EventHandler<PayloadEnvelope> TrailerReceived;
    internal EventHandler<PayloadEnvelope> DataReceived;
    internal EventHandler<PayloadEnvelope> ErrorReceived;
    internal EventHandler<PayloadEnvelope> StatusReceived;
    internal EventHandler<PayloadEnvelope> CommandReceived;

    protected override string DisplayName => "[Syslog] ";
    protected override string Description => DisplayName + "Syslog server UDP listener starting at " + lineCache.RootPath + ":514";

    internal LineDispatcher(SettingsBase settings)
        : base(settings)
    {
        lineCache = new FileLineCache(settings.Hosts[0])
        {
            IncludePatterns = new[] { "[OpenSSH] ", ": error: maximum authentication attempts exceeded for ", " from ", " port 22 ssh2" }
        };
    }

    protected override void Run()
    {
        try
        {
            while (true)
            {
                // GetLines is called again on each pass, and every line it returns reaches
                // ProcessLine through OnLine before the one-second pause.
                EnumerableExtensions.ForEach(lineCache.GetLines(), OnLine);
                Thread.Sleep(1000);
            }
        }
        catch (Exception ex)
        {
            // After the exception is reported Run returns, so no further passes are made.
            Diagnostics2.Default.Report(ex, null);
        }
    }

    private void ProcessLine(string text)
    {
        try
        {
            var line = LineParser.Parse(text);
            // A line whose body matches an extract phrase is handed off with its key and skips
            // every event check below.
            if (line.TryExtract(out var c))
            {
                HandleExtracted(line.Key, c);
                return;
            }
            var alert = new Alert
            {
                Address = line.Level,
                UserName = ResolveUser(line.Key)
            };
            // Checks run in a fixed order and only the first match raises an event, so a line
            // matching several patterns is reported once. Each check raises the event of its own
            // line kind; a warning line raises StatusReceived.
            if (line.IsTrailer)
            {
                Raise(TrailerReceived, alert);
                return;
            }
            if (line.IsCommand)
            {
                Raise(CommandReceived, alert);
                return;
            }
            if (line.IsHeader)
            {
                Raise(HeaderReceived, alert);
                return;
            }
            if (line.IsData)
            {
                Raise(DataReceived, alert);
                return;
            }
            if (line.IsError)
            {
                Raise(ErrorReceived, alert);
                return;
            }
            if (line.IsWarning)
            {
                Raise(StatusReceived, alert);
            }
        }
        catch
        {
            // Exceptions from parsing, user lookup or an event handler all land here, so one bad
            // line is logged and the next line is still processed.
            Logger.Warning(DisplayName + "Cannot parse incoming syslog text: " + text);
        }
    }

    private void OnLine(string text)
    {
        ProcessLine(text);
    }
}
