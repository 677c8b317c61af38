/*
 * Keeps a key array for each configured list, fetched in the background, and turns those keys into
 * exclusion entries. OnStart starts a background thread whose Run loop calls RequestUpdate and
 * then sleeps for the delay it returns. OnRequestCompleted stores each received list's keys in
 * activeHosts, rebuilds the exclusions that changed through UpdateExclusions and records the
 * version. Refresh reapplies the stored keys, and ReplaceSnapshot removes keys and exclusions for
 * lists that are dropped. Every method that touches shared state first takes the lock on hl.avr.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Web.Administration;


internal sealed class CacheSyncService : ComponentBase
{
	private static readonly Lazy<CacheSyncService> lazyInstance;

	/// <summary>
	/// Last keys received for each list, keyed by bpt. A list is missing here until a download
	/// succeeds for it, or after ReplaceSnapshot removes it.
	/// </summary>
	private readonly Dictionary<string, EntryKey[]> activeHosts;

	private Thread worker;

	/// <summary>
	/// The request now in flight. While it is set, RequestUpdate sends nothing new, and
	/// OnRequestCompleted uses it to ignore older completions.
	/// </summary>
	private hk pendingRequest;

	internal static CacheSyncService Instance
	{
		get
		{
			return lazyInstance.Value;
		}
	}

	protected override string DisplayName
	{
		get
		{
			return ResourceStrings.bj(10173);
		}
	}

	public void Refresh()
	{
		lock (hl.avr)
		{
			if (!nz.cr_.at.p) return;

			bool dirty = false;
			bool missing = false;

			foreach (var site in nz.cr_.at.f)
			{
				// No keys received for this list yet
				EntryKey[] keys;
				if (!activeHosts.TryGetValue(site.bpt, out keys))
				{
					missing = true;
					continue;
				}

				// The |= lets every site be processed even after an earlier site reports a change.
				dirty |= UpdateExclusions(site, keys);
			}

			if (dirty)
			{
				av.j();
			}

			// Ask for a new download right away if some lists are missing and one is due
			if (missing && hl.z_.a(nz.cr_.at) == TimeSpan.Zero)
			{
				Stop();
			}
		}
	}

	/// <summary>
	/// Only the key sets are compared. For example, current {A,B} and existing {B,C} give one added
	/// and one removed, so the site's exclusions are removed and rebuilt as A and B. Equal sets
	/// return false and change nothing.
	/// </summary>
	private bool UpdateExclusions(pf site, EntryKey[] keys)
	{
		EntryKey[] current = pt.a(keys, li.bs_.bt_);
		EntryKey[] existing = ((IEnumerable<Exclusion>)ee.r_.s_)
			.Where(x => x.aov == site.i)
			.Select(x => x.aot.ajf)
			.ToArray();

		EntryKey[] added = current.Except(existing).ToArray();
		EntryKey[] removed = existing.Except(current).ToArray();

		if (added.Length == 0 && removed.Length == 0)
		{
			return false;
		}

		Log.i(string.Concat(ResourceStrings.bj(10118), site.bpu, ResourceStrings.bj(9267), string.Format(ResourceStrings.bj(9322), added.Length, removed.Length)));

		ee.r_.j(site.i);
		ee.r_.c(current.Select(key => new Exclusion()
		{
			aot = new ConfigEntry()
			{
				ajf = key,
				g = ba.c,
				i = string.Concat(ResourceStrings.bj(5744), site.bpu, ResourceStrings.bj(5708))
			},
			aov = site.i
		}).ToArray(), site.i, nz.cr_.at.h);

		return true;
	}

	protected override void OnStart()
	{
		lock (hl.avr)
		{
			// A running worker makes this a no-op, so at most one Run loop exists at a time.
			if (worker != null) return;

			worker = new Thread(Run) { IsBackground = true };
			worker.Start();
		}
	}

	public void Stop()
	{
		lock (hl.avr)
		{
			if (worker != null)
			{
				// Interrupt breaks the worker out of Thread.Sleep and ends Run. Clearing the field
				// lets OnStart create a new thread at once.
				worker.Interrupt();
				worker = null;
			}

			if (nz.cr_.at.p)
			{
				hl.z_.c();
				OnStart();
			}
		}
	}

	private void Run()
	{
		try
		{
			Log.m(string.Concat(DisplayName, ResourceStrings.bj(9404)));

			while (true)
			{
				// This delay stays in effect when RequestUpdate throws, so a failure still waits
				// before the next try.
				TimeSpan delay = hl.avs;
				try
				{
					delay = RequestUpdate();
				}
				catch (ThreadInterruptedException)
				{
					// Rethrown so an interrupt from Stop ends the loop instead of being logged as
					// an error.
					throw;
				}
				catch (Exception ex)
				{
					Log.j(string.Format(ResourceStrings.bj(9355), DisplayName, ex));
				}

				Thread.Sleep(delay);
			}
		}
		catch (ThreadInterruptedException)
		{
		}
	}

	private TimeSpan RequestUpdate()
	{
		lock (hl.avr)
		{
			cq config = nz.cr_.at;

			// Disabled, or a request is still running
			if (!config.p || pendingRequest != null)
			{
				return hl.avs;
			}

			TimeSpan wait = hl.z_.a(config);
			if (wait > TimeSpan.Zero)
			{
				return wait;
			}

			// The version is taken before sending. A completion whose hl.d(config) no longer
			// matches it is dropped.
			string version = hl.d(config);

			ph request = new ph();
			request.k = config.f.Select(x => x.bpt).ToArray();
			request.l = pg.b;
			request.r = mb.ca_;
			request.s = mb.cb_;
			request.x = cv.b[config.alp];

			pendingRequest = new hk(request) { aq = (sender, args) => OnRequestCompleted((hk)sender, version) };
			try
			{
				RequestBase.c(pendingRequest);
			}
			catch
			{
				// Cleared so that a failed send does not block every later request.
				pendingRequest = null;
				throw;
			}

			return hl.avs;
		}
	}

	private void OnRequestCompleted(hk request, string version)
	{
		lock (hl.avr)
		{
			if (request != pendingRequest) return;

			pendingRequest = null;
			cq config = nz.cr_.at;

			if (!request.cz_ || !config.p || version != hl.d(config)) return;

			// Every configured list must be present in the response
			if (config.f.Any(site => !request.x.j.Any(x => x.bpt == site.bpt)))
			{
				// This throw happens after pendingRequest is cleared, so no keys are stored, no
				// version is recorded, and the next loop can ask again.
				throw new InvalidDataException(ResourceStrings.bj(16332));
			}

			bool dirty = false;
			pf[] received = request.x.j.Where(x => nz.cr_.at.f.Any(y => y.bpt == x.bpt)).ToArray();

			foreach (var site in received)
			{
				EntryKey[] keys = site.bpw.Select(q => new EntryKey((uint)q.bso, (uint)q.b)).ToArray();
				if (pm.c(keys))
				{
					keys = site.bpv.Select(new Func<string, EntryKey>(EntryKey.i)).ToArray();
				}

				activeHosts[site.bpt] = keys;
				dirty |= UpdateExclusions(site, keys);
			}

			if (dirty)
			{
				av.j();
			}

			pm.a<pf>(received, x => x.bpv = null);
			pm.a<pf>(received, x => x.bpw = null);

			if (received.Length != 0)
			{
				// Each received list replaces the entry in target.f that has the same bpt. Lists
				// no longer in target are skipped.
				nz.cr_.h(new nz.adj(target =>
				{
					foreach (var site in received)
					{
						int index = Array.FindIndex(target.f, x => x.bpt == site.bpt);
						if (index < 0) continue;

						target.f[index] = site;
					}
				}));
			}

			hl.z_.b(nz.cr_.at, version);
		}
	}

	/// <summary>
	/// Stored keys are all cleared when alp differs between a and b. Otherwise only keys of lists
	/// absent from b.f are removed.
	/// </summary>
	public void ReplaceSnapshot(cq a, cq b)
	{
		lock (hl.avr)
		{
			if (a.alp != b.alp)
			{
				activeHosts.Clear();
			}

			// Forget keys of lists that are no longer configured
			string[] stale = activeHosts.Keys.Where(name => !b.f.Any(x => x.bpt == name)).ToArray();
			foreach (var name in stale)
			{
				activeHosts.Remove(name);
			}

			// When b.p is set and h is unchanged, only the exclusions of lists that left a are
			// removed. Otherwise the exclusions of every list in a are removed.
			if (b.p && a.h == b.h)
			{
				pm.a<pf>(a.f.Where(x => !b.f.Any(y => y.bpt == x.bpt)), x => ee.r_.j(x.i));
			}
			else
			{
				pm.a<pf>(a.f, x => ee.r_.j(x.i));
			}
		}
	}

	public CacheSyncService()
		: base()
	{
		this.activeHosts = new Dictionary<string, EntryKey[]>();
	}

	static CacheSyncService()
	{
		// Lazy's default thread-safe mode builds the single instance on the first access to
		// Instance.
		lazyInstance = new Lazy<CacheSyncService>(() => new CacheSyncService());
	}
}
