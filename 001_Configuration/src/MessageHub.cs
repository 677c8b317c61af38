/*
 * Runs a static message hub over a PipeClient connection, turning outgoing commands into framed
 * byte messages and incoming frames into static events. StartPoller creates one background thread
 * that calls Run about every 100 ms; Run creates and wires the client once, then reconnects
 * whenever it is not connected. Incoming bytes go through BinaryFraming.TryDecodePrefix into
 * InterpretCommand, which switches on the one-byte code, parses the body into the matching
 * argument type and raises the matching delegate or event. The Send methods go through
 * SendCommand, which starts the poller and connects on demand, then sends under the shared
 * _padlock. Incoming codes 113 and 129 also refresh the route and credential caches that SendRules
 * and SendPolicies compare against.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Configuration
{
    /// <summary>
    /// Every member is static; the BinaryFraming base is used only through its static
    /// TryDecodePrefix, EncodeWithPrefix and Header members.
    /// </summary>
    internal sealed class MessageHub : BinaryFraming
    {
        /// <summary>
        /// Raised by Run while _padlock is still held, and only when the client reports connected
        /// right after Connect. Like most hooks here it is a public delegate field rather than an
        /// event, so assigning it with = replaces every earlier subscriber.
        /// </summary>
        public static EventHandler<EventArgs> Connected;

        /// <summary>
        /// Raised for incoming code 210, and also by OnErrorLog to carry local log text, so
        /// subscribers get protocol notices and hub diagnostics on the same channel.
        /// </summary>
        public static EventHandler<ItemsEventArgs> Notice;

        /// <summary>
        /// Raised for incoming code 209 with the body parsed by ItemsEventArgs.FromXml.
        /// </summary>
        public static EventHandler<ItemsEventArgs> Alert;

        /// <summary>
        /// Raised for incoming code 35 with the body parsed by VersionInfo.Parse.
        /// </summary>
        public static EventHandler<VersionInfo> Report;

        /// <summary>
        /// Raised for incoming code 212; the body is wrapped in a new LookupResult.
        /// </summary>
        public static EventHandler<LookupResult> Summary;

        /// <summary>
        /// Raised for incoming code 214.
        /// </summary>
        public static EventHandler<DetailArgs> Detail;

        /// <summary>
        /// Raised for incoming code 215.
        /// </summary>
        public static EventHandler<StatusArgs> Status;

        /// <summary>
        /// Raised for incoming code 17; Greeting and Farewell get the same RequestArgs shape for
        /// codes 21 and 23.
        /// </summary>
        public static EventHandler<RequestArgs> Request;

        public static EventHandler<RequestArgs> Greeting;

        public static EventHandler<RequestArgs> Farewell;

        /// <summary>
        /// Raised for incoming code 49 with the body wrapped in ProfileEventArgs.
        /// </summary>
        public static EventHandler<ProfileEventArgs> Sync;

        /// <summary>
        /// Raised for incoming code 51 with empty ProfileEventArgs; the body is ignored.
        /// </summary>
        public static EventHandler<ProfileEventArgs> Resync;

        /// <summary>
        /// Login, Logout and Reset are raised for incoming codes 65, 67 and 69. Each gets its own
        /// BlockEventArgs.Parse of the body.
        /// </summary>
        public static EventHandler<BlockEventArgs> Login;

        public static EventHandler<BlockEventArgs> Logout;

        public static EventHandler<BlockEventArgs> Reset;

        /// <summary>
        /// Raised for incoming code 71 with empty arguments.
        /// </summary>
        public static EventHandler Tick;

        private static EventHandler<EventArgs> _opening;

        private static EventHandler<EventArgs> _opened;

        private static EventHandler<EventArgs> _closed;

        /// <summary>
        /// Raised for incoming code 81 with a parsed HostListMessage. Refresh (83) and Ping (99)
        /// get an empty one, and Fetch (97) a parsed one.
        /// </summary>
        public static EventHandler<HostListMessage> Lookup;

        public static EventHandler<HostListMessage> Refresh;

        public static EventHandler<HostListMessage> Fetch;

        public static EventHandler<HostListMessage> Ping;

        /// <summary>
        /// Raised for incoming code 102 with the body parsed by SyncMessage.Parse.
        /// </summary>
        public static EventHandler<SyncMessage> Probe;

        /// <summary>
        /// Raised for incoming code 161 with the body parsed by ScanRequest.FromJson.
        /// </summary>
        public static EventHandler<ScanRequest> Verified;

        /// <summary>
        /// Raised for incoming code 129 after the credential cache and label are updated.
        /// Discovered (131) gets empty IdentifiedArgs.
        /// </summary>
        public static EventHandler<IdentifiedArgs> Identified;

        public static EventHandler<IdentifiedArgs> Discovered;

        /// <summary>
        /// Raised for incoming code 113 after the route cache and name are updated. Cleared (115)
        /// gets an empty RouteGroup.
        /// </summary>
        public static EventHandler<RouteGroup> Snapshots;

        public static EventHandler<RouteGroup> Cleared;

        /// <summary>
        /// Raised for incoming code 117.
        /// </summary>
        public static EventHandler<ProgressArgs> Progress;

        /// <summary>
        /// Raised for incoming code 177.
        /// </summary>
        public static EventHandler<ManifestLoadedArgs> Received;

        private static EventHandler<EventArgs> _restored;

        private static EventHandler<EventArgs> _done;

        /// <summary>
        /// Raised for incoming code 52 with empty arguments.
        /// </summary>
        public static EventHandler<EventArgs> Flushed;

        private static EventHandler<EventArgs> _finished;

        /// <summary>
        /// Raised for incoming code 145 with the body parsed by Profile.FromJson.
        /// </summary>
        public static EventHandler<Profile> Accepted;

        /// <summary>
        /// Created once, lazily, inside Run under _padlock and never cleared in this class. It
        /// stays null until the first Run, which IsRunning and Shutdown both allow for.
        /// </summary>
        private static PipeClient _client;

        /// <summary>
        /// When true, failures caught in Run and SendCommand are rethrown after being logged.
        /// Inside the poller loop a rethrow from Run is caught again and handed to
        /// OnUnhandledException, so the thread keeps running.
        /// </summary>
        public static bool RethrowOnError;

        /// <summary>
        /// Called last by OnUnhandledException. Anything it throws goes only to Diagnostics2.Log.
        /// </summary>
        private static Action<Exception> _unhandledException;

        /// <summary>
        /// Label taken from the last code-129 message. SendPolicies uses it when its caller passes
        /// a null dataSrc.
        /// </summary>
        private static string _credentialSource;

        /// <summary>
        /// Name taken from the last code-113 message. SendRules uses it when dataSrc is null.
        /// </summary>
        private static string _routeSource;

        /// <summary>
        /// Starts as an empty array, so SendPolicies can run its comparison before any code-129
        /// message arrives. Only incoming messages replace it; sending does not.
        /// </summary>
        private static Credentials[] _cachedCredentials = new Credentials[0];

        /// <summary>
        /// Starts empty, and only incoming code 113 replaces it. SendRules compares new routes
        /// against it.
        /// </summary>
        private static Route[] _cachedRoutes = new Route[0];

        /// <summary>
        /// Written only under _padlock, after the thread has started. SendCommand reads it without
        /// the lock as a quick check, and StartPoller checks it again under the lock, so at most
        /// one poller thread is created.
        /// </summary>
        private static bool _threadCreated;

        /// <summary>
        /// Serializes client creation, Connect and every Send, so the poller and callers never use
        /// the client at the same time. Monitor is re-entrant, so a Connected handler on the same
        /// thread can still call SendCommand.
        /// </summary>
        private static readonly object _padlock = new object();

        /// <summary>
        /// Despite its name, this is raised from the client's Disconnected notification, which Run
        /// wires once.
        /// </summary>
        public static event EventHandler<EventArgs> Ready;

        /// <summary>
        /// Raised for incoming code 26.
        /// </summary>
        public static event EventHandler<UpdateArgs> Updated;

        /// <summary>
        /// Raised for incoming code 33 with true only when the body equals one fixed decoded
        /// string. The comparison is ordinal and case-sensitive.
        /// </summary>
        public static event Action<bool> StateChanged;

        /// <summary>
        /// Raised for incoming code 19 after PairingFormat.Parse splits the body into an id and a
        /// text.
        /// </summary>
        public static event EventHandler<PairingArgs> Pairing;

        /// <summary>
        /// Raised for incoming code 119 with the non-zero number that CodeNames returns for the
        /// body.
        /// </summary>
        public static event Action<int> CountChanged;

        /// <summary>
        /// Receives context text and the exception from OnConnectionFailedException, which every
        /// failure path here passes through.
        /// </summary>
        public static event Action<string, Exception> Logged;

        /// <summary>
        /// Receives each input event from OnInputEvent: code-1 payloads, the code-118 substitute
        /// from case 119, and the failure payloads from SendCommand.
        /// </summary>
        public static event Action<byte, Payload> Emitted;

        /// <summary>
        /// Raised after Emitted, and only for input events whose code is 50.
        /// </summary>
        public static event Action<Payload> Broadcast;

        /// <summary>
        /// True only when the client exists and reports connected. The &amp;&amp; short-circuit
        /// keeps a null client from being dereferenced.
        /// </summary>
        public static bool IsRunning
        {
            get
            {
                int result;
                if (_client != null)
                {
                    result = 0;
                }
                else
                {
                    result = 1;
                }
                return 0 == result && _client.IsConnected;
            }
        }

        /// <summary>
        /// Disconnects without clearing _client or stopping the poller. If the poller is running,
        /// its next Run pass sees the client is not connected and calls Connect again.
        /// </summary>
        public static void Shutdown()
        {
            var client = _client;
            if ((client == null ? 0 : 1) == 0)
            {
                return;
            }
            client.Disconnect();
        }

        /// <summary>
        /// Can be called more than once: under _padlock it returns early once the thread exists.
        /// The finally block releases the lock on that early return too.
        /// </summary>
        public static void StartPoller()
        {
            object padlock000 = _padlock;
            bool flag000 = false;
            try
            {
                Monitor.Enter(padlock000, ref flag000);

                int value;
                if (_threadCreated)
                {
                    value = 0;
                }
                else
                {
                    value = 1;
                }
                // value is 0 when a thread already exists, so the method leaves without creating
                // another.
                if (value == 0)
                {
                    return;
                }

                // The loop never ends on its own. Every exception that escapes Run, including
                // rethrows under RethrowOnError, goes to OnUnhandledException, and the 100 ms
                // sleep limits how often connection attempts repeat.
                ThreadStart start = delegate
                {
                    while (true)
                    {
                        try
                        {
                            Run();
                        }
                        catch (Exception ex)
                        {
                            OnUnhandledException(ex);
                        }
                        Thread.Sleep(100);
                    }
                };
                // As a background thread it does not keep the process alive after the foreground
                // threads end.
                var thread = new Thread(start){IsBackground = true};
                thread.Start();
                // Set only after Start returns, so if Start throws the flag stays false and a
                // later call can try again.
                _threadCreated = true;
            }
            finally
            {
                int value2;
                // flag000 is set by Monitor.Enter only once the lock is held, so Exit runs only
                // when there is a lock to release.
                if (flag000)
                {
                    value2 = 0;
                }
                else
                {
                    value2 = 1;
                }
                if (value2 == 0)
                {
                    Monitor.Exit(padlock000);
                }
            }
        }

        /// <summary>
        /// One connection pass, shared by the poller loop and by SendCommand. On first use it
        /// creates the client and subscribes its handlers; on every pass it connects if needed and
        /// raises Connected on success. Failures are logged and swallowed unless RethrowOnError is
        /// set.
        /// </summary>
        private static void Run()
        {
            try
            {
                object padlock000 = _padlock;
                bool flag000 = default(bool);
                try
                {
                    Monitor.Enter(padlock000, ref flag000);
                    // Creating and wiring happen together, only while _client is null, so each
                    // handler is subscribed exactly once however often Run is called.
                    if ((_client == null ? 0 : 1) == 0)
                    {
                        _client = new PipeClient();
                        var client = _client;

                        // Handles one received frame. A frame that fails prefix decoding is logged
                        // and dropped. Exceptions from parsing or from any subscriber are logged
                        // and sent to OnUnhandledException instead of reaching the client.
                        Action<byte[]> action000 = delegate(byte[] data)
                        {
                            try
                            {
                                byte commandCode;
                                string stringData;
                                if ((!BinaryFraming.TryDecodePrefix(data, out commandCode, out stringData) ? 0 : 1) == 0)
                                {
                                    OnErrorLog(StringDecoder.Decode(13199));
                                    return;
                                }
                                // Subscribers run on whatever thread the client uses to deliver
                                // MessageReceived.
                                InterpretCommand(commandCode, stringData);
                            }
                            catch (Exception ex)
                            {
                                // The formatted text includes the whole exception, and
                                // OnUnhandledException then reports the same exception through
                                // Logged and Diagnostics2.
                                OnErrorLog(string.Format(StringDecoder.Decode(13239), ex));
                                OnUnhandledException(ex);
                            }
                        };
                        client.MessageReceived += action000;

                        // Client errors take the unhandled-exception path. Diagnostics go through
                        // OnConnectionFailedExceptionError, which keeps end-of-stream and error-2
                        // cases out of Notice.
                        _client.ErrorOccurred += OnUnhandledException;
                        _client.DiagnosticReported += OnConnectionFailedExceptionError;

                        var client2 = _client;

                        // Disconnection raises Ready. The poller notices the lost connection on
                        // its own next pass.
                        Action action001 = delegate
                        {
                            var ready = Ready;
                            if ((ready == null ? 0 : 1) == 0)
                            {
                                return;
                            }
                            ready.Invoke(null, EventArgs.Empty);
                        };
                        client2.Disconnected += action001;
                    }

                    // Connect is called only when the client is not connected. If it returns
                    // without connecting, nothing is raised and the next pass tries again.
                    if ((!_client.IsConnected ? 0 : 1) == 0)
                    {
                        // BinaryFraming.Header is what gets passed to Connect.
                        _client.Connect(BinaryFraming.Header);

                        int value;
                        if (_client.IsConnected)
                        {
                            value = 0;
                        }
                        else
                        {
                            value = 1;
                        }
                        if (value == 0)
                        {
                            var connected = Connected;
                            if ((connected == null ? 0 : 1) == 0)
                            {
                                return;
                            }
                            connected.Invoke(null, EventArgs.Empty);
                        }
                    }
                }
                finally
                {
                    int value2;
                    if (flag000)
                    {
                        value2 = 0;
                    }
                    else
                    {
                        value2 = 1;
                    }
                    if (value2 == 0)
                    {
                        Monitor.Exit(padlock000);
                    }
                }
            }
            catch (Exception ex)
            {
                // Connection failures are reported twice, raw through Logged and formatted through
                // Notice, before the rethrow decision.
                OnConnectionFailedException(StringDecoder.Decode(13387), ex);
                OnErrorLog(string.Format(StringDecoder.Decode(13325), ex));
                // The throw statement rethrows the original exception. When Run was called from
                // SendCommand, that catch then logs it again.
                if (RethrowOnError)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Interprets the command and acts appropriately
        /// </summary>
        /// <param name="code">Command code</param>
        private static void InterpretCommand(byte code, string body)
        {
            // Each case copies its delegate into a local before the null check and the call, so
            // reassigning the field on another thread in between cannot cause a null call. A known
            // code with no subscriber returns silently; only unknown codes reach the final log.
            switch (code)
            {
                case 1:
                    {
                        // The body must look like "<byte>:<payload>". For "50:abc", indexOf is 2,
                        // b parses to 50 and "abc" goes to Payload.Parse. A missing colon (-1), an
                        // empty prefix (0) or a prefix outside 0–255 drops the message without
                        // logging.
                        int indexOf = body.IndexOf(':');
                        byte b;
                        if (indexOf < 1 || (!byte.TryParse(body.Substring(0, indexOf), out b) ? 0 : 1) == 0)
                        {
                            return;
                        }
                        var dictionary000 = Payload.Parse(body.Substring(indexOf + 1));
                        OnInputEvent(b, dictionary000);
                        // After the input event is raised, the payload's Message is also posted to
                        // Notice.
                        OnErrorLog(dictionary000.Message);
                        return;
                    }
                case 17:
                    {
                        var request = Request;
                        if ((request == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        request(null, new RequestArgs(body));
                        return;
                    }
                case 19:
                    {
                        PairingFormat.Parse(body, out var id, out var text);
                        var pairing = Pairing;
                        if ((pairing == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        pairing(null, new PairingArgs(id, text));
                        return;
                    }
                case 21:
                    {
                        var greeting = Greeting;
                        if ((greeting == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        greeting(null, new RequestArgs(body));
                        return;
                    }
                case 23:
                    {
                        var farewell = Farewell;
                        if ((farewell == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        farewell(null, new RequestArgs(body));
                        return;
                    }
                case 26:
                    {
                        var updated = Updated;
                        if ((updated == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        updated(null, new UpdateArgs(body));
                        return;
                    }
                case 33:
                    {
                        var stateChanged = StateChanged;
                        if ((stateChanged == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        stateChanged(body == StringDecoder.Decode(12943));
                        return;
                    }
                case 35:
                    {
                        var report = Report;
                        if ((report == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        report(null, VersionInfo.Parse(body));
                        return;
                    }
                case 49:
                    {
                        var sync = Sync;
                        if ((sync == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        sync(null, new ProfileEventArgs(body));
                        return;
                    }
                case 51:
                    {
                        var resync = Resync;
                        if ((resync == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        // The body is not passed on; subscribers always get empty arguments.
                        resync(null, new ProfileEventArgs());
                        return;
                    }
                case 52:
                    {
                        var flushed = Flushed;
                        if ((flushed == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        flushed(null, EventArgs.Empty);
                        return;
                    }
                case 53:
                    {
                        var finished = _finished;
                        if ((finished == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        finished(null, EventArgs.Empty);
                        return;
                    }
                case 65:
                    {
                        var login = Login;
                        if ((login == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        login(null, BlockEventArgs.Parse(body));
                        return;
                    }
                case 67:
                    {
                        var logout = Logout;
                        if ((logout == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        logout(null, BlockEventArgs.Parse(body));
                        return;
                    }
                case 69:
                    {
                        var reset = Reset;
                        if ((reset == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        reset(null, BlockEventArgs.Parse(body));
                        return;
                    }
                case 71:
                    {
                        var tick = Tick;
                        if ((tick == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        tick(null, EventArgs.Empty);
                        return;
                    }
                case 73:
                    {
                        var opening = _opening;
                        if ((opening == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        opening(null, EventArgs.Empty);
                        return;
                    }
                case 74:
                    {
                        var opened = _opened;
                        if ((opened == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        opened(null, EventArgs.Empty);
                        return;
                    }
                case 75:
                    {
                        var closed = _closed;
                        if ((closed == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        closed(null, EventArgs.Empty);
                        return;
                    }
                case 81:
                    {
                        var lookup = Lookup;
                        if ((lookup == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        lookup(null, HostListMessage.Parse(body));
                        return;
                    }
                case 83:
                    {
                        var refresh = Refresh;
                        if ((refresh == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        // The body is ignored here; only the arrival of code 83 is signalled.
                        refresh(null, new HostListMessage());
                        return;
                    }
                case 97:
                    {
                        var fetch = Fetch;
                        if ((fetch == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        fetch(null, HostListMessage.Parse(body));
                        return;
                    }
                case 99:
                    {
                        var ping = Ping;
                        if ((ping == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        ping(null, new HostListMessage());
                        return;
                    }
                case 102:
                    {
                        var probe = Probe;
                        if ((probe == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        probe(null, SyncMessage.Parse(body));
                        return;
                    }
                case 113:
                    {
                        // The route name and cache are updated before the subscriber check, so
                        // they change even when no Snapshots handler exists.
                        var group = RouteGroup.Parse(body);
                        _routeSource = group.Name;
                        // The cached routes come from a second parse of the same body, not from
                        // the group object given to subscribers, so a subscriber that changes that
                        // group does not change the cache.
                        _cachedRoutes = RouteGroup.Parse(body).Routes;
                        var snapshots = Snapshots;
                        if ((snapshots == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        snapshots(null, group);
                        return;
                    }
                case 115:
                    {
                        var cleared = Cleared;
                        if ((cleared == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        cleared(null, new RouteGroup());
                        return;
                    }
                case 117:
                    {
                        var progress = Progress;
                        if ((progress == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        progress(null, new ProgressArgs(body));
                        return;
                    }
                case 119:
                    {
                        // CodeNames maps the body to a count. Zero counts as a failed lookup and
                        // produces a substitute input event instead of CountChanged.
                        int count = CodeNames.Instance[body];
                        if ((count == 0 ? 0 : 1) == 0)
                        {
                            // This uses code 118, so it reaches Emitted but never Broadcast, which
                            // only fires for 50.
                            OnInputEvent(118, new Payload(EventCode.EventCode00, new string[] { StringDecoder.Decode(12947) }));
                            return;
                        }
                        var countChanged = CountChanged;
                        if ((countChanged == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        countChanged(count);
                        return;
                    }
                case 129:
                    {
                        // As with code 113, the label and credential cache are updated before the
                        // subscriber check. The cache comes from a second parse of the body.
                        var info = IdentifiedArgs.FromXml(body);
                        _credentialSource = info.Label;
                        _cachedCredentials = IdentifiedArgs.FromXml(body).Configs;
                        var identified = Identified;
                        if ((identified == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        identified(null, info);
                        return;
                    }
                case 131:
                    {
                        var discovered = Discovered;
                        if ((discovered == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        discovered(null, new IdentifiedArgs());
                        return;
                    }
                case 145:
                    {
                        var accepted = Accepted;
                        if ((accepted == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        accepted(null, Profile.FromJson(body));
                        return;
                    }
                case 161:
                    {
                        var verified = Verified;
                        if ((verified == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        verified(null, ScanRequest.FromJson(body));
                        return;
                    }
                case 177:
                    {
                        var received = Received;
                        if ((received == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        received(null, new ManifestLoadedArgs(body));
                        return;
                    }
                case 179:
                    {
                        var restored = _restored;
                        if ((restored == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        restored(null, EventArgs.Empty);
                        return;
                    }
                case 193:
                    {
                        var done = _done;
                        if ((done == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        done(null, EventArgs.Empty);
                        return;
                    }
                case 210:
                    {
                        var notice = Notice;
                        if ((notice == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        notice(null, ItemsEventArgs.FromXml(body));
                        return;
                    }
                case 209:
                    {
                        var alert = Alert;
                        if ((alert == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        alert(null, ItemsEventArgs.FromXml(body));
                        return;
                    }
                case 212:
                    {
                        var summary = Summary;
                        if ((summary == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        summary(null, new LookupResult(body));
                        return;
                    }
                case 214:
                    {
                        var detail = Detail;
                        if ((detail == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        detail(null, new DetailArgs(body));
                        return;
                    }
                case 215:
                    {
                        var status = Status;
                        if ((status == null ? 0 : 1) == 0)
                        {
                            return;
                        }
                        status(null, new StatusArgs(body));
                        return;
                    }
            }
            // Only codes matched by no case reach this line; the text includes the code and the
            // raw body.
            OnErrorLog(string.Format(StringDecoder.Decode(12893), code, body));
        }

        /// <summary>
        /// Posts a log line as a Notice with SortOrder.Descending, the same form SendNotice sends.
        /// With no Notice subscriber the line is dropped.
        /// </summary>
        private static void OnErrorLog(string s)
        {
            try
            {
                var logEntry = Notice;
                if ((logEntry == null ? 0 : 1) == 0)
                {
                    return;
                }
                // The catch sends subscriber exceptions to OnUnhandledException. That method does
                // not call back into OnErrorLog, so a failing Notice handler cannot cause a loop.
                logEntry(null, new ItemsEventArgs(new NoticeDetail(SortOrder.Descending, s)));
            }
            catch (Exception obj)
            {
                OnUnhandledException(obj);
            }
        }

        /// <summary>
        /// Reports an exception three ways: Logged with a fixed context text, Diagnostics2, and the
        /// optional _unhandledException callback. Each step is guarded, so it does not throw back
        /// to its caller.
        /// </summary>
        private static void OnUnhandledException(Exception eventArgs)
        {
            OnConnectionFailedException(StringDecoder.Decode(11958), eventArgs);
            Diagnostics2.Log(eventArgs);
            try
            {
                // A local copy, so the null check and the call see the same delegate.
                Action<Exception> unhandledException = _unhandledException;
                if ((unhandledException == null ? 0 : 1) == 0)
                {
                }
                else
                {
                    unhandledException(eventArgs);
                }
            }
            catch (Exception e)
            {
                Diagnostics2.Log(e);
            }
        }

        /// <summary>
        /// Every diagnostic reaches Logged, but only diagnostics other than a closed or missing
        /// pipe are also posted to Notice.
        /// </summary>
        private static void OnConnectionFailedExceptionError(string eventArgs, Exception e)
        {
            OnConnectionFailedException(eventArgs, e);

            var isPipeClosed = false;

            // EndOfStreamException is treated as the other end closing the stream.
            if (e is EndOfStreamException)
            {
                isPipeClosed = true;
            }
            // Win32 native error 2 is the system's file-not-found code, treated here like a closed
            // pipe.
            if (e is Win32Exception win32Exception && win32Exception.NativeErrorCode == 2)
            {
                isPipeClosed = true;
            }

            // These expected cases already went to Logged above, so returning here only keeps them
            // out of Notice.
            if (isPipeClosed)
            {
                return;
            }

            // Joins the context text, a fixed decoded separator and the exception message.
            OnErrorLog(eventArgs + StringDecoder.Decode(11819) + e.Message);
        }

        /// <summary>
        /// Forwards context text and an exception to Logged. Exceptions thrown by a subscriber go
        /// only to Diagnostics2.Log, so this method never throws.
        /// </summary>
        private static void OnConnectionFailedException(string eventArgs, Exception e)
        {
            try
            {
                Action<string, Exception> logged = Logged;
                if ((logged == null ? 0 : 1) == 0)
                {
                }
                else
                {
                    logged(eventArgs, e);
                }
            }
            catch (Exception e2)
            {
                Diagnostics2.Log(e2);
            }
        }

        /// <summary>
        /// Emitted gets every event. Broadcast also gets it only when the code is 50, which
        /// includes the failure payload SendCommand raises when a code-50 SendMessage fails.
        /// </summary>
        private static void OnInputEvent(byte eventCode, Payload eventData)
        {
            var emitted = Emitted;
            if ((emitted == null ? 0 : 1) == 0)
            {
            }
            else
            {
                emitted(eventCode, eventData);
            }

            if (eventCode != 50)
            {
                return;
            }
            Action<Payload> broadcast = Broadcast;
            if ((broadcast == null ? 0 : 1) == 0)
            {
                return;
            }
            broadcast(eventData);
        }

        /// <summary>
        /// Says whether an outgoing command code belongs to argument type T, matching the codes the
        /// Send methods use. For example, MatchesCode&lt;RouteGroup&gt;(114) is true (SendRules)
        /// and MatchesCode&lt;RouteGroup&gt;(113) is false. Any type not listed gives false.
        /// </summary>
        public static bool MatchesCode<T>(byte command)
        {
            int value;
            if (typeof(T) == typeof(UpdateArgs))
            {
                value = 0;
            }
            else
            {
                value = 1;
            }
            // In each block a value of 0 means T matched the tested type, and the method returns
            // the code check right away.
            if (0 == value)
            {
                return command == 25;
            }
            int value2;
            if (typeof(T) == typeof(LookupResult))
            {
                value2 = 0;
            }
            else
            {
                value2 = 1;
            }
            if (0 == value2)
            {
                return command == 211;
            }
            int num;
            if (typeof(T) == typeof(StatusArgs))
            {
                num = 0;
            }
            else
            {
                num = 1;
            }
            if (0 == num)
            {
                return command == 213;
            }
            int value3;
            if (typeof(T) == typeof(ProfileEventArgs))
            {
                value3 = 0;
            }
            else
            {
                value3 = 1;
            }
            if (0 == value3)
            {
                // 48 and 50 are the codes used by SendSubscribe and SendMessage.
                return command == 48 || command == 50;
            }
            int value4;
            if (typeof(T) == typeof(IdentifiedArgs))
            {
                value4 = 0;
            }
            else
            {
                value4 = 1;
            }
            if (0 == value4)
            {
                return command == 128 || command == 130;
            }
            int value5;
            if (typeof(T) == typeof(RouteGroup))
            {
                value5 = 0;
            }
            else
            {
                value5 = 1;
            }
            if (0 == value5)
            {
                return command == 112 || command == 114;
            }
            int value6;
            if (typeof(T) == typeof(ProgressArgs))
            {
                value6 = 0;
            }
            else
            {
                value6 = 1;
            }
            if (0 == value6)
            {
                return command == 116;
            }
            int value7;
            if (typeof(T) == typeof(Profile))
            {
                value7 = 0;
            }
            else
            {
                value7 = 1;
            }
            if (0 == value7)
            {
                return command == 144;
            }
            int value8;
            if (typeof(T) == typeof(ManifestLoadedArgs))
            {
                value8 = 0;
            }
            else
            {
                value8 = 1;
            }
            if (0 == value8)
            {
                return command == 176 || command == 180;
            }
            int value9;
            if (typeof(T) == typeof(SyncMessage))
            {
                value9 = 0;
            }
            else
            {
                value9 = 1;
            }
            if (0 == value9)
            {
                return command == 101;
            }
            int value10;
            if (typeof(T) == typeof(HostListMessage))
            {
                value10 = 0;
            }
            else
            {
                value10 = 1;
            }
            // The last test folds the type check into the result, so an unmatched type returns
            // false here.
            return 0 == value10 && (command == 82 || command == 98);
        }

        /// <summary>
        /// Sends the command with a null body.
        /// </summary>
        private static void SendCommand(byte command)
        {
            SendCommand(command, null);
        }

        /// <summary>
        /// Encodes and sends one command. It starts the poller if needed and, if not connected,
        /// runs one connection pass on the calling thread so the first send does not wait up to 100
        /// ms. Failures are logged, reported as an input event with the same code, and rethrown
        /// only under RethrowOnError.
        /// </summary>
        private static void SendCommand(byte command, string body)
        {
            try
            {
                // This check is made without the lock; StartPoller checks again under _padlock, so
                // racing callers still create only one thread.
                if (!_threadCreated)
                {
                    StartPoller();
                }

                // Run can also be running on the poller at this moment. Both take _padlock, so
                // whichever runs second sees the client already connected and skips Connect.
                if (!IsRunning)
                {
                    Run();
                }

                // The send happens under the same lock as Connect, so a frame is never written
                // while the poller is reconnecting.
                object padlock000 = _padlock;
                bool flag000 = false;
                try
                {
                    Monitor.Enter(padlock000, ref flag000);
                    _client.Send(BinaryFraming.EncodeWithPrefix(command, body));
                }
                finally
                {
                    int value3;
                    if (flag000)
                    {
                        value3 = 0;
                    }
                    else
                    {
                        value3 = 1;
                    }
                    if (value3 == 0)
                    {
                        Monitor.Exit(padlock000);
                    }
                }
            }
            catch (Exception ex)
            {
                // The context text ends with the decimal command code, for example a fixed prefix
                // followed by "114" for SendRules.
                OnConnectionFailedException(StringDecoder.Decode(11828) + command.ToString(), ex);
                OnErrorLog(string.Format(StringDecoder.Decode(10668), ex));
                // Subscribers learn that the command failed through Emitted with EventCode27 and
                // no arguments, keyed by the outgoing command code.
                OnInputEvent(command, new Payload(EventCode.EventCode27, Array.Empty<string>()));
                // When RethrowOnError is false the caller gets no exception and must rely on the
                // events above to learn of the failure.
                if (RethrowOnError)
                {
                    throw;
                }
            }
        }

        public static void SendHeartbeat()
        {
            SendCommand(16);
        }

        public static void SendPong()
        {
            SendCommand(25);
        }

        public static void SendReset()
        {
            SendCommand(32);
        }

        public static void SendClose()
        {
            SendCommand(64);
        }

        /// <summary>
        /// SendIdentity, SendRequestFrame, SendStart and SendStop go through Invoker.Invoke with
        /// numeric ids instead of SendCommand.
        /// </summary>
        public static void SendIdentity(Guid id, string entry)
        {
            Invoker.Invoke(7745635, null, null, new object[] { id, entry });
        }

        public static void SendRequestFrame(RequestFrame frame)
        {
            Invoker.Invoke(7741922, null, null, new object[] { frame });
        }

        public static void SendStart()
        {
            Invoker.Invoke(7745682, null, null, null);
        }

        public static void SendStop()
        {
            Invoker.Invoke(7745711, null, null, null);
        }

        public static void SendRefresh()
        {
            SendCommand(34);
        }

        public static void SendSubscribe()
        {
            SendCommand(48);
        }

        /// <summary>
        /// Uses code 50. If this send fails, the failure payload also reaches Broadcast.
        /// </summary>
        public static void SendMessage(SettingsProfile entry)
        {
            SendCommand(50, entry.ToJson());
        }

        /// <summary>
        /// SendNotice and SendWarning both send code 210 and differ only in sort order: Descending
        /// here, Random for warnings.
        /// </summary>
        public static void SendNotice(string ruleBody)
        {
            SendCommand(210, new ItemsEventArgs(new NoticeDetail(SortOrder.Descending, ruleBody)).ToText());
        }

        public static void SendWarning(string ruleBody)
        {
            SendCommand(210, new ItemsEventArgs(new NoticeDetail(SortOrder.Random, ruleBody)).ToText());
        }

        public static void SendDone()
        {
            SendCommand(211);
        }

        public static void SendRecord(Record record)
        {
            SendCommand(213, record.ToJson());
        }

        public static void SendEmpty()
        {
            SendCommand(80);
        }

        public static void SendItems(HostEntry[] hosts)
        {
            SendCommand(82, new HostListMessage(hosts).ToJson());
        }

        public static void SendPayload(IpRange range)
        {
            SendCommand(84, range.ToJson());
        }

        public static void SendFlush()
        {
            SendCommand(96);
        }

        public static void SendBulkItems(HostEntry[] hosts)
        {
            SendCommand(98, new HostListMessage(hosts).ToJson());
        }

        public static void SendFrame(IpRange range)
        {
            SendCommand(100, range.ToJson());
        }

        public static void SendFrame(SyncMessage next)
        {
            SendCommand(101, next.ToJson());
        }

        public static void SendEntries(BlockEntry[] entries)
        {
            SendCommand(68, new BlockEventArgs(entries).ToJson());
        }

        public static void SendQuery(ServiceStatus status)
        {
            SendCommand(70, new LevelEventArgs(status).ToText());
        }

        public static void SendSync()
        {
            SendCommand(160);
        }

        public static void SendSnapshot()
        {
            SendCommand(128);
        }

        /// <summary>
        /// Before sending, fills in settings for new credential entries, using the cache from the
        /// last code-129 message. It then sends them as XML under code 130. The cache is not
        /// updated by this send.
        /// </summary>
        public static void SendPolicies(Credentials[] credentials, string dataSrc = null)
        {
            // The callbacks in UpdateClientKnownUser run before the XML is built.
            UpdateClientKnownUser(CredentialConverter.Convert(credentials), CredentialConverter.Convert(_cachedCredentials));
            int command = 130;
            var value = new IdentifiedArgs(credentials);
            IdentifiedArgs val = value;
            string text = dataSrc;
            // Only null falls back to the cached label; an empty string is sent as it is.
            if ((dataSrc == null ? 0 : 1) == 0)
            {
                text = _credentialSource;
            }
            val.Label = text;
            SendCommand((byte)command, value.ToXml());
        }

        public static void SendBye()
        {
            SendCommand(112);
        }

        public static void SendCancel()
        {
            SendCommand(118);
        }

        /// <summary>
        /// Works like SendPolicies, but for routes: compares against the route cache, falls back to
        /// _routeSource for the name and sends under code 114.
        /// </summary>
        public static void SendRules(Route[] routes, string dataSrc = null)
        {
            UpdateClientKnownUser(CredentialConverter.Convert(routes), CredentialConverter.Convert(_cachedRoutes));
            byte command = 114;
            var value = new RouteGroup(routes);
            // As with SendPolicies, only a null dataSrc is replaced by the cached name.
            value.Name = dataSrc ?? _routeSource;
            SendCommand(command, value.ToXml());
        }

        /// <summary>
        /// Gives settings to each new entry that has none and passes them to its OnUpdate callback.
        /// A non-empty password creates new settings. Otherwise the settings of the first cached
        /// entry with the same Title are reused, or, failing that, AuthSettings.Create(null) is
        /// used.
        /// </summary>
        private static void UpdateClientKnownUser(CredentialEntry[] freshSorted, CredentialEntry[] cachedSorted)
        {
            CredentialEntry[] array000 = freshSorted;
            for (int i = 0; i < array000.Length; i = i + 1)
            {
                var entry = array000[i];

                // Entries that already have settings are skipped and their callbacks are not
                // called.
                if ((entry.Settings == null ? 0 : 1) != 0)
                {
                    continue;
                }
                // Matching is by Title only and takes the first match, so with duplicate cached
                // titles the earliest one wins.
                var match = cachedSorted.FirstOrDefault(delegate(CredentialEntry a)
                {
                    return a.Title == entry.Title;
                });
                Action<string, AuthSettings> action000 = entry.OnUpdate;
                var password = entry.Password;
                AuthSettings settings;
                // Example: a fresh entry "A" with an empty password and a cached "A" holding
                // settings S gives OnUpdate("", S). With password "p", settings come from
                // AuthSettings.Create("p") and the cache is not consulted.
                if (!string.IsNullOrEmpty(entry.Password))
                {
                    settings = AuthSettings.Create(entry.Password);
                }
                else
                {
                    // A cached match that itself has null settings is treated like no match.
                    settings = !((match == null ? 0 : 1) != 0) ? null : match.Settings;
                    if ((settings == null ? 0 : 1) == 0)
                    {
                        settings = AuthSettings.Create(null);
                    }
                }
                // The callback gets the entry's original password, which may be null or empty,
                // together with the chosen settings.
                action000(password, settings);
            }
        }

        public static void SendRule(Route route)
        {
            SendCommand(116, route.ToXml());
        }

        public static void SendPause()
        {
            SendCommand(36);
        }

        public static void SendResume()
        {
            SendCommand(208);
        }

        /// <summary>
        /// The version enum is sent as its decimal number; neo picks code 180 over 176. For
        /// example, an enum value of 3 sends "3" with code 176 when neo is false.
        /// </summary>
        public static void SendDatabaseVersion(rdpguard.lib.GeoIPDBVersion databaseVersion, bool neo = false)
        {
            byte command = ((!neo) ? (byte)176 : (byte)180);
            // Invariant culture keeps the number in plain digits whatever the thread's culture is.
            string csvString = ((int)databaseVersion).ToString(CultureInfo.InvariantCulture);
            SendCommand(command, csvString);
        }

        public static void SendRetry()
        {
            SendCommand(37);
        }

        public static void SendTick()
        {
            SendCommand(192);
        }

        public static void SendRuleRemoval(Route route)
        {
            SendCommand(144, route.ToXml());
        }
    }
}
