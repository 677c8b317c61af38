using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

internal sealed class ConfigSyncService : WorkerBase
{
	private static readonly Lazy<ConfigSyncService> instance;

	private readonly Dictionary<string, ForwardTarget[]> targetsByFile;

	private Thread workerThread;

	private SyncJob currentJob;

	internal static ConfigSyncService Instance => instance.Value;

	protected override string ServiceName => StringResolver.bj(19572);

	public void Refresh() {
		bool lockTaken = false;
		try {
			Monitor.Enter(Shared.avr, ref lockTaken);
			if (!AppContext.cr_.at.p) {
				return;
			}
			bool changed = false;
			bool missing = false;
			FileEntry[] files = AppContext.cr_.at.f;
			for (int index = 0; index < files.Length; index++) {
				FileEntry file = files[index];
				ForwardTarget[] targets;
				// A file without a cached list cannot be refreshed here; it is only flagged so
				// that a fetch can be triggered below.
				if (!targetsByFile.TryGetValue(file.bpt, out targets)) {
					missing = true;
					continue;
				}
				changed |= UpdateRules(file, targets);
			}
			if (changed) {
				Notifier.j();
			}
			// Restarting the worker makes the loop fetch at once instead of sleeping out a delay
			// that has already expired.
			if (missing && Shared.z_.a(AppContext.cr_.at) == TimeSpan.Zero) {
				Stop();
			}
		}
		finally {
			if (lockTaken) {
				Monitor.Exit(Shared.avr);
			}
		}
	}

	private bool UpdateRules(FileEntry file, ForwardTarget[] targets) {
		ForwardTarget[] merged = ItemMerger.a(targets, li.bs_.bt_);
		ForwardTarget[] existing = ee.r_.s_.Where((RuleEntry entry) => entry.aow == file.i).Select((RuleEntry entry) => entry.aou.ajg).ToArray();
		ForwardTarget[] added = merged.Except(existing).ToArray();
		ForwardTarget[] removed = existing.Except(merged).ToArray();
		if (added.Length == 0 && removed.Length == 0) {
			return false;
		}
		Logger.i(StringResolver.bj(19520) + file.bpu + StringResolver.bj(19877) + string.Format(StringResolver.bj(19875), added.Length, removed.Length));
		// All rules of this file are replaced together rather than applying the diff; the diff
		// only decides whether anything changed.
		ee.r_.j(file.i);
		ee.r_.c(merged.Select((ForwardTarget target) => new RuleEntry {
			aou = new BanRecord {
				ajg = target,
				g = ba.c,
				i = StringResolver.bj(18900) + file.bpu + StringResolver.bj(17960)
			},
			aow = file.i
		}).ToArray(), file.i, AppContext.cr_.at.h);
		return true;
	}

	protected override void StartWorker() {
		bool lockTaken = false;
		try {
			Monitor.Enter(Shared.avr, ref lockTaken);
			if (this.workerThread != null) {
				return;
			}
			this.workerThread = new Thread(RunLoop) {
				IsBackground = true
			};
			this.workerThread.Start();
		}
		finally {
			if (lockTaken) {
				Monitor.Exit(Shared.avr);
			}
		}
	}

	public void Stop() {
		bool lockTaken = false;
		try {
			Monitor.Enter(Shared.avr, ref lockTaken);
			if (this.workerThread != null) {
				this.workerThread.Interrupt();
				this.workerThread = null;
			}
			if (AppContext.cr_.at.p) {
				Shared.z_.c();
				this.StartWorker();
			}
		}
		finally {
			if (lockTaken) {
				Monitor.Exit(Shared.avr);
			}
		}
	}

	private void RunLoop() {
		try {
			Logger.m(ServiceName + StringResolver.bj(19937));
			while (true) {
				TimeSpan delay = Shared.avs;
				try {
					delay = RunOnce();
				}
				catch (ThreadInterruptedException) {
					// Rethrown so the outer handler ends the loop; the general catch below would
					// otherwise swallow the interrupt that Stop sends.
					throw;
				}
				catch (Exception ex) {
					Logger.j(string.Format(StringResolver.bj(19962), ServiceName, ex));
				}
				// After a failed run the delay keeps its default, so errors are retried at the
				// regular interval rather than in a tight loop.
				Thread.Sleep(delay);
			}
		}
		catch (ThreadInterruptedException) {
		}
	}

	private TimeSpan RunOnce() {
		bool lockTaken = false;
		try {
			Monitor.Enter(Shared.avr, ref lockTaken);
			SyncState state = AppContext.cr_.at;
			// Only one job is in flight at a time; while one is pending, the loop just polls at
			// the default interval.
			if (state.p && this.currentJob == null) {
				TimeSpan remaining = Shared.z_.a(state);
				if (remaining > TimeSpan.Zero) {
					return remaining;
				}
				string signature = Shared.d(state);
				JobOptions options = new JobOptions
				{
					k = state.f.Select((FileEntry entry) => entry.bpt).ToArray(),
					l = Paths.b,
					r = Defaults.ca_,
					s = Defaults.cb_,
					x = Tags.b[state.alq]
				};
				this.currentJob = new SyncJob(options)
				{
					aq = delegate(object sender, EventArgs args) {
						OnJobCompleted((SyncJob)sender, signature);
					}
				};
				// If queuing fails, the job slot is cleared so that the next run can queue a new
				// job instead of waiting forever for one that never started.
				try {
					JobQueue.c(this.currentJob);
				}
				catch {
					this.currentJob = null;
					throw;
				}
			}
			return Shared.avs;
		}
		finally {
			if (lockTaken) {
				Monitor.Exit(Shared.avr);
			}
		}
	}

	private void OnJobCompleted(SyncJob job, string signature) {
		bool lockTaken = false;
		// Completion runs on another thread; everything below reads and writes shared state, so it
		// must hold the same lock as RunOnce and Refresh.
		try {
			Monitor.Enter(Shared.avr, ref lockTaken);
			// A completion from a job that Stop or a failed enqueue has already abandoned is
			// ignored, so an outdated result never overwrites newer rules.
			if (job != currentJob) {
				return;
			}
			currentJob = null;
			SyncState state = AppContext.cr_.at;
			// The signature was captured when the job was queued; if the settings changed
			// meanwhile, the fetched lists may not match the current subscription and are
			// discarded.
			if (!job.cz_ || !state.p || signature != Shared.d(state)) {
				return;
			}
			// Every currently subscribed file must appear in the result; a partial result throws
			// rather than leaving some lists without rules.
			if (state.f.Any((FileEntry entry) => !job.x.j.Any((FileEntry other) => other.bpt == entry.bpt))) {
				throw new InvalidDataException(StringResolver.bj(19742));
			}
			bool changed = false;
			FileEntry[] received = job.x.j.Where((FileEntry entry) => AppContext.cr_.at.f.Any((FileEntry current) => current.bpt == entry.bpt)).ToArray();
			foreach (FileEntry entry in received) {
				ForwardTarget[] targets = entry.bpw.Select((FileRecord record) => new ForwardTarget((uint)record.bso, (uint)record.b)).ToArray();
				// Structured records take precedence; the string values are parsed only when the
				// record array yields nothing.
				if (ArrayUtil.c(targets)) {
					targets = entry.bpv.Select((string value) => ForwardTarget.i(value)).ToArray();
				}
				targetsByFile[entry.bpt] = targets;
				changed |= UpdateRules(entry, targets);
			}
			if (changed) {
				Notifier.j();
			}
			// The raw data is released once it has been converted into targets, so the settings
			// stored below keep only the metadata.
			ArrayUtil.a(received, (FileEntry entry) => entry.bpv = null);
			ArrayUtil.a(received, (FileEntry entry) => entry.bpw = null);
			if (received.Length != 0) {
				AppContext.cr_.h(delegate(SyncState target) {
					foreach (FileEntry entry in received) {
						int index = Array.FindIndex(target.f, (FileEntry current) => current.bpt == entry.bpt);
						if (index < 0) {
							continue;
						}
						target.f[index] = entry;
					}
				});
			}
			// Recorded last, so a failure above leaves the next run due and the fetch is retried.
			Shared.z_.b(AppContext.cr_.at, signature);
		}
		finally {
			if (lockTaken) {
				Monitor.Exit(Shared.avr);
			}
		}
	}

	public void UpdateSettings(SyncState previous, SyncState current) {
		bool lockTaken = false;
		try {
			Monitor.Enter(Shared.avr, ref lockTaken);
			// A change of this setting invalidates every cached list, not just those for removed
			// files.
			if (previous.alq != current.alq) {
				targetsByFile.Clear();
			}
			string[] staleKeys = targetsByFile.Keys.Where((string key) => !current.f.Any((FileEntry entry) => entry.bpt == key)).ToArray();
			foreach (string key in staleKeys) {
				targetsByFile.Remove(key);
			}
			// When the feature stays enabled and this setting is unchanged, only the rules of
			// unsubscribed files are cleared; otherwise every previous file loses its rules.
			if (current.p && previous.h == current.h) {
				ArrayUtil.a(previous.f.Where((FileEntry entry) => !current.f.Any((FileEntry other) => other.bpt == entry.bpt)), delegate(FileEntry entry) {
					ee.r_.j(entry.i);
				});
			} else {
				ArrayUtil.a(previous.f, delegate(FileEntry entry) {
					ee.r_.j(entry.i);
				});
			}
		}
		finally {
			if (lockTaken) {
				Monitor.Exit(Shared.avr);
			}
		}
	}

	public ConfigSyncService() {
		this.targetsByFile = new Dictionary<string, ForwardTarget[]>();
	}

	static ConfigSyncService() {
		instance = new Lazy<ConfigSyncService>(() => new ConfigSyncService());
	}
}
