/*
 * Keeps stored entries for each configured filter in step with IP range lists fetched in the
 * background. A worker thread started by Activate loops on Poll, which starts a Connection
 * download only when the page has rules, no download is in flight and Holder.aa_.a reports no
 * wait. OnDownloadCompleted caches each received list in _lists by title, applies it through
 * ApplyRanges and writes the received filters, stripped of range data, back into the settings.
 * Start2 re-applies cached lists and UpdateSnapshot prunes them when settings change. Every method
 * that touches _worker, _connection or _lists, apart from the constructor, holds the lock
 * Holder.azg.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

internal sealed partial class PollingSyncService : StartableBase
{
	/// <summary>
	/// Single shared instance, created on first access by the Lazy set in the static constructor.
	/// </summary>
	internal static PollingSyncService Instance => Instance2.Value;

	protected override string DisplayName
		=> StringTable.bj(4177);

	/// <summary>
	/// Applies the already downloaded range lists of all configured filters. If a filter has no list yet
	/// and no download is due to wait, the download cycle is restarted.
	/// </summary>
	public void Start2()
	{
		lock(Holder.azg)
		{
			if (!ServiceSettings2.Instance.CurrentPage.HasRules)
				return;
			bool updated = false;
			bool missing = false;
			foreach (PageFilter filter in ServiceSettings2.Instance.CurrentPage.Countries)
			{
				if (!_lists.TryGetValue(filter.Title, out IpAddressRange [] ranges))
				{
					missing = true;
					continue;
				}
				// The |= keeps applying every remaining filter after one has already reported a
				// change.
				updated |= ApplyRanges(filter, ranges);
			}
			if (updated)
				global::av.k();
			// With a list missing and no wait left, Stop replaces the worker, so the new thread
			// polls at once instead of finishing its current sleep.
			if (missing && Holder.aa_.a(ServiceSettings2.Instance.CurrentPage) == TimeSpan.Zero)
				Stop();
		}
	}

	/// <summary><para>
	/// Replaces the stored entries of the filter with the given ranges, less the exempted ones, if they differ.
	/// </para><para>
	/// Returns true on update, false otherwise.
	/// </para></summary>
	private bool ApplyRanges(PageFilter filter, IpAddressRange [] ranges)
	{
		// Exempted ranges are removed before comparing, so current entries are checked against
		// what should actually be stored.
		IpAddressRange [] wanted = RangeSubtractor.SubtractRanges(ranges, PolicyStore.Instance.Rules);
		IpAddressRange [] current = RecordHub.t_.u_.Where(entry => entry.aqt == filter.Key).Select(entry => entry.aqq.ala).ToArray();
		// Set differences: wanted {A,B} and current {B,C} give added {A} and removed {C}, so the
		// filter is updated; equal sets in any order return false.
		IpAddressRange [] added = wanted.Except(current).ToArray();
		IpAddressRange [] removed = current.Except(wanted).ToArray();
		if (added.Length == 0 && removed.Length == 0)
			return(false);
		Logger.i(StringTable.bj(8144) + filter.bus + StringTable.bj(8136) + string.Format(StringTable.bj(7199), added.Length, removed.Length));
		RecordHub.t_.k(filter.Key);
		RecordHub.t_.c(wanted.Select(range => new CacheEntry
		{
			aqq = new Alert
			{
				ala = range,
				g = LabelKind.c,
				i = StringTable.bj(5498) + filter.bus + StringTable.bj(5517)
			},
			aqt = filter.Key
		}).ToArray(), filter.Key, ServiceSettings2.Instance.CurrentPage.PrimaryRule);
		return(true);
	}

	protected override void Activate()
	{
		lock(Holder.azg)
		{
			// At most one worker thread is kept; a second Activate while one is stored does
			// nothing.
			if (_worker != null)
				return;
			_worker = new Thread(Run) { IsBackground = true };
			_worker.Start();
		}
	}

	public void Stop()
	{
		lock(Holder.azg)
		{
			if (_worker != null)
			{
				// The interrupt ends the old thread's Run loop; clearing the field lets Activate
				// below create a fresh thread.
				_worker.Interrupt();
				_worker = null;
			}
			if (ServiceSettings2.Instance.CurrentPage.HasRules)
			{
				Holder.aa_.c();
				Activate();
			}
		}
	}

	/// <summary>
	/// Background thread routine. Starts a download when one is due and sleeps until the next check.
	/// </summary>
	private void Run()
	{
		try
		{
			Logger.m(DisplayName + StringTable.bj(7451));
			while (true)
			{
				// Default sleep used when Poll throws.
				TimeSpan delay = Holder.azh;
				try
				{
					delay = Poll();
				}
				catch (ThreadInterruptedException)
				{
					// Rethrown so the interrupt escapes the catch-all below and ends the loop.
					throw;
				}
				catch(Exception ex)
				{
					Logger.j(string.Format(StringTable.bj(7463), DisplayName, ex));
				}
				Thread.Sleep(delay);
			}
		}
		catch(ThreadInterruptedException) { }
	}

	private TimeSpan Poll()
	{
		lock(Holder.azg)
		{
			GeoIpConfig page = ServiceSettings2.Instance.CurrentPage;
			// A non-null _connection marks a download in flight, so no second one is started.
			if (!page.HasRules || _connection != null)
				return(Holder.azh);
			TimeSpan wait = Holder.aa_.a(page);
			if (wait > TimeSpan.Zero)
				return(wait);
			// Captured now and compared on completion, so a result fetched for settings that have
			// since changed is discarded.
			string key = Holder.d(page);
			PageSet request = new PageSet
			{
				Labels = page.Countries.Select(filter => filter.Title).ToArray(),
				Mode = Choice.Value2,
				r = mq.cg_,
				s = mq.ch_,
				x = cv.b[page.DbVersion]
			};
			_connection = new Connection(request)
			{
				Completed = (sender, args) => OnDownloadCompleted((Connection)sender, key)
			};
			try
			{
				ServiceTask.StartBackground(_connection);
			}
			catch
			{
				// Cleared so the next poll can retry; the exception reaches Run, which logs it.
				_connection = null;
				throw;
			}
			return(Holder.azh);
		}
	}

	private void OnDownloadCompleted(Connection connection, string key)
	{
		lock(Holder.azg)
		{
			// Callbacks from a connection that is no longer current are ignored.
			if (connection != _connection)
				return;
			_connection = null;
			GeoIpConfig page = ServiceSettings2.Instance.CurrentPage;
			// A discarded result skips the Holder.aa_.b call at the end.
			if (!connection.IsStopped || !page.HasRules || key != Holder.d(page))
				return;
			// The response must contain every configured title, otherwise the whole download is
			// rejected.
			if (page.Countries.Any(filter => !connection.x.Entries.Any(entry => entry.Title == filter.Title)))
				throw(new InvalidDataException(StringTable.bj(7488)));
			bool updated = false;
			PageFilter [] received = connection.x.Entries
				.Where(entry => ServiceSettings2.Instance.CurrentPage.Countries.Any(filter => filter.Title == entry.Title))
				.ToArray();
			foreach (PageFilter entry in received)
			{
				// Numeric Filters pairs are preferred; Tags strings are parsed only when these
				// yield no ranges.
				IpAddressRange [] ranges = entry.Filters.Select(source => new IpAddressRange((uint)source.bwz, (uint)source.b)).ToArray();
				if (EnumerableExtensions.IsNullOrEmpty(ranges))
					ranges = entry.Tags.Select(IpAddressRange.Parse).ToArray();
				_lists [entry.Title] = ranges;
				updated |= ApplyRanges(entry, ranges);
			}
			if (updated)
				global::av.k();
			// Range data is dropped from the entries before they are written into the settings
			// below.
			EnumerableExtensions.ForEach(received, entry => entry.Tags = null);
			EnumerableExtensions.ForEach(received, entry => entry.Filters = null);
			if (received.Length != 0)
				ServiceSettings2.Instance.RunCommand(config =>
				{
					foreach (PageFilter entry in received)
					{
						// Entries are matched by Title; titles no longer configured are skipped.
						int index = Array.FindIndex(config.Countries, filter => filter.Title == entry.Title);
						if (index < 0)
							continue;
						config.Countries [index] = entry;
					}
				});
			Holder.aa_.b(ServiceSettings2.Instance.CurrentPage, key);
		}
	}

	public void UpdateSnapshot(GeoIpConfig previous, GeoIpConfig current)
	{
		lock(Holder.azg)
		{
			// A database version change invalidates every cached list.
			if (previous.DbVersion != current.DbVersion)
				_lists.Clear();
			string [] stale = _lists.Keys.Where(title => !current.Countries.Any(filter => filter.Title == title)).ToArray();
			foreach (string title in stale)
				_lists.Remove(title);
			// When rules are off or PrimaryRule changed, RecordHub.t_.k is called for every
			// previous filter key; otherwise only for titles that were removed.
			if (!current.HasRules || previous.PrimaryRule != current.PrimaryRule)
				EnumerableExtensions.ForEach(previous.Countries, filter => RecordHub.t_.k(filter.Key));
			else
				EnumerableExtensions.ForEach(previous.Countries.Where(filter => !current.Countries.Any(other => other.Title == filter.Title)), filter => RecordHub.t_.k(filter.Key));
		}
	}

	public PollingSyncService()
	{
		_lists = new Dictionary<string, IpAddressRange []>();
	}

	static PollingSyncService()
	{
		Instance2 = new Lazy<PollingSyncService>(() => new PollingSyncService());
	}
}
