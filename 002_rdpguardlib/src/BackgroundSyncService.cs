using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

internal sealed class BackgroundSyncService : StartableBase
{
    internal static BackgroundSyncService Instance
    {
        get
        {
            return BackgroundSyncService.instanceHolder.Value;
        }
    }

    protected override string DisplayName
    {
        get
        {
            return StringTable.Get(23958);
        }
    }

    protected override void Activate()
    {
        object syncRoot = Holder.SyncRoot;
        bool flag = false;
        try
        {
            Monitor.Enter(syncRoot, ref flag);
            if (this.worker != null)
            {
                return;
            }
            this.worker = new Thread(new ThreadStart(this.Run))
            {
                IsBackground = true
            };
            this.worker.Start();
        }
        finally
        {
            if (flag)
            {
                Monitor.Exit(syncRoot);
            }
        }
    }

    public void Start2()
    {
        object syncRoot = Holder.SyncRoot;
        bool flag = false;
        try
        {
            Monitor.Enter(syncRoot, ref flag);
            if (this.worker != null)
            {
                this.worker.Interrupt();
                this.worker = null;
            }
            if (ServiceSettings2.Instance.CurrentPage.AllowOnly)
            {
                Holder.Scheduler.Reset();
                this.Activate();
            }
        }
        finally
        {
            if (flag)
            {
                Monitor.Exit(syncRoot);
            }
        }
    }

    private void Run()
    {
        try
        {
            Logger.Verbose(this.DisplayName + StringTable.Get(23982));
            try
            {
                object syncRoot = Holder.SyncRoot;
                bool flag = false;
                try
                {
                    Monitor.Enter(syncRoot, ref flag);
                    GeoIpConfig config = ServiceSettings2.Instance.CurrentPage;
                    if (config.AllowOnly && BackgroundSyncService.IsProbeReady())
                    {
                        Journal.Instance.Synchronize(config);
                    }
                }
                finally
                {
                    if (flag)
                    {
                        Monitor.Exit(syncRoot);
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception arg)
            {
                Logger.Error(string.Format(StringTable.Get(24032), arg));
            }
            Stopwatch stopwatch = Stopwatch.StartNew();
            TimeSpan timeSpan = TimeSpan.Zero;
            for (; ; )
            {
                try
                {
                    timeSpan = this.Poll(stopwatch.Elapsed, timeSpan);
                }
                catch (ThreadInterruptedException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    timeSpan = TimeSpan.Zero;
                    Logger.Error(StringTable.Get(23131) + string.Format(StringTable.Get(23162), Holder.RetryInterval.TotalMinutes, ex));
                }
                Thread.Sleep(Holder.RetryInterval);
            }
        }
        catch (ThreadInterruptedException)
        {
        }
    }

    private static bool IsProbeReady()
    {
        bool result;
        using (Probe probe = new Probe())
        {
            result = probe.IsAvailable();
        }
        return result;
    }

    private TimeSpan Poll(TimeSpan a, TimeSpan b)
    {
        object syncRoot = Holder.SyncRoot;
        lock (syncRoot)
        {
            GeoIpConfig config = ServiceSettings2.Instance.CurrentPage;
            if (!config.AllowOnly || this.activeSession != null)
            {
                return TimeSpan.Zero;
            }
            if (BackgroundSyncService.IsProbeReady())
            {
                if (a < b)
                {
                    return b;
                }
                TimeSpan timeSpan = Holder.Scheduler.GetRemaining(config);
                if (timeSpan > TimeSpan.Zero)
                {
                    return a + timeSpan;
                }
            }
            else
            {
                Logger.Error(StringTable.Get(23265));
            }
            string fingerprint = Holder.ComputeFingerprint(config);
            if (config.Countries.Length == 0)
            {
                this.ApplyResult(config, Array.Empty<PageFilter>(), Array.Empty<ValueTuple<string, IpAddressRange[]>>(), fingerprint);
                return TimeSpan.Zero;
            }
            this.activeSession = new Connection(new PageSet
            {
                Labels = (from country in config.Countries
                          select country.Title).ToArray<string>(),
                Mode = Choice.Value2,
                Flagged = config.LogBlocked,
                Pinned = config.LogAllowed,
                Product = ProductInfo.Name,
                Build = ProductInfo.Version,
                Source = DatabaseSources.ByVersion[config.DbVersion]
            })
            {
                Completed = delegate (object sender, EventArgs e)
                {
                    this.OnSessionCompleted((Connection)sender, fingerprint);
                }
            };
            try
            {
                ServiceTask.StartBackground(this.activeSession);
            }
            catch
            {
                this.activeSession = null;
                throw;
            }
            return TimeSpan.Zero;
        }
    }

    private void OnSessionCompleted(Connection a, string b)
    {
        object syncRoot = Holder.SyncRoot;
        lock (syncRoot)
        {
            if (!object.ReferenceEquals(a, this.activeSession))
            {
                return;
            }
            this.activeSession = null;
            GeoIpConfig currentConfig = ServiceSettings2.Instance.CurrentPage;
            if (!currentConfig.AllowOnly || b != Holder.ComputeFingerprint(currentConfig))
            {
                return;
            }
            if (!a.IsStopped)
            {
                Logger.Error(StringTable.Get(22721) + string.Format(StringTable.Get(22836), Holder.RetryInterval.TotalMinutes));
                return;
            }
            if (currentConfig.Countries.Any((PageFilter country) => !a.Response.Items.Any((PageFilter item) => item.Title == country.Title)))
            {
                throw new InvalidDataException(StringTable.Get(18098) + string.Format(StringTable.Get(22836), Holder.RetryInterval.TotalMinutes));
            }
            IpAddressRange[] array = (from source in a.Response.FirstRanges
                                      select new IpAddressRange(source)).Concat(from source in a.Response.SecondRanges
                                                                                select new IpAddressRange(source)).Concat(from source in a.Response.ThirdRanges
                                                                                                                          select new IpAddressRange(source)).ToArray<IpAddressRange>();
            PageFilter[] received = (from item in a.Response.Items
                                     where currentConfig.Countries.Any((PageFilter country) => country.Title == item.Title)
                                     select item).ToArray<PageFilter>();
            List<ValueTuple<string, IpAddressRange[]>> list = new List<ValueTuple<string, IpAddressRange[]>>();
            int num = 0;
            while (num < received.Length)
            {
                PageFilter filter = received[num];
                IpAddressRange[] array2 = (from source in filter.Filters
                                           select new IpAddressRange(source)).ToArray<IpAddressRange>();
                if (EnumerableExtensions.IsNullOrEmpty(array2))
                {
                    array2 = (from tag in filter.Tags
                              select IpAddressRange.Parse(tag)).ToArray<IpAddressRange>();
                }
                if (array2.Length == 0)
                {
                    throw new InvalidDataException(StringTable.Get(18260) + filter.Title + StringTable.Get(18290));
                }
                if (array.Any<IpAddressRange>())
                {
                    array2 = RangeSubtractor.SubtractRanges(array2, array);
                }
                list.Add(new ValueTuple<string, IpAddressRange[]>(filter.Key, array2));
                num++;
            }
            this.ApplyResult(currentConfig, received, list.ToArray(), b);
        }
    }

    private void ApplyResult(GeoIpConfig a, PageFilter[] b, ValueTuple<string, IpAddressRange[]>[] c, string d)
    {
        try
        {
            Journal.Instance.Update(a, c);
        }
        catch (Exception ex)
        {
            Logger.Error(StringTable.Get(16947) + string.Format(StringTable.Get(16994), Holder.RetryInterval.TotalMinutes, ex));
            return;
        }
        bool hasChanges = Journal.Instance.HasChanges;
        bool notify = a.ReportEnabled & hasChanges;
        if (b.Length != 0 | notify)
        {
            EnumerableExtensions.ForEach<PageFilter>(b, delegate (PageFilter filter)
            {
                filter.Tags = null;
            });
            EnumerableExtensions.ForEach<PageFilter>(b, delegate (PageFilter filter)
            {
                filter.Filters = null;
            });
            ServiceSettings2.Instance.RunCommand(delegate (GeoIpConfig config)
            {
                config.Countries = b;
                if (notify)
                {
                    config.Notify = true;
                }
            });
        }
        Holder.Scheduler.MarkCompleted(ServiceSettings2.Instance.CurrentPage, d);
        FirewallRules.Commit();
        Logger.Info(StringTable.Get(17050) + string.Format(StringTable.Get(17060), hasChanges));
    }

    public void Initialize()
    {
        object syncRoot = Holder.SyncRoot;
        bool flag = false;
        try
        {
            Monitor.Enter(syncRoot, ref flag);
            if (this.wakeSignal == null)
            {
                this.wakeSignal = new AutoResetEvent(true);
                ServiceSettings2.Instance.Pages.Changed += this.OnSettingsChanged;
                new Thread(new ThreadStart(this.ExpiryLoop))
                {
                    IsBackground = true
                }.Start();
            }
        }
        finally
        {
            if (flag)
            {
                Monitor.Exit(syncRoot);
            }
        }
    }

    private void ExpiryLoop()
    {
        DateTime? dateTime = null;
        for (; ; )
        {
            int num = (dateTime == null) ? -1 : 1000;
            DateTime t = DateTime.UtcNow;
            DateTime? dateTime2 = dateTime;
            bool flag = (((dateTime2 != null) ? new bool?(dateTime2.GetValueOrDefault() <= t) : null) ?? false);
            if (!flag && !this.wakeSignal.WaitOne(num))
            {
                continue;
            }
            try
            {
                dateTime = this.RemoveExpiredEntries();
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format(StringTable.Get(17117), ex));
                dateTime = new DateTime?(DateTime.MinValue);
                Thread.Sleep(5000);
            }
        }
    }

    private DateTime? RemoveExpiredEntries()
    {
        DateTime? result;
        object syncRoot = Holder.SyncRoot;
        lock (syncRoot)
        {
            GeoIpConfig config = ServiceSettings2.Instance.CurrentPage;
            int num = config.RemoveExpired(DateTime.UtcNow);
            result = config.TimedEntries.Min((HostEntry entry) => entry.ValidUntil);
            if (num == 0)
            {
                return result;
            }
            if (config.AllowOnly)
            {
                Journal.Instance.UpdateHosts(config.TimedEntries);
            }
            ServiceSettings2.Instance.SyncPages(config);
            Logger.Info(string.Format(StringTable.Get(17185), num));
        }
        FirewallRules.ApplyTimedEntries();
        FirewallRules.Commit();
        return result;
    }

    public void ReloadConfiguration(GeoIpConfig a, GeoIpConfig b)
    {
        if (!b.AllowOnly || a.ReportEnabled != b.ReportEnabled || a.SecondaryRule != b.SecondaryRule || a.TertiaryRule != b.TertiaryRule)
        {
            Journal.Instance.Invalidate();
            return;
        }
        if (!BackgroundSyncService.IsProbeReady())
        {
            return;
        }
        Journal.Instance.Clear();
        EnumerableExtensions.ForEach<PageFilter>(a.Countries.Where((PageFilter country) => !b.Countries.Any((PageFilter other) => country.Title == other.Title)), delegate (PageFilter country)
        {
            Journal.Instance.Remove(country.Key);
        });
        Journal.Instance.Synchronize(b);
    }

    public BackgroundSyncService()
    {
    }

    static BackgroundSyncService()
    {
        BackgroundSyncService.instanceHolder = new Lazy<BackgroundSyncService>(() => new BackgroundSyncService());
    }

    private void OnSettingsChanged(object a, EventArgs b)
    {
        this.wakeSignal.Set();
    }

    private static readonly Lazy<BackgroundSyncService> instanceHolder;

    private Thread worker;

    private Connection activeSession;

    private AutoResetEvent wakeSignal;
}
