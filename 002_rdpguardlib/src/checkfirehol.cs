/*
 * Runs two background singletons, each looping on its own background thread. DailySyncWorker runs
 * once a day while ao.p is set. It sends the configured entries in a SyncMessage, and on success
 * Synchronize compares each entry's returned targets with those in ItemStore, rewrites the entries
 * that changed, and saves the entries back into the configuration. QueuedEventSender collects
 * BlockEntries from EnqueueItems, and every eleven minutes sends the filtered, deduplicated batch
 * with the last observation time. OnBatchCompleted then stores the returned time, exports the
 * entries not yet in ItemStore, and raises notifications. Restart on either class interrupts the
 * running thread and starts a new one only if its feature is enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics.Eventing.Reader;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Numerics;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;

internal sealed class DailySyncWorker : WorkerBase2
{
	// singleton
	private static readonly Lazy<DailySyncWorker> lazyInstance = new Lazy<DailySyncWorker>(() => new DailySyncWorker());

	// singleton
	internal static DailySyncWorker Instance { get { return DailySyncWorker.lazyInstance.Value; } }

	// overrides
	protected override string DisplayName { get { return "update.firehol.org"; } }

	// overrides
	protected override void StartWorker()
	{
		// A background thread does not keep the process alive at shutdown.
		this.s = new Thread(this.WorkerLoop) { IsBackground = true };
		this.s.Start();
	}

	// public
	public void Restart()
	{
		if (null != this.s)
		{
			// Interrupt wakes the thread from its Sleep with ThreadInterruptedException, which the
			// outer catch treats as a normal exit.
			this.s.Interrupt();
			this.s = null;
		}
		if (AppContext.ce_.ao.p)
		{
			this.StartWorker();
		}
	}

	// internal
	private void WorkerLoop()
	{
		try
		{
			Logger.l( DisplayName+": thread starting..." ); 
			while ( true ) 
			{ // step 0 - schedule run
				try 
				{
					this.RunSync(); // step 1 - perform analysis and processing
				}
				catch ( Exception x ) 
				{  // never fail...
					Logger.j(string.Format("{0}: unable to process analysis ({1}) [Exception]",this.DisplayName, x)); 
				}
				// 86,400,000 ms is 24 hours, and the first sync runs as soon as the thread starts.
				System.Threading.Thread.Sleep( 86400000 ); 
			}
		}
		catch (ThreadInterruptedException)
		{ // normal
		}
	}

	// internal
	private void RunSync()
	{	// internal
		// Checked again on each run, because the feature can be switched off while the thread
		// sleeps.
		if ((!AppContext.ce_.ao.p))
		{
			return;
		}

		// perform analysis...
		var a1 = new RequestPayload()
		{
			h = (AppContext.ce_.ao.f).Select(b=>b.axt).ToArray(),
			i = SourceCatalog.b,
			o = MachineIdentity.bt_,
			p = MachineIdentity.bu_,
			u = ProfileTable.b[AppContext.ce_.ao.adu],
		};
		var a = new SyncMessage(a1);

		// The callback is set before dispatch, so completion always reaches Synchronize.
		a.at = DailySyncWorker.Synchronize;
		Dispatcher.c(a);
	}

	// internal
	private static void Synchronize(object a, EventArgs b)
	{
		var c = a as SyncMessage;
		if (c.ci_)
		{
			bool changed = false;
			ConfigEntry[] entries = c.v.g;
			for (int e = 0; e < entries.Length; e++)
			{
				ConfigEntry entry = entries[e];

				// requested targets...
				DeliveryTarget[] targets = entry.axw.Select(a1 => new DeliveryTarget((uint)a1.ban, (uint)a1.b)).ToArray();
				// When ArrayHelper.c holds for the targets built from axw, the strings in axv are
				// parsed instead.
				if (ArrayHelper.c(targets))
				{
					targets = entry.axv.Select(a1 => DeliveryTarget.i(a1)).ToArray();
				}
				if (ks.bn_.b().Any())
				{
					targets = EntryMerger.a(targets, ks.bn_.b().Select(a1 => a1.asq).ToArray());
				}

				// stored targets...
				DeliveryTarget[] stored = ItemStore.s_.t_.Where(a1 => a1.agu == entry.i).Select(a1 => a1.ags.abp).ToArray();
				// Except uses DeliveryTarget equality. For example, with targets {A,B} and stored
				// {B,C}, added is {A} and removed is {C}, so the entry is cleared and refilled
				// with A and B.
				DeliveryTarget[] added = targets.Except(stored).ToArray();
				DeliveryTarget[] removed = stored.Except(targets).ToArray();
				Logger.i(string.Format(StringTable.bi(11312), entry.axx, entry.axu) + string.Format(StringTable.bi(11269), added.Length, removed.Length));
				if (added.Any() || removed.Any())
				{
					// The whole entry is cleared and rewritten rather than patched.
					ItemStore.s_.j(entry.i);
					ItemStore.s_.c(targets.Select(a1 => new ItemAssignment() { ags = new BlockEntry() { abp = a1, g = ap.c, i = StringTable.bi(2515) + entry.axu + StringTable.bi(2508) }, agu = entry.i }).ToArray(), entry.i, AppContext.ce_.ao.h);
				}
				changed |= added.Any() || removed.Any();
			}
			if (changed)
			{
				// Called once after all entries are handled, not once per changed entry.
				ChangeTracker.m();
			}

			// cleanup last update...
			ArrayHelper.a( c.v.g , new Action<ConfigEntry>(a1=>a1.axv = null) );
			ArrayHelper.a( c.v.g , new Action<ConfigEntry>(a1=>a1.axw = null) );
			// An empty reply leaves the saved entry list unchanged.
			if (c.v.g.Length != 0)
			{
				AppContext.ce_.d(new AppContext.ChangeEventArgs((ConfigSnapshot a1) => a1.f = c.v.g));
			}
		}
	}
		
	// internal
	public void HandleConfigChange( ConfigSnapshot a , ConfigSnapshot b )
	{
		// When the new snapshot is enabled and h is unchanged, only entries whose axt is missing
		// from the new list lose their stored items; otherwise every old entry is cleared.
		if ( b.p && ( a.h == b.h ) ) 
		{ // remove entries no longer defined...
			ArrayHelper.a( a.f.Where( a1=> { return ( false == b.f.Any( a2=> { return a2.axt == a1.axt; } ) ); } ) , new Action<ConfigEntry>(a1=> { ItemStore.s_.j(a1.i); }) );
			return;
		}

		// remove all entries...
		ArrayHelper.a( a.f , new Action<ConfigEntry>(a1=> { ItemStore.s_.j(a1.i); }) );
	}
}

internal sealed class QueuedEventSender : WorkerBase2
{
	// singleton
	private static readonly Lazy<QueuedEventSender> lazyInstance = new Lazy<QueuedEventSender>(() => new QueuedEventSender());

	// pending records
	private readonly List<BlockEntry> pending;

	// property
	private DateTime LastObservation
	{
		// Returns the saved time if it lies within 24 hours of now in either direction (Duration
		// is absolute), and otherwise now minus 24 hours. A time saved 30 hours ago gives now−24h;
		// one saved 2 hours ago is returned as it is.
		get
		{
			var a = TimeSpan.Zero; // duration since start of history
			var b = DateTime.Now.AddHours(-24*1); // connections observation start point
			if ( string.IsNullOrEmpty(AppContext.ce_.aj.h ) ) 
			{ // not existing...
				return b;
			}
			long c;
			if ( false == long.TryParse( AppContext.ce_.aj.h , out c ) ) 
			{ // not existing...
				return b;
			}
			try 
			{
				// FromBinary can throw on an out-of-range value, and the catch falls back to
				// now−24h.
				var d = DateTime.FromBinary(c);
				a = DateTime.Now - d;
				a = a.Duration();
				if ( a.TotalHours > 24 )
				{ // logs past 24 hours
					return b;
				}
				b = d;
			}
			catch ( Exception ex ) 
			{
				Logger.j(string.Format("conversion exception of last connection DateTime ({0})",ex));
			}
			return b;
		}
		set
		{
			// Saved as the binary form in text and written out at once through e().
			AppContext.ce_.aj.h = value.ToBinary().ToString();
			AppContext.ce_.e();
		}
	}

	// singleton
	internal static QueuedEventSender Instance { get { return QueuedEventSender.lazyInstance.Value; } }

	// overrides
	protected override string DisplayName { get { return "update.access"; } }

	// overrides
	protected override void StartWorker()
	{
		this.s = new Thread(this.WorkerLoop) { IsBackground = true };
		this.s.Start();
	}

	// public
	public void Restart()
	{
		if ( null != this.s )
		{
			this.s.Interrupt();
			this.s = null;
		}
		// MinValue is more than 24 hours away, so the next read gives now−24h.
		this.LastObservation = DateTime.MinValue;
		if ( AppContext.ce_.ai.j ) 
		{
			this.StartWorker();
		}
	}

	// internal
	private void WorkerLoop()
	{
		try 
		{
			Logger.l( DisplayName+": thread starting..." ); 
			while ( true ) 
			{ // step 0 - schedule run
				try 
				{
					this.SendBatch(); // step 1 - perform analysis and processing
				}
				catch ( Exception x ) 
				{  // never fail...
					Logger.j(string.Format("{0}: unable to process analysis ({1}) [Exception]",this.DisplayName, x)); 
				}
				// Sleeps 11 minutes between batches.
				System.Threading.Thread.Sleep( 11 * 60 * 1000 ); 
			}
		}
		catch (ThreadInterruptedException)
		{ // normal
		}
	}

	// internal
	private BlockEntry[] TakePending()
	{
		lock ( this.pending )
		{
			// Entries rejected by Filters.a are dropped, because the whole list is cleared.
			var a = (from b in  this.pending where Filters.a(b.abp) select b).ToArray();
			this.pending.Clear();
			return a;
		}
	}

	// internal
	public void SendBatch()
	{	// internal
		if ( (false == AppContext.ce_.ai.j ) ) 
		{
			return;
		}

		// account for pending records
		var a = this.TakePending();
		
		// perform analysis...
		var a1 = new SyncBatch() 
		{
			b = a.GroupBy(a2=>a2.abp).Select(a2=>a2.First()).ToArray(),
			c = LastObservation, 
			o = MachineIdentity.bt_, 
			p = MachineIdentity.bu_, 
			u = kw.a
		};
		// The batch keeps only the first entry for each abp, and completion goes to
		// OnBatchCompleted.
		Dispatcher.c(new SyncJob(a1) { at = this.OnBatchCompleted }); 
	}

	// internal
	internal void EnqueueItems( BlockEntry[] a )
	{
		lock ( this.pending )
		{
			this.pending.AddRange(a);
		}
	}
		
	// constructor
	public QueuedEventSender()
	{
		this.pending = new List<BlockEntry>();
	}

	// internal
	private void OnBatchCompleted( object a , EventArgs b )
	{
		var b1 = a as SyncJob;
		var a1 = b1.v;
		if ( ((Dispatcher)b1).ci_ )
		{
			// A MinValue in the reply keeps the saved observation time.
			if ( DateTime.MinValue != a1.c ) 
			{
				LastObservation = a1.c;
			}

			var a2 = ItemStore.s_.t_;
			// Keeps the reply entries whose abp matches no item in ItemStore.
			var a3 = (from c in a1.b where (from d in a2 where d.ags.abp == c.abp select d).Any() == false select c).ToArray();

			if ( a1.b.Any() )
			{
				Logger.i( string.Format(StringTable.bi(2089),a1.b.Length) + string.Format(" {0} new...",a3.Length) );
			}
			if ( a3.Any() )
			{
				Exporter.d( a3 , "update.access" , true );
			}

		}
		// These notifications are checked whether or not ci_ is set.
		if ( ((ServiceState)a1).du_ )
		{
			ChangeTracker.g(new NotificationMessage() { c = a1.s });
		}
		if ( a1.r )
		{
			ChangeTracker.g(new NotificationMessage() { atl = 7 } );
		}
	}
}
