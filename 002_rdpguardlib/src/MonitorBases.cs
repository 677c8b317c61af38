using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// A part of the service that is started once: Start2 runs Activate and logs the start; a failure is
/// logged with the part's name and does not stop the other parts.
/// </summary>
internal abstract class StartableBase
{
    protected abstract string DisplayName { get; }

    protected virtual string Description => DisplayName;

    public bool IsStarted { get; private set; }

    protected abstract void Activate();

    /// <summary>
    /// Other names callers use for Start2.
    /// </summary>
    public void Start() => Start2();

    public void a() => Start2();

    public void Start2()
    {
        try
        {
            Activate();
            IsStarted = true;
            Logger.Info(Description);
        }
        catch (Exception ex)
        {
            // The message is appended because the format's placeholder drops its arguments here;
            // a part whose class is missing names itself in it.
            Logger.Error(string.Format(StringTable.Get(51577), DisplayName, ex) + " " + ex.Message);
        }
    }
}

/// <summary>
/// A monitor built from one engine's settings (Host). It reports addresses to block through Updated
/// and addresses to forgive (successful logons) through Removed.
/// </summary>
internal abstract class ActiveMonitorBase : StartableBase
{
    public EventHandler<PayloadEnvelope> Updated;

    public EventHandler<PayloadEnvelope> Removed;

    protected ActiveMonitorBase(SettingsBase settings)
    {
        Host = settings;
    }

    protected SettingsBase Host { get; }

    protected SettingsBase ai_ => Host;

    protected override string DisplayName => Host?.TypeName ?? GetType().Name;

    protected void Dispatch(EventHandler<PayloadEnvelope> handler, PayloadEnvelope envelope)
    {
        handler?.Invoke(this, envelope);
    }

    /// <summary>
    /// Sends one alert.
    /// </summary>
    protected void RaiseOne(EventHandler<PayloadEnvelope> handler, Alert alert)
    {
        if (alert.Time == default(DateTime))
        {
            alert.Time = DateTime.Now;
        }
        Dispatch(handler, new PayloadEnvelope(new[] { alert }));
    }

    protected void Raise(EventHandler<PayloadEnvelope> handler, Alert alert) => RaiseOne(handler, alert);

    /// <summary>
    /// Sends the alerts of one poll together; an empty poll sends nothing.
    /// </summary>
    protected void RaiseAll(EventHandler<PayloadEnvelope> handler, Alert[] alerts)
    {
        if (alerts.Length == 0)
        {
            return;
        }
        foreach (var alert in alerts)
        {
            if (alert.Time == default(DateTime))
            {
                alert.Time = DateTime.Now;
            }
        }
        Dispatch(handler, new PayloadEnvelope(alerts));
    }

    protected void b(EventHandler<PayloadEnvelope> handler, Alert alert) => RaiseOne(handler, alert);

    protected void a(EventHandler<PayloadEnvelope> handler, IpAddressRange address, string protocol, string details, Dictionary<string, string> metadata) =>
        RaiseAddress(handler, address, protocol, details, metadata);

    /// <summary>
    /// Sends one alert for the address, with the protocol, the details text and the event's fields as
    /// metadata.
    /// </summary>
    protected void RaiseAddress(EventHandler<PayloadEnvelope> handler, IpAddressRange address, string protocol, string details, Dictionary<string, string> metadata)
    {
        var alert = new Alert
        {
            Address = address,
            Protocol = protocol ?? string.Empty,
            Details = details ?? string.Empty,
            Time = DateTime.Now
        };
        if (metadata != null && metadata.TryGetValue(StringTable.Get(816), out var user))
        {
            alert.UserName = user;
        }
        Dispatch(handler, new PayloadEnvelope(new[] { alert }) { Metadata = metadata });
    }
}

/// <summary>
/// A monitor with its own background thread: OnStart prepares it, Run is the thread's loop.
/// </summary>
internal abstract class WorkerBase : ActiveMonitorBase
{
    protected WorkerBase(SettingsBase settings) : base(settings)
    {
    }

    protected virtual string LogName => DisplayName;

    /// <summary>
    /// Other names the workers give their display name; the first one set is used.
    /// </summary>
    protected virtual string Name => null;

    protected virtual string Title => null;

    protected virtual string ServiceName => null;

    protected override string DisplayName => Name ?? Title ?? ServiceName ?? base.DisplayName;

    /// <summary>
    /// Attempts reported by this worker (second, address and user), so that the same attempt read
    /// again, from another log or another read of the same line, is not counted twice.
    /// </summary>
    protected readonly HashSet<string> KnownIps = new HashSet<string>();

    private readonly SessionTable sessions = new SessionTable();

    protected SettingsBase Settings => Host;

    /// <summary>
    /// Remembers the user a log names for a session, for the session's later lines.
    /// </summary>
    protected void e(string session, string user) => sessions.SetUser(session, user);

    protected void ReportEvent(string session, string user) => e(session, user);

    /// <summary>
    /// The user remembered for a session.
    /// </summary>
    protected string f(string session) => sessions.GetUser(session);

    protected string ResolveUserName(string session) => f(session);

    private static readonly Dictionary<Type, WorkerBase> Shared = new Dictionary<Type, WorkerBase>();

    /// <summary>
    /// The one worker of this type (several monitors listen to the same worker); made with the first
    /// caller's settings.
    /// </summary>
    public static WorkerBase Create(Type type, SettingsBase settings)
    {
        lock (Shared)
        {
            if (!Shared.TryGetValue(type, out var worker))
            {
                worker = (WorkerBase)Activator.CreateInstance(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new object[] { settings }, null);
                Shared.Add(type, worker);
            }
            return worker;
        }
    }

    public static WorkerBase GetShared(Type type, SettingsBase settings) => Create(type, settings);

    public static WorkerBase a(Type type, SettingsBase settings) => Create(type, settings);

    private bool started;

    /// <summary>
    /// Starts the worker once, however many monitors ask.
    /// </summary>
    public new void Start()
    {
        lock (this)
        {
            if (started)
            {
                return;
            }
            started = true;
        }
        Start2();
    }

    public new void a() => Start();

    protected override void Activate()
    {
        OnStart();
        new Thread(Run) { IsBackground = true, Name = LogName }.Start();
    }

    protected virtual void OnStart()
    {
    }

    /// <summary>
    /// The worker's loop. Workers name it Run, Execute or ReadLoop.
    /// </summary>
    protected virtual void Run()
    {
        Execute();
        ReadLoop();
        Poll();
    }

    protected virtual void Poll()
    {
    }

    protected virtual string Summary => null;

    protected virtual void Execute()
    {
    }

    protected virtual void ReadLoop()
    {
    }

    /// <summary>
    /// Sends a failed attempt once: the same address and user seen again within the same or the next
    /// second is the same attempt.
    /// </summary>
    protected void OnFailedLoginAttempt(HashSet<string> known, Alert attempt)
    {
        if (attempt?.Address == null || !attempt.Address.IsValid)
        {
            return;
        }
        attempt.Time = DateTime.Now;
        var second = attempt.Time.Ticks / TimeSpan.TicksPerSecond;
        var key = "|" + attempt.Address.Format() + "|" + attempt.UserName;
        lock (known)
        {
            known.RemoveWhere(x => long.Parse(x.Substring(0, x.IndexOf('|'))) < second - 1);
            if (known.Contains(second + key) || known.Contains(second - 1 + key))
            {
                return;
            }
            known.Add(second + key);
        }
        Dispatch(Updated, new PayloadEnvelope(new[] { attempt }));
    }
}

/// <summary>
/// Alerts sent together by one monitor, with the fields of the event they come from.
/// </summary>
internal sealed class PayloadEnvelope : EventArgs
{
    public PayloadEnvelope(Alert[] items)
    {
        Items = items;
    }

    public Alert[] Items;

    public Dictionary<string, string> Metadata;

    public string ToJson() => Newtonsoft.Json.JsonConvert.SerializeObject(new { Items = Items, Metadata = Metadata });

    public static PayloadEnvelope FromJson(string json)
    {
        var o = Newtonsoft.Json.Linq.JObject.Parse(json);
        var items = o["Items"]?.ToObject<Alert[]>() ?? new Alert[0];
        return new PayloadEnvelope(items) { Metadata = o["Metadata"]?.ToObject<Dictionary<string, string>>() };
    }
}
