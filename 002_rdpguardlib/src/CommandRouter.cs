using System;
using System.Linq;

internal sealed class CommandRouter : FramedStream
{
    private static PipeServer server;

    public static void Initialize()
    {
        // The pipe server is created once, so the error handler is attached only once even though
        // this method runs again on every reconnect.
        if((server == null ? 1 : 0) != 0)
        {
            server = new PipeServer();
            server.Error += (source, error) => Logger.k(string.Format(StringTable.bj(30024), source, error));
        }

        // A server that exists but has stopped is restarted here; SendMessage relies on this to
        // recover.
        if((!server.IsRunning ? 1 : 0) != 0)
        {
            server.Start3(FramedStream.Marker);
        }

        // Removing before adding keeps exactly one subscription per handler, however many times
        // Initialize runs.
        server.MessageReceived -= HandleMessage;
        server.MessageReceived += HandleMessage;

        Logger.a -= OnLogEntries;
        Logger.a += OnLogEntries;

        NotificationHub.SessionStarted -= OnItemsAdded;
        NotificationHub.SessionStarted += OnItemsAdded;

        NotificationHub.SessionStopped -= OnItemsRemoved;
        NotificationHub.SessionStopped += OnItemsRemoved;

        Logger.i(StringTable.bj(24957));
    }

    private static void OnLogEntries(object sender, EntriesEventArgs args)
    {
        SendMessage(210, args.Render());
    }

    private static void OnItemsAdded(object sender, ItemsEventArgs args)
    {
        SendMessage(67, args.a());
    }

    private static void OnItemsRemoved(object sender, ItemsEventArgs args)
    {
        SendMessage(69, args.a());
    }

    private static void SendMessage(byte code, string payload)
    {
        // Every push first brings the server back up if it is missing or stopped.
        if(server == null || (!server.IsRunning ? 1 : 0) != 0)
        {
            CommandRouter.Initialize();
        }

        System.Threading.Thread.Sleep(1);

        try
        {
            server.Broadcast(FramedStream.EncodeHeader(code, payload), false, null);
        }
        catch(NullReferenceException)
        {
            CommandRouter.Initialize();
        }
        catch(Exception ex)
        {
            Logger.j(string.Format(StringTable.bj(28219), ex));
        }
    }

    private static string GetStoreFormat()
    {
        // HasVersionTable wins over IsLegacy: version table gives 3, legacy only gives 2, neither
        // gives 1. Index 0 is never chosen, and the array must hold at least four items.
        int index = (!ElementStore.HasVersionTable ? 0 : 1) != 0 ? 3 : (!ElementStore.IsLegacy ? 0 : 1) != 0 ? 2 : 1;

        return fg.b[index];
    }

    private static void HandleMessage(byte[] message, bool elevated, Action<byte[]> respond, string client)
    {
        Action<byte[]> tmp = respond;

        // Error replies (code 1) start with the first raw byte of the request, or 0 when the
        // message is null or empty, then a fixed separator. All other codes send the payload
        // unchanged.
        Action<byte, string> reply = delegate(byte code, string payload)
        {
            tmp(FramedStream.EncodeHeader(code, code != 1 ? payload : (message != null && message.Length != 0 ? message[0] : (byte)0) + StringTable.bj(30030) + payload));
        };

        try
        {
            byte command;
            string body;

            // A frame that cannot be split is logged and dropped, and the client gets no reply at
            // all.
            if(!FramedStream.SplitHeader(message, out command, out body))
            {
                Logger.j(StringTable.bj(28370));
                return;
            }

            // Reserved commands from a non-elevated client are refused with an error and never
            // reach Execute.
            if(FramedStream.IsReservedByte(command) && (!elevated ? 1 : 0) != 0)
            {
                reply(1, new ErrorKind(ErrorCode.b).c());
                return;
            }

            Execute(command, body, reply, client);
        }
        catch(Exception ex)
        {
            Diagnostics2.cd_.a(ex, null);
            reply(1, ErrorKind.a(ex).c());
        }
    }

    /// <summary>
    /// Replies mostly use the command code plus one. Commands 24, 34, 36, 37, 84, 100, 210 and 211
    /// send no immediate reply. Unknown codes get error code 1.
    /// </summary>
    private static void Execute(byte command, string body, Action<byte, string> reply, string client)
    {
        switch(command)
        {
            case 16:
            {
                reply((byte)17, mq.ci_.a());
                break;
            }
            case 25:
            {
                EntryResolver.a(delegate(ByteMixer result)
                    {
                        reply((byte)26, result.a());
                    },
                    delegate(ErrorKind error)
                    {
                        reply((byte)1, error.c());
                    });

                break;
            }
            case 18:
            {
                Guid requestId;
                string target;

                // The request id parsed from the body is echoed in reply 19.
                mp.b(body, out requestId, out target);

                ClientHooks.RegisterCallback(target, delegate(ByteMixer result)
                {
                    reply((byte)19, mp.a(requestId, result.a()));
                });

                break;
            }
            case 20:
            {
                ClientHooks.RegisterHandler(ItemDescriptor.Create(body), delegate(ByteMixer result)
                {
                    reply((byte)21, result.a());
                });

                break;
            }
            case 22:
            {
                ClientHooks.RegisterStateCallback(delegate(bool state)
                {
                    reply((byte)23, new ByteMixer() { j = state }.a());
                });

                break;
            }
            case 24:
            {
                mq.b();

                break;
            }
            case 32:
            {
                reply((byte)33, (FileWatcher.Instance.IsWatching ? StringTable.bj(27962) : StringTable.bj(28456)));
                break;
            }
            case 34:
            {
                UpdateChecker.CheckForUpdates();
                break;
            }
            case 36:
            {
                AuditPolicy.Enforce();
                break;
            }
            case 37:
            {
                RegistryCleaner.CleanRegistry();
                Logger.i(StringTable.bj(27940));
                break;
            }
            case 48:
            {
                reply((byte)49, ServiceSettings2.Instance.ToXml());
                break;
            }
            case 50:
            {
                // Capture the old page before applying, or both sync services would get the same
                // value twice.
                lock(Holder.SyncLock)
                {
                    var previous = ServiceSettings2.Instance.CurrentPage;

                    ServiceSettings2.Instance.ApplyCommand(ServiceSettings2.Open(body, false));
                    PollingSyncService.Instance.UpdateSnapshot(previous, ServiceSettings2.Instance.CurrentPage);
                    BackgroundSyncService.Instance.ReloadConfiguration(previous, ServiceSettings2.Instance.CurrentPage);
                }

                // The reply and the broadcast happen outside the lock. Code 49 pushes the new
                // settings to every client, the same payload case 48 returns.
                reply((byte)51, null);

                SendStatus();

                break;
            }
            case 52:
            {
                // The UnauthorizedAccessException is turned into an error reply by the catch in
                // HandleMessage.
                if(string.IsNullOrEmpty(client))
                {
                    throw new UnauthorizedAccessException(StringTable.bj(28035));
                }

                server.Broadcast(FramedStream.EncodeHeader(52, null), false, client);

                reply((byte)53, null);

                break;
            }
            case 64:
            {
                reply((byte)65, DescribeItems());
                break;
            }
            case 66:
            {
                // Acknowledged with 74 instead of 67, because 67 is the push code for added items.
                EnumerableExtensions.ForEach(PayloadEnvelope.FromJson(body).Items, new Action<Alert>(r => NotificationHub.Trace(r, true)));
                reply((byte)74, null);

                break;
            }
            case 68:
            {
                // Acknowledged with 75 instead of 69, because 69 is the push code for removed
                // items.
                NotificationHub.f(ItemsEventArgs.b(body).arf, true);
                reply((byte)75, null);

                break;
            }
            case 70:
            {
                var kind = ModeChangedEventArgs.Parse(body).Kind;

                // LabelKind.d clears everything; any other kind removes only the records whose
                // mode matches it.
                if(LabelKind.d == kind)
                {
                    NotificationHub.g(true);
                }
                else
                {
                    NotificationHub.f(RecordHub.Instance.Items.Where(r0 => r0.aqq.Mode == kind).ToArray(), true);
                }

                reply((byte)71, null);
                break;
            }
            case 72:
            {
                BlockMonitorService.Instance.HandleAlerts(PayloadEnvelope.FromJson(body), StringTable.bj(28125), false);
                reply((byte)73, null);

                break;
            }
            case 80:
            {
                reply((byte)81, PolicyStore.Instance.CreateSnapshot().ToJson());
                break;
            }
            case 82:
            {
                PolicyStore.Instance.SetEntries(HostSnapshot.Parse(body).Entries);
                reply((byte)83, null);

                break;
            }
            case 84:
            {
                // SetEntries replaces the whole list, so the new range is appended to the current
                // entries, labelled with local time.
                var entries = PolicyStore.Instance.a().Concat(new HostEntry[]
                         {
                                new HostEntry
                                {
                                    Range = (IpAddressRange.FromJson(body)),
                                    Label = string.Format(StringTable.bj(19480), DateTime.Now)
                                }
                         }).ToArray();
                PolicyStore.Instance.SetEntries(entries);

                break;
            }
            case 96:
            {
                reply((byte)97, new HostSnapshot(SyncStore.Instance.a()).ToJson());
                break;
            }
            case 98:
            {
                SyncStore.Instance.SetEntries(HostSnapshot.Parse(body).Entries);
                reply((byte)99, null);

                break;
            }
            case 100:
            {
                SyncStore.Instance.AddEntries(new HostEntry[]
                        {
                                new HostEntry
                                {
                                    Range = (IpAddressRange.FromJson(body)),
                                    Label = string.Format(StringTable.bj(19480), DateTime.Now)
                                }
                        });

                break;
            }
            case 101:
            {
                var request = ClientMessage.FromJson(body);
                var response = new ClientMessage()
                {
                    Id = request.Id
                };

                try
                {
                    // A failure goes into Note with the request Id still echoed, and not into an
                    // error code 1 reply. Revision then keeps its default.
                    response.Revision = SyncStore.Instance.AddEntries(request.Items);

                    Logger.i(StringTable.bj(19489) + string.Format(StringTable.bj(19529), response.Revision));
                }
                catch(Exception ex)
                {
                    response.Note = ex.Message;

                    Logger.j(string.Format(StringTable.bj(19653), ex));
                }

                reply((byte)102, response.ToJson());
                break;
            }
            case 112:
            {
                reply((byte)113, ElementStore.CreateSnapshot());
                break;
            }
            case 114:
            {
                ElementStore.Restore(em.b(body));
                // The requester gets 115, then every client is sent the new format with code 119,
                // as in case 118.
                reply((byte)115, null);

                SendMessage(119, GetStoreFormat());

                break;
            }
            case 116:
            {
                var entry = SettingsEntry.Parse(body);

                // Context depends on the provider: kinds d, e and f get the build version with
                // 100, kind h gets null, and all others get a loopback entry.
                ElementStore.Remove(entry);

                switch(entry.Provider.b)
                {
                    case ProviderKind.d:
                    case ProviderKind.e:
                    case ProviderKind.f:
                    {
                        entry.Target.Context = new BaseDocument() { x = BuildInfo.Version, v = 100 };
                        break;
                    }
                    case ProviderKind.h:
                    {
                        entry.Target.Context = null;
                        break;
                    }
                    default:
                    {
                        entry.Target.Context = new CacheEntry() { aqq = new Alert { Kind = new IpAddressRange(System.Net.IPAddress.Loopback), Url = StringTable.bj(19695), Label = StringTable.bj(19695) } };
                        break;
                    }
                }

                // The completion handler is attached before Send, so reply 117 can come from here
                // or from the failure branch below.
                entry.Target.Completed = delegate(object sender, EventArgs args) { reply((byte)117, DescribeTask((BackgroundTask)sender)); };

                // If Send refuses the task, it is marked Unknown with an error and answered at
                // once.
                if((!SubscriptionHooks.Send(entry.Target) ? 0 : 1) == 0)
                {
                    entry.Target.State = Toggle.Unknown;
                    entry.Target.Failure = new ErrorKind(ErrorCode.s);

                    reply((byte)117, DescribeTask(entry.Target));
                }

                break;
            }
            case 118:
            {
                reply((byte)119, GetStoreFormat());
                break;
            }
            case 128:
            {
                reply((byte)129, EntryStore.ExportEntries());
                break;
            }
            case 130:
            {
                EntryStore.ImportEntries(EntryBundle.b(body));
                reply((byte)131, null);

                break;
            }
            case 144:
            {
                var entry = SettingsEntry.Parse(body);

                ElementStore.Remove(entry);

                var source = (object)entry.Target as br;

                // Only targets of type br can be handled here, and any other target raises
                // StoreException.
                if(source == null)
                {
                    throw new StoreException(ErrorCode.y);
                }

                var task = new bq()
                {
                    d_ = source.e
                };

                task.Completed = delegate(object sender, EventArgs args)
                {
                    // A stopped task reports its collected checksums with no failure. Otherwise it
                    // reports an empty array and the task's Failure.
                    var result = new bo()
                    {
                        d = ((ServiceTask)task).IsStopped ? ((bq)sender).e_ : new Checksum[0],
                        c = ((ServiceTask)task).IsStopped ? null : task.Failure
                    };

                    reply((byte)145, result.a());
                };

                ServiceTask.StartBackground(task);

                return;
            }
            case 160:
            {
                ConfigPayload payload;

                // If the device locator fails its type initialization, the client still gets reply
                // 161, with Enabled false instead of an error.
                try
                {
                    payload = new ConfigPayload() { Entries = PacketDeviceLocator.AllDeviceInfos.Value };
                }
                catch(TypeInitializationException)
                {
                    payload = new ConfigPayload() { Enabled = false };

                    Logger.j(StringTable.bj(19729));
                }

                reply((byte)161, payload.ToJson());
                break;
            }
            case 176:
            case 180:
            {
                // Both commands answer with 177; only 180 passes true.
                LocaleResolver.ResolveVersion(body, new Action<string>(r => reply((byte)177, r)), command == 180);
                break;
            }
            case 178:
            {
                // Background sync is started before polling is stopped.
                BackgroundSyncService.Instance.Start2();
                PollingSyncService.Instance.Stop();

                reply((byte)179, null);
                break;
            }
            case 192:
            {
                PollingWorker.Instance.Start2();
                reply((byte)193, null);

                break;
            }
            case 208:
            {
                reply((byte)209, new EntriesEventArgs(Logger.es_).Render());
                break;
            }
            case 210:
            {
                Logger.h(EntriesEventArgs.Parse(body).Entries);
                break;
            }
            case 211:
            {
                UpdateChecker.SubscribeMessages(new Action<string>(r => reply((byte)212, new ConfigDocument() { Notes = r }.ToXml())));

                break;
            }
            case 213:
            {
                UpdateChecker.SubscribeEvents(ConfigDocument.FromXml(body),
                    new Action<string>(r => reply((byte)214, r)),
                    new Action<bool>(r => reply((byte)215, r.ToString())));

                break;
            }
            default:
            {
                reply((byte)1, new ErrorKind(ErrorCode.a, StringTable.bj(19753)).c());
                break;
            }
        }
    }

    public static void NotifyAll(ByteMixer data)
    {
        Dispatcher.by(3412477, null, null, new object[] { data });
    }

    public static void SendVersion(Version version)
    {
        SendMessage(35, new VersionInfo() { Version = version }.Format());
    }

    public static void SendIdentity()
    {
        SendMessage(65, DescribeItems());
    }

    private static string DescribeItems()
    {
        // Live records and journal entries are sent together. Code 65 is used both for the reply
        // to 64 and for the SendIdentity push.
        return new ItemsEventArgs(RecordHub.Instance.Items.Concat(Journal.j_.l_).ToArray()).a();
    }

    public static void SendStatus()
    {
        SendMessage(49, ServiceSettings2.Instance.ToXml());
    }

    private static string DescribeTask(BackgroundTask task)
    {
        return new ControlMessage() { aq = task.State, ar = task.Failure }.c();
    }
}
