/*
 * Collects queued alerts and sends them as one PagesPage through a background PageFetchOperation,
 * allowing only one send at a time and backing off between sends. Enqueue adds to a list guarded
 * by its own lock. A thread started by Activate loops under stateLock and waits while a send is in
 * flight, the service is disabled or the file watcher is idle. Otherwise it calls ProcessPending
 * once the backoff interval has passed. CurrentSendCompleted filters the response, passes fresh
 * alerts on, advances the stored timestamp and calls UpdateBackoff, which clears currentTask and
 * wakes the loop. Start2 resets this state and forces an immediate send.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

internal sealed class PollingWorker : StartableBase
{
    private static readonly Lazy<PollingWorker> instance = new Lazy<PollingWorker>(() => new PollingWorker());
    /// <summary>
    /// Upper bound for backoffMinutes: doubling from 11 gives 11, 22, then 44, and later failures
    /// stay at 44.
    /// </summary>
    private static readonly int maxBackoffMinutes = 44;

    private readonly List<Alert> pendingItems;
    private readonly object stateLock;
    private readonly Stopwatch runTimer;
    /// <summary>
    /// Zero means no recorded failure, and CurrentBackoff then reports 11 minutes.
    /// </summary>
    private int backoffMinutes;
    /// <summary>
    /// Set by Start2 to skip the backoff wait and to freeze backoff changes and completion handling
    /// until ProcessPending clears it.
    /// </summary>
    private bool stopRequested;
    private Thread workerThread;
    /// <summary>
    /// Non-null while a send is in flight; neither the loop nor ProcessPending starts another until
    /// UpdateBackoff clears it.
    /// </summary>
    private PageFetchOperation currentTask;

    DateTime PrevTime
    {
        get
        {
            // Returned for every unusable case: one day before now.
            DateTime defTime = DateTime.Now.AddDays(-1);
            string[] args = SettingsStore.Instance.GetValues(4);
            // A stored value is used only when there is exactly one; otherwise the value from
            // ServiceSettings2 is used.
            string prevTimeStr = args.Length == 1 ? args[0] : ServiceSettings2.Instance.Label.h;
            if (String.IsNullOrEmpty(prevTimeStr)) return defTime;

            long prevTimeInt64;
            if (!Int64.TryParse(prevTimeStr, out prevTimeInt64)) return defTime;

            try
            {
                DateTime prevTime = DateTime.FromBinary(prevTimeInt64);
                // When nothing was stored, the fallback is written to slot 4 so later reads find
                // it; with two or more stored values nothing is written.
                if (args.Length == 0)
                    SettingsStore.Instance.SetValues(4, new string[] { prevTimeStr });

                TimeSpan difference = DateTime.Now - prevTime;
                // Duration makes the check work both ways, so a time more than 24 hours in the
                // future is rejected too; a value 30 hours old yields now minus one day.
                difference = difference.Duration();
                if (difference.TotalHours > 24)
                    return defTime;

                return prevTime;
            } catch(Exception ex)
            {
                Logger.j($"Unable to parse the previous time: {ex}");
                return defTime;
            }
        }

        set
        {
            // Stored as the ToBinary integer in invariant culture, so the getter's Int64.TryParse
            // and FromBinary restore it.
            SettingsStore.Instance.SetValues(4, new string[] { value.ToBinary().ToString(System.Globalization.CultureInfo.InvariantCulture) });
        } 
    }

    internal static PollingWorker Instance
    {
        get { return instance.Value; }
    }

    protected override string DisplayName
    {
        get { return "Brute monitor"; }
    }

    internal int CurrentBackoff
    {
        get
        {
            lock (stateLock)
            {
                // A value of 0 gives 11, so 11 minutes is both the first failure step and the
                // interval when no failure is recorded.
                return backoffMinutes == 0 ? 11 : backoffMinutes;
            }
        }
    }

    protected override void Activate()
    {
        lock (stateLock)
        {
            // Keeps at most one registered worker thread.
            if (workerThread != null)
                return;

            workerThread = new Thread(BruteMonitorThreadFunc)
            {
                IsBackground = true
            };
            try
            {
                workerThread.Start();
            }
            catch
            {
                // Clears the field so a later Activate can retry after a failed start.
                workerThread = null;
                throw;
            }
        }
    }

    public void Start2()
    {
        lock (stateLock)
        {
            backoffMinutes = 0;
            stopRequested = true;
            // MinValue is more than 24 hours from now, so the next PrevTime read returns now minus
            // one day.
            PrevTime = DateTime.MinValue;
            // When the service is disabled, clearing workerThread ends a running loop, because the
            // loop only continues while it is the registered thread.
            if (ServiceSettings2.Instance.ServiceEnabled.j)
                Activate();
            else
                workerThread = null;

            // Wakes the loop from any Monitor.Wait so it rechecks the new state at once.
            Monitor.PulseAll(stateLock);
        }
    }

    private void BruteMonitorThreadFunc()
    {
        try
        {
            Logger.m(DisplayName + "Thread start");

            lock (stateLock)
            {
                // Monitor.Wait releases stateLock while waiting, so other methods can take the
                // lock in the meantime.
                while (Thread.CurrentThread == workerThread)
                {
                    if (currentTask != null || !ServiceSettings2.Instance.ServiceEnabled.j)
                    {
                        // Untimed wait: only a PulseAll from UpdateBackoff or Start2 wakes it.
                        Monitor.Wait(stateLock);
                        continue;
                    }

                    if (!FileWatcher.Instance.IsWatching)
                    {
                        // The watcher state is not signalled, so it is polled every second.
                        Monitor.Wait(stateLock, 1000);
                        continue;
                    }

                    if (!stopRequested)
                    {
                        if (runTimer.IsRunning)
                        {
                            // With a backoff of 11 and 200000 ms elapsed, 660000 - 200000 = 460000
                            // ms remain to wait; a stopped timer skips the wait entirely.
                            long timeout = (CurrentBackoff * 60 * 1000) - runTimer.ElapsedMilliseconds;
                            if (timeout > 0)
                            {
                                Monitor.Wait(stateLock, (int)timeout);
                                continue;
                            }
                        }
                    }

                    try
                    {
                        // Runs with stateLock held, and the lock inside ProcessPending re-enters
                        // it.
                        ProcessPending();
                    }
                    catch (Exception ex)
                    {
                        // Restarting the timer makes the next attempt wait a full backoff period
                        // instead of retrying at once.
                        runTimer.Restart();
                        Logger.j(string.Format("{0}: {1}", DisplayName, ex));
                        continue;
                    }
                }
            }
        }
        finally
        {
            lock(stateLock)
            {
                // Clears the field only if no newer thread has been registered meanwhile.
                if(Thread.CurrentThread == workerThread)
                {
                    workerThread = null;
                }
            }
        } 
    }

    Alert[] Get()
    {
        lock (pendingItems)
        {
            // The whole list is cleared, so items rejected by DeviceValidator.a are dropped.
            var res = pendingItems.Where(b => DeviceValidator.a(b.ala)).ToArray();
            pendingItems.Clear();
            return res;
        }
    }

    public void ProcessPending()
    {
        if (!ServiceSettings2.Instance.ServiceEnabled.j || !FileWatcher.Instance.IsWatching)
            return;

        // Quick check without the lock, repeated under stateLock below because another caller may
        // start a send in between.
        if (Volatile.Read(ref currentTask) != null)
            return;

        lock (stateLock)
        {
            if (currentTask != null)
                return;

            if (!FileWatcher.Instance.IsWatching)
                return;

            stopRequested = false;
            Alert[] events = Get();
            PagesPage page = new PagesPage();
            // Keeps one alert per ala value, the one enqueued first.
            page.Pages = events.GroupBy(b => b.ala).Select(g => g.First()).ToArray();
            page.Timestamp = PrevTime;
            page.r = mq.cg_;
            page.s = mq.ch_;
            page.x = BuildInfo.Version;

            currentTask = new PageFetchOperation(page)
            {
                Completed = CurrentSendCompleted
            };

            try
            {
                ServiceTask.StartBackground(currentTask);
            }
            catch
            {
                // Counts as a failure and clears currentTask, so the loop does not wait forever on
                // a send that never started.
                UpdateBackoff(false);
                throw;
            }
        }
    }

    private void CurrentSendCompleted(object sender, EventArgs e)
    {
        PageFetchOperation completedSend = (PageFetchOperation)sender;
        lock (stateLock)
        {
            // A value of 0 lets PrevTime advance, and 1 means the watcher stopped. Other values
            // come from NotificationHub.ValidateSessions, and only 2 keeps the send from counting
            // as a success.
            int outcome = 0;
            try
            {
                // After Start2 the response is ignored, but the finally block still clears
                // currentTask.
                if (stopRequested)
                    return;

                PagesPage response = completedSend.Response;
                if (completedSend.IsStopped)
                {
                    if (!FileWatcher.Instance.IsWatching)
                    {
                        outcome = 1;
                        return;
                    }

                    var exclusions = RecordHub.t_.u_;
                    // Drops pages whose ala matches an entry already in RecordHub.t_.u_.
                    Alert[] fresh = response.Pages.Where(b => !exclusions.Any(c => c.aqq.ala == b.ala)).ToArray();
                    if (response.Pages.Any())
                    {
                        Logger.i(string.Format("{0} | ", response.Pages.Length) + string.Format("{0}", fresh.Length));
                    }

                    if (fresh.Any())
                    {
                        outcome = NotificationHub.ValidateSessions(fresh, "Events", true);
                    }

                    if (outcome != 0)
                        return;

                    if (response.Timestamp != DateTime.MinValue)
                    {
                        // Advanced only when outcome stayed 0, so otherwise the next request
                        // reuses the old timestamp.
                        PrevTime = response.Timestamp;
                    }
                }
            }
            finally
            {
                // Success needs IsStopped and an outcome other than 2; a send without IsStopped
                // counts as a failure.
                UpdateBackoff(completedSend.IsStopped && outcome != 2);
                // Resetting stops the timer, so the loop skips the backoff wait once the watcher
                // resumes.
                if (outcome == 1)
                    runTimer.Reset();
            }
        }
    }

    void UpdateBackoff(bool success)
    {
        lock (stateLock)
        {
            // During a Start2 reset the backoff and timer are left alone, but the task is still
            // cleared and waiters are woken.
            if (!stopRequested)
            {
                if (success)
                    backoffMinutes = 0;
                else
                    backoffMinutes = backoffMinutes == 0 ? 11 : Math.Min(backoffMinutes * 2, maxBackoffMinutes);

                runTimer.Restart();
            }

            currentTask = null;
            Monitor.PulseAll(stateLock);
        }
    }

    internal void Enqueue(Alert[] items)
    {
        // Uses its own lock, so producers never block on stateLock while the loop or a completion
        // holds it.
        lock (pendingItems)
        {
            pendingItems.AddRange(items);
        }
    }

    public PollingWorker()
    {
        pendingItems = new List<Alert>();
        stateLock = new object();
        runTimer = new System.Diagnostics.Stopwatch();
    }
}
