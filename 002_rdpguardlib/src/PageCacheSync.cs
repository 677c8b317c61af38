using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

#pragma warning disable IDE0057 // Substring can be simplified

/// <summary>
/// Sends queued entries in batches on one background thread, lengthening the wait after failed
/// sends and resetting it after a successful one.
/// </summary>
internal sealed class PageCacheSync : ComponentBase
{
	private static readonly Lazy<PageCacheSync> instance = new Lazy<PageCacheSync>(() => new PageCacheSync());

	/// <summary>
	/// Singleton.
	/// </summary>
	internal static PageCacheSync Instance => instance.Value;

	/// <summary>
	/// Component name.
	/// </summary>
	protected override string ServiceName => ResourceStrings.bj(6124);

	/// <summary>
	/// Gets or sets the time of the last submission.
	/// </summary>
	private DateTime LastSendTime
	{
		get
		{
			// With no usable stored value, the last send time is taken as 24 hours ago.
			var now = DateTime.Now;
			var result = now.AddHours(unchecked(-1 * 24));

			// migration
			string[] stored = oh.e.a(4);
			// A single stored value wins; otherwise the value kept in the older settings location
			// is read instead.
			string text = stored.Length == 1 ? stored[0] : nz.cr_.an.h;
			if (string.IsNullOrEmpty(text)) return result;

			if (!long.TryParse(text, out long binary)) return result;

			// not older than 24 hours: protection against clock changes
			try
			{
				var time = DateTime.FromBinary(binary);
				// The value read from the older location is copied into the new store, so later
				// reads find it there.
				if (stored.Length == 0) oh.e.b(4, new string[] { text });
				var span = DateTime.Now - time;

				// Duration() makes a time in the future count as well as one in the past, so a
				// clock set back or forward more than a day falls back to 24 hours ago.
				if (span.Duration().TotalHours > 24) return result;
				return time;
			}
			catch (Exception ex)
			{
				Log.j(string.Format(ResourceStrings.bj(5971), ex));
				return result;
			}
		}

		// Stored as the ToBinary value in invariant culture, so the getter's long.TryParse and
		// FromBinary read it back.
		set => oh.e.b(4, new string[] { value.ToBinary().ToString(CultureInfo.InvariantCulture) });
	}

	/// <summary>
	/// Current time interval between submissions, in minutes.
	/// </summary>
	internal int BackoffMinutes
	{
		get
		{
			lock (sync)
			{
				// An interval of zero means no failure yet, and the wait is 11 minutes.
				return 0 == currentInterval ? 11 : currentInterval;
			}
		}
	}

	private List<ConfigEntry> queue;
	private readonly object sync;

	Stopwatch stopwatch;

	/// <summary>
	/// The maximum time interval between submissions.
	/// </summary>
	private static int maxInterval = unchecked(/*minutes*/11 * 4);

	/// <summary>
	/// Current time interval between submissions.
	/// </summary>
	private int currentInterval;

	/// <summary>
	/// Send at once without waiting for the interval.
	/// </summary>
	private bool flushNow;

	private Thread thread;

	private UploadRequest request;

	/// <summary>
	/// Starts the thread in which the component works, unless it is already running.
	/// </summary>
	protected override void StartThread()
	{
		lock (sync)
		{
			// A second start does nothing while a thread is recorded.
			if (thread != null) return;

			thread = new Thread(new ThreadStart(Run)) { IsBackground = true };

			try
			{
				thread.Start();
			}
			catch
			{
				// Clearing the field lets a later StartThread try again after Start throws.
				thread = null;
				throw;
			}
		}
	}

	/// <summary>
	/// Resets the submission state, then restarts or stops the thread depending on the settings.
	/// </summary>
	public void Stop()
	{
		lock (sync)
		{
			// Setting flushNow makes the run loop send without waiting, and Complete and
			// OnCompleted leave the interval and last send time alone until the next Flush clears
			// it.
			currentInterval = 0;
			LastSendTime = DateTime.MinValue;
			flushNow = true;

			// Clearing the field ends a running Run loop, which checks that it is still the
			// recorded thread; PulseAll wakes it from any wait.
			if (nz.cr_.am.j) StartThread();
			else thread = null;

			Monitor.PulseAll(sync);
		}
	}

	public PageCacheSync()
	{
		queue = new List<ConfigEntry>();
		sync = new object();
		stopwatch = new Stopwatch();
	}

	/// <summary>
	/// Sending data from the queue.
	/// </summary>
	private void Run()
	{
		try
		{
			Log.m(ServiceName + ResourceStrings.bj(5171));
			lock (sync)
			{
				// The loop ends once thread no longer refers to this thread, whether after Stop or
				// after another thread has been started.
				while (Thread.CurrentThread == thread)
				{
					if (null != request || !nz.cr_.am.j)
					{
						// Waiting for the send to complete or for the component to be enabled.
						Monitor.Wait(sync);
					}
					else if (!mz.bie.cg_)
					{
						// Wake up periodically to be able to end the thread.
						Monitor.Wait(sync, 1000);
					}
					else
					{
						if (!flushNow && stopwatch.IsRunning)
						{
							// For example, with an interval of 22 minutes and 5 minutes elapsed,
							// the wait is 17 minutes in milliseconds.
							long remaining = BackoffMinutes * 60 * 1000 - stopwatch.ElapsedMilliseconds;
							if (remaining > 0)
							{
								Monitor.Wait(sync, (int)remaining);
								continue;
							}
						}

						try
						{
							Flush();
						}
						catch (Exception ex)
						{
							// A send that throws restarts the timer, so the next try waits for a
							// full interval.
							stopwatch.Restart();
							Log.j(string.Format(ResourceStrings.bj(11706), ServiceName, ex));
						}
					}
				}
			}
		}
		finally
		{
			lock (sync)
			{
				// Only clears the field if no newer thread has taken its place.
				if (Thread.CurrentThread == thread)
				{
					thread = null;
				}
			}
		}
	}

	/// <summary>
	/// Extracts the entire queue with a reset.
	/// </summary>
	/// <returns>
	/// The queued entries that pass the filter.
	/// </returns>
	private ConfigEntry[] TakeQueued()
	{
		lock (queue)
		{
			// Entries for which pr.a returns false are dropped, not kept for later.
			var items = queue.Where(i => pr.a(i.ajf)).ToArray();
			queue.Clear();
			return items;
		}
	}

	/// <summary>
	/// Prepares and sends data.
	/// </summary>
	public void Flush()
	{
		if (!nz.cr_.am.j || !mz.bie.cg_)
			return;

		// A quick check without the lock; the check is repeated under the lock because another
		// thread may start a request in between.
		if (Volatile.Read(ref request) != null)
			return;

		lock (sync)
		{
			if (null != request)
				return;

			if (!mz.bie.cg_)
				return;

			flushNow = false;

			var entries = TakeQueued();

			var batch =
				new Batch
				{
					e = entries.GroupBy(i => i.ajf).Select(i => i.First()).ToArray(),
					f = LastSendTime,
					r = mb.ca_,
					s = mb.cb_,
					x = lp.a
				};

			request = new UploadRequest(batch) { aq = OnCompleted, };

			try
			{
				RequestBase.c(request);
			}
			catch
			{
				// If the request cannot be started, this counts as a failure and the interval
				// grows before the exception is passed on.
				Complete(false);
				throw;
			}
		}
	}

	/// <summary>
	/// Handles the completion of sending data.
	/// </summary>
	private void OnCompleted(object sender, EventArgs args)
	{
		var completed = (UploadRequest)sender;
		lock (sync)
		{
			var result = 0;
			try
			{
				// A Stop during the send discards its result, so the last send time is not
				// updated.
				if (flushNow) return;
				var batch = completed.x;
				if (completed.cz_)
				{
					if (!mz.bie.cg_)
					{
						result = 1;
						return;
					}

					var exclusions = ee.r_.s_;
					// Entries whose ajf matches an exclusion are not passed on.
					var accepted = batch.e.Where(entry => !exclusions.Any(exclusion => exclusion.aot.ajf == entry.ajf)).ToArray();

					if (batch.e.Any())
						Log.i(string.Format(ResourceStrings.bj(11671), batch.e.Length) + string.Format(ResourceStrings.bj(11759), accepted.Length));

					if (accepted.Any())
						result = kq.d(accepted, ResourceStrings.bj(11721), true);

					if (result != 0) return;

					// The last send time moves forward only after every accepted entry was handled
					// with a result of zero.
					if (DateTime.MinValue != batch.f) LastSendTime = batch.f;
				}
			}
			finally
			{
				// A result of 2 counts as a failure even when the send itself succeeded.
				Complete(completed.cz_ && 2 != result);
				// A result of 1 stops the timer, so the next loop pass sends without waiting for
				// an interval.
				if (result == 1) stopwatch.Reset();
			}
		}
	}

	/// <summary>
	/// Completes the call.
	/// </summary>
	/// <param name="succeeded">
	/// Whether the call succeeded.
	/// <para>
	///		<strong>
	///			<code>false</code>
	///		</strong>
	///		Failure. Repeat after a while and double the interval, up to the maximum.
	/// </para>
	/// </param>
	private void Complete(bool succeeded)
	{
		lock (sync)
		{
			if (!flushNow)
			{
				switch (succeeded)
				{
					case true:
						currentInterval = 0;
						break;
					default:
						// The first failure sets 11 minutes; each later one doubles it, capped at
						// maxInterval.
						currentInterval = (0 == currentInterval ? 11 : Math.Min(currentInterval * 2, maxInterval));
						break;
				}

				stopwatch.Restart();
			}

			request = null;

			Monitor.PulseAll(sync);
		}
	}

	/// <summary>
	/// Adds data to the queue.
	/// </summary>
	/// <seealso cref="TakeQueued">See <code>TakeQueued()</code>.</seealso>
	/// <param name="items">Data.</param>
	internal void Enqueue(ConfigEntry[] items)
	{
		lock (queue)
		{
			queue.AddRange(items);
		}
	}

#pragma warning restore IDE0057 // Substring can be simplified
}
