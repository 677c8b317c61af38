using System;
using System.Collections.Generic;

// The parts of the mail, FTP, SIP and syslog workers that are missing from the tree: the events the
// monitors listen to, the rules the workers raise and the per-session state they keep. A rule raised
// through RaiseAlert goes to its own event and to the event that carries all of them, which only
// the provider collectors (Events.cs) listen to.

internal sealed partial class CommandWatcher
{
    private readonly RecordFile recordFile;

    private readonly SessionTable sessions = new SessionTable();

    private string[] Prefixes;

    /// <summary>
    /// Failed SMTP authentication, SMTP command and SMTP login (Detected), failed POP3 login
    /// (Received), failed IMAP login (Sent); bbg carries all of them.
    /// </summary>
    internal EventHandler<PayloadEnvelope> Detected;

    internal EventHandler<PayloadEnvelope> Received;

    internal EventHandler<PayloadEnvelope> Sent;

    internal EventHandler<PayloadEnvelope> bbg;

    private EventHandler<PayloadEnvelope> smtpAuthRule => Detected;

    private EventHandler<PayloadEnvelope> smtpCommandRule => Detected;

    private EventHandler<PayloadEnvelope> smtpLoginRule => Detected;

    private EventHandler<PayloadEnvelope> pop3Rule => Received;

    private EventHandler<PayloadEnvelope> imapRule => Sent;

    private void RaiseAlert(EventHandler<PayloadEnvelope> rule, Alert alert)
    {
        RaiseOne(rule, alert);
        RaiseOne(bbg, alert);
    }

    private void MarkSession(string session) => sessions.Mark(session);

    private bool IsSessionMarked(string session) => sessions.IsMarked(session);

    private void SetSessionUser(string session, string user) => sessions.SetUser(session, user);

    private string GetSessionUser(string session) => sessions.GetUser(session);
}

internal sealed partial class SignatureScanner
{
    private readonly TailReader tailReader;

    private string[] PrimaryMarkers;

    private string[] SecondaryMarkers;

    /// <summary>
    /// bbn the three extra rules; w session started, bbq stopped, bbr message sent, bj ringing, bbs
    /// message received, bk answered, bl hang-up; bbo carries all of them.
    /// </summary>
    internal EventHandler<PayloadEnvelope> bbn;

    internal EventHandler<PayloadEnvelope> w;

    internal EventHandler<PayloadEnvelope> bbq;

    internal EventHandler<PayloadEnvelope> bbr;

    internal EventHandler<PayloadEnvelope> bj;

    internal EventHandler<PayloadEnvelope> bbs;

    internal EventHandler<PayloadEnvelope> bk;

    internal EventHandler<PayloadEnvelope> bl;

    internal EventHandler<PayloadEnvelope> bbo;

    private EventHandler<PayloadEnvelope> ruleA => w;

    private EventHandler<PayloadEnvelope> ruleB => bbq;

    private EventHandler<PayloadEnvelope> ruleC => bbr;

    private EventHandler<PayloadEnvelope> ruleD => bj;

    private EventHandler<PayloadEnvelope> ruleE => bbs;

    private EventHandler<PayloadEnvelope> ruleF => bk;

    private EventHandler<PayloadEnvelope> BaseRule => bl;

    private EventHandler<PayloadEnvelope> ExtraRule1 => bbn;

    private EventHandler<PayloadEnvelope> ExtraRule2 => bbn;

    private EventHandler<PayloadEnvelope> ExtraRule3 => bbn;

    private void RaiseAlert(EventHandler<PayloadEnvelope> rule, Alert alert)
    {
        RaiseOne(rule, alert);
        RaiseOne(bbo, alert);
    }
}

internal sealed partial class EventLogMonitor2
{
    /// <summary>
    /// One event per check of Run, which raises a record under its first match: awp the first
    /// keyword (and the event log's warnings), aws the second, awq the third, awr the keyword pairs.
    /// Detected is awp, Sent aws.
    /// </summary>
    internal EventHandler<PayloadEnvelope> awp;

    internal EventHandler<PayloadEnvelope> awq;

    internal EventHandler<PayloadEnvelope> awr;

    internal EventHandler<PayloadEnvelope> aws;

    internal EventHandler<PayloadEnvelope> Detected
    {
        get { return awp; }
        set { awp = value; }
    }

    internal EventHandler<PayloadEnvelope> Sent
    {
        get { return aws; }
        set { aws = value; }
    }

    private bool bc;
}

internal sealed partial class ScanWorker
{
    private ConfigReader bda;

    /// <summary>
    /// One event per check of Execute: bcv standard request, bcw user-list request, bcx message with
    /// an address, bcy session event, bcz session user.
    /// </summary>
    internal EventHandler<PayloadEnvelope> bcv;

    internal EventHandler<PayloadEnvelope> bcw;

    internal EventHandler<PayloadEnvelope> bcx;

    internal EventHandler<PayloadEnvelope> bcy;

    internal EventHandler<PayloadEnvelope> bcz;
}

internal sealed partial class LineDispatcher
{
    private readonly SessionTable sessions = new SessionTable();

    /// <summary>
    /// A line that names a session's user: the user is kept for the session's later lines.
    /// </summary>
    private void HandleExtracted(string session, string user) => sessions.SetUser(session, user);

    private string ResolveUser(string session) => sessions.GetUser(session);
}

/// <summary>
/// Users and marks of the sessions seen in a log, kept for ten minutes.
/// </summary>
internal sealed class SessionTable
{
    private readonly Dictionary<string, KeyValuePair<DateTime, string>> users = new Dictionary<string, KeyValuePair<DateTime, string>>();

    private readonly Dictionary<string, DateTime> marks = new Dictionary<string, DateTime>();

    public void SetUser(string session, string user)
    {
        lock (users)
        {
            Purge();
            users[session ?? string.Empty] = new KeyValuePair<DateTime, string>(DateTime.Now, user);
        }
    }

    public string GetUser(string session)
    {
        lock (users)
        {
            return users.TryGetValue(session ?? string.Empty, out var value) ? value.Value : Alert.NoUser;
        }
    }

    public void Mark(string session)
    {
        lock (users)
        {
            Purge();
            marks[session ?? string.Empty] = DateTime.Now;
        }
    }

    public bool IsMarked(string session)
    {
        lock (users)
        {
            return marks.ContainsKey(session ?? string.Empty);
        }
    }

    private void Purge()
    {
        var limit = DateTime.Now.AddMinutes(-10);
        foreach (var key in new List<string>(users.Keys))
        {
            if (users[key].Key < limit)
            {
                users.Remove(key);
            }
        }
        foreach (var key in new List<string>(marks.Keys))
        {
            if (marks[key] < limit)
            {
                marks.Remove(key);
            }
        }
    }
}

/// <summary>
/// Worker whose source is not in the tree: starting it fails with a message saying so.
/// </summary>
internal abstract class MissingWorker : WorkerBase
{
    protected MissingWorker(SettingsBase settings) : base(settings)
    {
    }

    protected override void OnStart()
    {
        throw new NotSupportedException(GetType().Name + ": this worker is not part of the source tree");
    }
}

/// <summary>
/// Worker of the fifth log-based provider.
/// </summary>
internal sealed class EventSourceFive : MissingWorker
{
    internal EventHandler<PayloadEnvelope> f;

    internal EventSourceFive(SettingsBase settings) : base(settings)
    {
    }
}

/// <summary>
/// Worker behind CacheRelaySession.
/// </summary>
internal sealed class NullCache : MissingWorker
{
    internal NullCache(SettingsBase settings) : base(settings)
    {
    }
}

/// <summary>
/// Worker of the sixth log-based provider (connections, failures, warnings, lost sessions).
/// </summary>
internal sealed class EventSourceSix : MissingWorker
{
    internal EventHandler<PayloadEnvelope> Connected;

    internal EventHandler<PayloadEnvelope> Failed;

    internal EventHandler<PayloadEnvelope> Warned;

    internal EventHandler<PayloadEnvelope> Lost;

    internal EventSourceSix(SettingsBase settings) : base(settings)
    {
    }
}

/// <summary>
/// Relays of the two tracker kinds (h, i) whose classes are not in the tree: starting one fails
/// with a message saying so.
/// </summary>
internal abstract class MissingRelay : SipSessionBase
{
    protected MissingRelay(TrackerSettings settings) : base(settings)
    {
    }

    protected override void Activate()
    {
        throw new NotSupportedException(GetType().Name + ": this monitor is not part of the source tree");
    }
}

internal sealed class kl : MissingRelay
{
    internal kl(TrackerSettings settings) : base(settings)
    {
    }
}

internal sealed class km : MissingRelay
{
    internal km(TrackerSettings settings) : base(settings)
    {
    }
}

internal partial class MessageParser
{
    private readonly string[] _primaryMarkers;

    private readonly string[] _secondaryMarkers;

    private readonly TailReader _lineSource;

    /// <summary>
    /// One event per kind of failed login the parser recognises.
    /// </summary>
    internal EventHandler<PayloadEnvelope> LoginRejected;

    internal EventHandler<PayloadEnvelope> UnknownUser;

    internal EventHandler<PayloadEnvelope> AccessDenied;

    internal EventHandler<PayloadEnvelope> WrongPassword;

    internal EventHandler<PayloadEnvelope> LoginFailed;

    internal EventHandler<PayloadEnvelope> AccountDisabled;

    internal EventHandler<PayloadEnvelope> HostRejected;

    internal EventHandler<PayloadEnvelope> ConnectFailed;

    internal EventHandler<PayloadEnvelope> SessionAborted;

    internal EventHandler<PayloadEnvelope> ClientRejected;

    private void EnqueueEvent(EventHandler<PayloadEnvelope> handler, Alert entry) => RaiseOne(handler, entry);
}

internal partial class EventBinder
{
    /// <summary>
    /// The eight MessageParser events this relay passes on are the session's eight events, in the
    /// order ChannelSubscriber passes on the scanner's.
    /// </summary>
    private EventHandler<PayloadEnvelope> UnknownUserEvent => Updated;

    private EventHandler<PayloadEnvelope> LoginFailedEvent => Started;

    private EventHandler<PayloadEnvelope> AccountDisabledEvent => Stopped;

    private EventHandler<PayloadEnvelope> HostRejectedEvent => MessageSent;

    private EventHandler<PayloadEnvelope> AccessDeniedEvent => Ringing;

    private EventHandler<PayloadEnvelope> ClientRejectedEvent => MessageReceived;

    private EventHandler<PayloadEnvelope> ConnectFailedEvent => Answered;

    private EventHandler<PayloadEnvelope> SessionAbortedEvent => Hangup;
}
