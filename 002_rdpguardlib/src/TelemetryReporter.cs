/*
 * Runs as a singleton background worker that collects queued BanRecords and sends them in batches
 * as one job at a time. Run waits on syncRoot until the feature is enabled, mz.bif.cg_ holds, no
 * job is in flight and the interval in minutes has passed since the stopwatch restarted; then it
 * calls Flush. Flush drains pending, keeps one record per ajg, adds the last-check time and queues
 * an lf job. OnJobCompleted drops records that already match a rule, passes the rest to
 * BanActions.d and moves the stored last-check time forward on success. Complete then adjusts the
 * back-off interval and wakes the waiting thread. RequestRefresh forces the next flush to run at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using rdpguard_plugin_api;

internal sealed class TelemetryReporter : WorkerBase
{
    /// <summary>
    /// In minutes, because Run multiplies it by 60 * 1000.
    /// </summary>
    private const int DefaultInterval = 11;

    /// <summary>
    /// 44 minutes. Repeated failures raise the interval from 11 to 22 to 44, where it stays.
    /// </summary>
    private static readonly int MaxInterval = DefaultInterval * 4;

    private static readonly Lazy<TelemetryReporter> instance = new Lazy<TelemetryReporter>(() => new TelemetryReporter());

    /// <summary>
    /// Guarded by its own lock rather than syncRoot. Flush takes this lock while holding syncRoot,
    /// so the lock order is syncRoot, then pending.
    /// </summary>
    private readonly List<BanRecord> pending = new List<BanRecord>();

    private readonly object syncRoot = new object();

    private readonly Stopwatch stopwatch = new Stopwatch();

    /// <summary>
    /// Zero means that DefaultInterval applies.
    /// </summary>
    private int interval;

    /// <summary>
    /// While set, Run skips its wait, and the completion path neither changes the interval nor
    /// restarts the stopwatch.
    /// </summary>
    private bool refreshRequested;

    /// <summary>
    /// Run loops only while it is running on this thread, so clearing or replacing the field makes
    /// the old loop exit.
    /// </summary>
    private Thread thread;

    /// <summary>
    /// Non-null while a job is in flight, and Flush refuses to queue another until Complete clears
    /// it.
    /// </summary>
    private lf currentJob;

    protected override string Name => StringResolver.bj(18261);

    public void RequestRefresh()
    {
        lock (syncRoot)
        {
            refreshRequested = true;
            interval = 0;
            // Stores MinValue's binary form, which is 0. The getter turns that back into MinValue,
            // finds it more than 24 hours old and falls back to 24 hours ago.
            LastCheckTime = DateTime.MinValue;

            if (AppContext.cr_.am.j)
            {
                Start();
            }
            else
            {
                // When the feature is disabled, clearing the thread makes a running loop exit once
                // it wakes.
                thread = null;
            }

            Monitor.PulseAll(syncRoot);
        }
    }

    private DateTime LastCheckTime
    {
        get
        {
            DateTime result_val = DateTime.Now.AddHours(-1 * 24); // Start checking logs from 24 hours ago

            string[] lastCheckInfo = oh.e.a(4);
            // An empty result from oh.e.a(4) selects the fallback. That fallback is then written
            // back to slot 4 below.
            string lastCheckTimestamp = lastCheckInfo.Length == 1 ? lastCheckInfo[0] : AppContext.cr_.an.h; //fallback value for an upgrade from an older version

            long lastCheckVarInt64;
            if (String.IsNullOrEmpty(lastCheckTimestamp) || !long.TryParse(lastCheckTimestamp, out lastCheckVarInt64))
            {
                return result_val;
            }

            try
            {
                var timestamp = DateTime.FromBinary(lastCheckVarInt64);

                if (lastCheckInfo.Length == 0)//upgrade from an older version
                {
                    oh.e.b(4, new[] { lastCheckTimestamp });
                }

                // Duration makes the check symmetric: a stamp 2 hours old or 2 hours in the future
                // is used, while one 30 hours old gives 24 hours ago.
                if (((DateTime.Now - timestamp).Duration()).TotalHours <= 24) // If the last check was less than 24 hours ago, resume from it.
                {
                    result_val = timestamp;
                }
            }
            catch (Exception e)
            {
                Logger.j(String.Format(StringResolver.bj(18420), e));
            }

            return result_val;
        }
        // Written with ToBinary and the invariant culture, so the getter's long.TryParse and
        // FromBinary read it back exactly.
        set { oh.e.b(4, new[] { value.ToBinary().ToString(System.Globalization.CultureInfo.InvariantCulture) }); }
    }

    internal static TelemetryReporter Instance => instance.Value;

    private void Run()
    {
        try
        {
            Logger.m(this.Name + StringResolver.bj(17541));

            // The lock is held for the whole loop except inside Monitor.Wait, which releases it
            // until a pulse or timeout.
            lock (syncRoot)
            {
                while (Thread.CurrentThread == thread)
                {
                    if (currentJob != null || !AppContext.cr_.am.j)
                    {
                        // Wakes on the PulseAll in Complete or RequestRefresh.
                        Monitor.Wait(syncRoot);
                        continue;
                    }

                    if (!mz.bif.cg_)
                    {
                        // Re-checks cg_ once a second.
                        Monitor.Wait(syncRoot, 1000);
                        continue;
                    }

                    if (!refreshRequested)
                    {
                        if (stopwatch.IsRunning)
                        {
                            // For example, with an 11-minute interval and 4 minutes elapsed, it
                            // waits 420000 ms. A stopped stopwatch, at first start or after Reset,
                            // skips the wait.
                            long wait = CurrentInterval * 60 * 1000 - stopwatch.ElapsedMilliseconds;
                            if (wait > 0)
                            {
                                Monitor.Wait(syncRoot, (int)wait);
                                continue;
                            }
                        }
                    }

                    try
                    {
                        Flush();
                    }
                    catch (Exception ex)
                    {
                        // Restarting delays the next attempt by a full interval instead of
                        // retrying at once.
                        stopwatch.Restart();
                        Logger.j(String.Format(StringResolver.bj(17557), this.Name, ex));
                    }
                }
            }
        }
        finally
        {
            lock (this.syncRoot)
            {
                // A thread that Start created after this one is left in place.
                if (Thread.CurrentThread == this.thread)
                {
                    this.thread = null;
                }
            }
        }
    }

    internal int CurrentInterval
    {
        get
        {
            lock (syncRoot)
            {
                return interval == 0 ? DefaultInterval : interval;
            }
        }
    }

    protected override void Start()
    {
        lock (syncRoot)
        {
            if (thread != null)
            {
                return;
            }

            thread = new Thread(Run) { IsBackground = true };

            try
            {
                // If Start throws, the field is cleared so a later call can try again.
                thread.Start();
            }
            catch
            {
                thread = null;
                throw;
            }
        }
    }

    private BanRecord[] TakePending()
    {
        lock (pending)
        {
            // Items failing pr.a are discarded, not kept for a later batch, because Clear empties
            // the whole list.
            var result_val = pending.Where(item => pr.a(item.ajg)).ToArray();
            pending.Clear();
            return result_val;
        }
    }

    public void Flush()
    {
        if (!AppContext.cr_.am.j || !mz.bif.cg_)
        {
            return;
        }

        // A quick check without the lock, repeated under the lock because Complete may clear
        // currentJob in between.
        if (Volatile.Read(ref currentJob) != null)
        {
            return;
        }

        lock (syncRoot)
        {
            if (currentJob != null)
            {
                return;
            }

            if (!mz.bif.cg_)
            {
                return;
            }

            // Cleared before the job is queued. A refresh requested after this point makes
            // OnJobCompleted ignore this job's results.
            refreshRequested = false;

            var @event = new pe
            {
                e = TakePending().GroupBy(item => item.ajg).Select(group => group.First()).ToArray(),
                f = LastCheckTime,
                r = Defaults.ca_,
                s = Defaults.cb_,
                x = lp.a
            };

            currentJob = new lf(@event)
            {
                aq = OnJobCompleted
            };

            try
            {
                JobQueue.c(currentJob);
            }
            catch
            {
                // Clears currentJob and backs off, so a queueing failure does not leave Run
                // waiting forever.
                Complete(false);
                throw;
            }
        }
    }

    private void OnJobCompleted(object sender, EventArgs args)
    {
        lf job = (lf)sender;

        lock (syncRoot)
        {
            // 0 moves the check time forward. 1 means cg_ turned off, which still counts as
            // success for the interval but resets the stopwatch so Run flushes at once when cg_
            // returns. A status of 2 from BanActions.d counts as failure.
            int status = 0;

            try
            {
                if (refreshRequested)
                {
                    return;
                }

                pe x = job.x;

                if (!job.cz_)
                {
                    if (!mz.bif.cg_)
                    {
                        status = 1;
                        return;
                    }

                    var rules = ee.r_.s_;

                    // A record is kept only when no existing rule's aou.ajg equals its ajg.
                    BanRecord[] allowed = x.e.Where(item => !rules.Any(rule => rule.aou.ajg == item.ajg)).ToArray();

                    if (x.e.Any())
                    {
                        Logger.i(String.Format(StringResolver.bj(17882), x.e.Length) + String.Format(StringResolver.bj(17684), allowed.Length));
                    }

                    if (allowed.Any())
                    {
                        status = BanActions.d(allowed, StringResolver.bj(17134), true);
                    }

                    if (status != 0)
                    {
                        return;
                    }

                    // MinValue is never stored as the check time, so a stored value stays in
                    // place.
                    if (DateTime.MinValue != x.f)
                    {
                        LastCheckTime = x.f;
                    }
                }
            }
            finally
            {
                this.Complete(!job.cz_ && status != 2);
                if (status == 1)
                {
                    stopwatch.Reset();
                }
            }
        }
    }

    private void Complete(bool succeeded)
    {
        lock (syncRoot)
        {
            if (!refreshRequested)
            {
                if (succeeded)
                {
                    interval = 0;
                }
                else
                {
                    // From 0 a failure gives 11, then 22, then 44, and 88 is capped back to 44. A
                    // success returns the interval to the default.
                    interval = interval == 0 ? DefaultInterval : Math.Min(interval * 2, MaxInterval);
                }

                stopwatch.Restart();
            }

            currentJob = null;
            // Wakes Run, which waits without a timeout while a job is in flight.
            Monitor.PulseAll(syncRoot);
        }
    }

    internal void EnqueueItems(BanRecord[] items)
    {
        // Takes only the pending lock, so adding items does not wait for syncRoot.
        lock (pending)
        {
            pending.AddRange(items);
        }
    }
}
