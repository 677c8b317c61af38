/*
 * Runs as a lazily created singleton component that, on start, builds the item dispatcher and
 * creates each configured detector component, routing their detected and released events back into
 * this class. Detected BlockEntry batches go through ProcessEntries, which logs and drops unusable
 * entries, filters the rest through Exporter.g, hands them to the dispatcher, optionally queues
 * them for QueuedEventSender and re-raises bg. Released batches go through ReleaseEntries, which
 * asks the dispatcher to release each entry and re-raises bh. When AppContext.ce_.ai.j is set,
 * external log-based engines are started and a background thread polls the dispatcher's two entry
 * lists. A failure anywhere in OnStart is logged and a service stop is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using rdpguard_plugin_api;

internal sealed class GuardService : ComponentBase
{
	/// <summary>
	/// Lazy&lt;T&gt; with the default mode builds the instance once even under concurrent first
	/// access; the base receives a null HostContext.
	/// </summary>
	private static readonly Lazy<GuardService> instance = new Lazy<GuardService>(() => new GuardService(null));

	/// <summary>
	/// Assigned in OnStart before any component is registered, because ProcessEntries,
	/// ReleaseEntries and ProcessQueues all call into it.
	/// </summary>
	private ItemDispatcher dispatcher;

	private GuardService(HostContext context) : base(context)
	{
	}

	/// <summary>
	/// Factories are invoked only inside Register and only for enabled contexts, so disabled
	/// components are never constructed.
	/// </summary>
	private delegate ComponentBase ComponentFactory();

	internal static GuardService Instance
	{
		get
		{
			return GuardService.instance.Value;
		}
	}

	protected override string DisplayName
	{
		get
		{
			return StringTable.bi(55494);
		}
	}

	protected override void OnStart()
	{
		try
		{
			// Created before the Register calls below, since the handlers those calls attach lead
			// into the dispatcher.
			this.dispatcher = this.CreateDispatcher();
			Logger.i(lc.bp_ ?? "");
			// Each registration is independent: Register catches and logs its own failure, so one
			// broken component does not stop the ones after it.
			this.Register(AppContext.ce_.ch_, () => new jw(AppContext.ce_.ch_));
			this.Register(AppContext.ce_.g, () => hr.a(AppContext.ce_.g));
			this.Register(AppContext.ce_.h, new ComponentFactory(this.CreatePrimaryMonitor));
			this.Register(AppContext.ce_.i, new ComponentFactory(this.CreateForwarder));
			this.Register(AppContext.ce_.j, () => hx.a(AppContext.ce_.j));
			this.Register(AppContext.ce_.k, () => kc.a(AppContext.ce_.k));
			this.Register(AppContext.ce_.an, new ComponentFactory(this.CreateDualMonitor));
			this.Register(AppContext.ce_.e, () => new ItemMonitorService(AppContext.ce_.e));
			this.Register(AppContext.ce_.f, new ComponentFactory(this.CreateExtendedMonitor));
			this.Register(AppContext.ce_.l, () => SettingsWorkerBase.a(AppContext.ce_.l));
			this.Register(AppContext.ce_.am, new ComponentFactory(this.CreateSecondaryMonitor));
			this.Register(AppContext.ce_.m, () => new gn(AppContext.ce_.m));
			this.Register(AppContext.ce_.n, () => new ca(AppContext.ce_.n));
			// The same flag also gates the enqueue in ProcessEntries, so queued sending is either
			// fully on or fully off.
			if (AppContext.ce_.ai.j)
			{
				this.StartEngines();
				// A background thread does not keep the process alive; ProcessQueues never
				// returns.
				new Thread(this.ProcessQueues)
				{
					IsBackground = true
				}.Start();
				QueuedEventSender.Instance.Restart();
			}
			if (AppContext.ce_.ao.p)
			{
				DailySyncWorker.Instance.Restart();
			}
			if (AppContext.ce_.ao.o)
			{
				ConfigSyncService.Instance.Restart();
			}
			kt.bo_.b();
			ItemStore.s_.l();
		}
		catch (Exception ex)
		{
			// Exceptions from setup land here; after logging, a stop is requested through
			// ServiceController for the service named by the string-table entry.
			ErrorHandler.bs_.a(ex);
			new ServiceController(StringTable.bi(55499)).Stop();
		}
	}

	private ItemDispatcher CreateDispatcher()
	{
		ItemDispatcher created = null;
		// The local is captured by both handlers, so they update the same instance later; the
		// constructor receives the starting values of t.i and r.i, and these handlers keep awe and
		// awd in step whenever r or t raises a.
		AppContext.ce_.r.a += delegate(object sender, EventArgs e)
		{
			created.awe = AppContext.ce_.r.i;
		};
		created = new ItemDispatcher(AppContext.ce_.t.i, AppContext.ce_.r.i);
		AppContext.ce_.t.a += delegate(object sender, EventArgs e)
		{
			created.awd = AppContext.ce_.t.i;
		};
		return created;
	}

	private void StartEngines()
	{
		IExternalEngine[] engines = lp.a;
		// Only engines that implement IExternalLogBasedEngine are wrapped; each adapter is then
		// handed to ArrayHelper.a together with a call to its a().
		IEnumerable<EngineAdapter> adapters = Enumerable.Select<IExternalEngine, EngineAdapter>(Enumerable.Where<IExternalEngine>(engines, engine => engine is IExternalLogBasedEngine), new Func<IExternalEngine, EngineAdapter>(this.CreateEngineAdapter));
		ArrayHelper.a<EngineAdapter>(adapters, adapter => adapter.a());
	}

	private void ProcessQueues()
	{
		BlockEntry entry = null;
		Logger.l(this.DisplayName + StringTable.bi(55405));
		while (true)
		{
			// The sleep comes first, so the first pass runs 500 ms after start and passes are at
			// least 500 ms apart.
			Thread.Sleep(500);
			try
			{
				// Each cl_ entry goes to dispatcher.c and then Exporter.c; next, every ItemStore
				// assignment with f set is exported; last, each cm_ entry is logged with abp, h
				// and i and passed to dispatcher.c.
				BlockEntry[] array = this.dispatcher.cl_;
				for (int i = 0; i < array.Length; i++)
				{
					BlockEntry a = array[i];
					this.dispatcher.c(a);
					Exporter.c(a);
				}
				Exporter.e(Enumerable.ToArray<ItemAssignment>(Enumerable.Where<ItemAssignment>(ItemStore.s_.t_, delegate(ItemAssignment a)
				{
					return a.f;
				})));
				array = this.dispatcher.cm_;
				for (int i = 0; i < array.Length; i++)
				{
					entry = array[i];
					Logger.l(string.Concat(new string[]
					{
						this.DisplayName,
						StringTable.bi(55364),
						entry.j,
						StringTable.bi(55353),
						string.Format(StringTable.bi(54984), entry.abp, entry.h, entry.i)
					}));
					this.dispatcher.c(entry);
				}
			}
			catch (Exception ex)
			{
				Logger.j(string.Format(StringTable.bi(54955), this.DisplayName, ex));
				// After a failure the loop waits about 5.5 s in total before the next pass and
				// keeps running.
				Thread.Sleep(5000);
			}
		}
	}

	private void Register(HostContext context, ComponentFactory factory)
	{
		// Uses a string-table value as the source for components registered without one.
		this.Register(context, factory, StringTable.bi(54905));
	}

	private void Register(HostContext context, ComponentFactory factory, string source)
	{
		try
		{
			// When ahh is false the factory is not called and nothing is registered.
			if (context.ahh)
			{
				ComponentBase component = factory();
				// Detected batches carry this registration's source into ProcessEntries; released
				// batches go to ReleaseEntries unchanged.
				component.bg = new EventHandler<ComponentEventArgs>((sender, e) => this.ProcessEntries(e.abt, source));
				component.bh = new EventHandler<ComponentEventArgs>((sender, e) => this.ReleaseEntries(e));
				// Handlers are attached before a() so that nothing the component raises after
				// start goes unrouted.
				component.a();
			}
		}
		catch (Exception ex)
		{
			// Failures from the factory or from a() are logged with context.q_ and not rethrown.
			Logger.j(string.Format(StringTable.bi(54858), context.q_, ex));
		}
	}

	private ComponentBase CreatePrimaryMonitor()
	{
		return new gd(AppContext.ce_.h)
		{
			al = new EventHandler<ComponentEventArgs>(this.OnPrimaryDetected)
		};
	}

	private ComponentBase CreateForwarder()
	{
		ForwarderBase forwarder = ForwarderBase.a(AppContext.ce_.i);
		// Each of the seven handlers is attached only when its aq flag is set; they differ only in
		// the source string passed to ProcessEntries.
		if (AppContext.ce_.i.aq.aib)
		{
			forwarder.u = new EventHandler<ComponentEventArgs>(this.OnForwarderSource1);
		}
		if (AppContext.ce_.i.aq.b)
		{
			forwarder.h = new EventHandler<ComponentEventArgs>(this.OnForwarderSource2);
		}
		if (AppContext.ce_.i.aq.c)
		{
			forwarder.d = new EventHandler<ComponentEventArgs>(this.OnForwarderSource3);
		}
		if (AppContext.ce_.i.aq.d)
		{
			forwarder.e = new EventHandler<ComponentEventArgs>(this.OnForwarderSource4);
		}
		if (AppContext.ce_.i.aq.e)
		{
			forwarder.ba = new EventHandler<ComponentEventArgs>(this.OnForwarderSource5);
		}
		if (AppContext.ce_.i.aq.f)
		{
			forwarder.bb = new EventHandler<ComponentEventArgs>(this.OnForwarderSource6);
		}
		if (AppContext.ce_.i.aq.g)
		{
			forwarder.bc = new EventHandler<ComponentEventArgs>(this.OnForwarderSource7);
		}
		return forwarder;
	}

	private ComponentBase CreateDualMonitor()
	{
		// The two detected handlers use distinct sources, while both released handlers share
		// ReleaseEntries.
		ix monitor = ix.a(AppContext.ce_.an);
		monitor.bw = new EventHandler<ComponentEventArgs>(this.OnDualFirstDetected);
		monitor.bx = new EventHandler<ComponentEventArgs>(this.OnDualFirstReleased);
		monitor.by = new EventHandler<ComponentEventArgs>(this.OnDualSecondDetected);
		monitor.bz = new EventHandler<ComponentEventArgs>(this.OnDualSecondReleased);
		return monitor;
	}

	private ComponentBase CreateExtendedMonitor()
	{
		return new jx(AppContext.ce_.f)
		{
			cb = new EventHandler<ComponentEventArgs>(this.OnExtendedDetected)
		};
	}

	private ComponentBase CreateSecondaryMonitor()
	{
		return new jv(AppContext.ce_.am)
		{
			al = new EventHandler<ComponentEventArgs>(this.OnSecondaryDetected)
		};
	}

	internal void ProcessEntries(BlockEntry[] entries, string source)
	{
		try
		{
			// An empty or null batch is logged and returns before the dispatcher, the queue or bg
			// is touched.
			if (entries == null || entries.Length == 0)
			{
				Logger.j(this.DisplayName + StringTable.bi(53755) + source + StringTable.bi(53681));
				return;
			}
			List<BlockEntry> list = new List<BlockEntry>(entries.Length);
			// Four outcomes per entry: null, abp null and abp.do_ false are logged and skipped,
			// everything else is kept; for a batch of null, a valid entry, and one with do_ false,
			// only index 1 is kept.
			for (int i = 0; i < entries.Length; i++)
			{
				BlockEntry entry = entries[i];
				if (entry == null)
				{
					Logger.j(string.Format(StringTable.bi(53591), this.DisplayName, i, source));
				}
				else if (entry.abp == null)
				{
					Logger.j(string.Concat(new string[]
					{
						string.Format(StringTable.bi(53534), this.DisplayName, i),
						StringTable.bi(53481),
						entry.i,
						StringTable.bi(53445),
						entry.j,
						StringTable.bi(53412),
						source,
						StringTable.bi(53681)
					}));
				}
				else if (!entry.abp.do_)
				{
					Logger.l(string.Concat(string.Format(StringTable.bi(53418), this.DisplayName, i), string.Format(StringTable.bi(53344), new object[]
					{
						entry.i,
						entry.j,
						entry.abp,
						source
					})));
				}
				else
				{
					list.Add(entry);
				}
			}
			// Every kept entry is logged before filtering, so entries later rejected by Exporter.g
			// still appear in the log.
			list.ForEach(delegate(BlockEntry a)
			{
				Logger.i(GuardService.FormatEntry(a, source));
			});
			// The filtered array may be empty and is still passed to the dispatcher, the queue and
			// bg.
			BlockEntry[] array = Enumerable.ToArray<BlockEntry>(Enumerable.Where<BlockEntry>(list, delegate(BlockEntry a)
			{
				return Exporter.g(a.abp);
			}));
			this.dispatcher.b(array);
			if (AppContext.ce_.ai.j)
			{
				QueuedEventSender.Instance.EnqueueItems(array);
			}
			// Re-raises bg from the base class with the filtered batch for this component's own
			// subscribers.
			this.c(this.bg, array);
		}
		catch (Exception ex)
		{
			Logger.j(string.Format(StringTable.bi(53309), this.DisplayName, ex));
		}
	}

	private static string FormatEntry(BlockEntry entry, string source)
	{
		// Needs a non-null abp, which ProcessEntries guarantees; two placeholders in source are
		// replaced by abp.g() and j, and the abs and f parts are added with prefixes only when
		// non-empty, since Concat treats null as empty.
		return string.Concat(new string[]
		{
			entry.i,
			StringTable.bi(54116),
			source.Replace(StringTable.bi(53941), entry.abp.g()).Replace(StringTable.bi(52548), entry.j),
			string.IsNullOrEmpty(entry.abs) ? null : (StringTable.bi(52547) + entry.abs),
			string.IsNullOrEmpty(entry.f) ? null : (StringTable.bi(52530) + entry.f)
		});
	}

	private void ReleaseEntries(ComponentEventArgs args)
	{
		try
		{
			ProviderFilter filter = new ProviderFilter(AppContext.ce_.cf_.f);
			BlockEntry[] entries = args.abt;
			for (int i = 0; i < entries.Length; i++)
			{
				BlockEntry entry = entries[i];
				// Entries whose j matches the string-table value, ignoring case, are never passed
				// to dispatcher.c because && short-circuits.
				bool released = !entry.j.Equals(StringTable.bi(52542), StringComparison.OrdinalIgnoreCase) && this.dispatcher.c(entry);
				// Logs when the entry was released, or when cf_.e is set and the filter rejects
				// args.b; released entries get an extra suffix.
				if (released || (AppContext.ce_.cf_.e && !filter.a(args.b)))
				{
					string text = string.Format(StringTable.bi(52526), entry.abp, entry.j);
					if (released)
					{
						text += StringTable.bi(52469);
					}
					Logger.i(text);
				}
			}
			// Re-raises bh with the original args whether or not any entry was released.
			this.d(this.bh, args);
		}
		catch (Exception ex)
		{
			Logger.j(string.Format(StringTable.bi(52389), this.DisplayName, ex));
		}
	}

	private EngineAdapter CreateEngineAdapter(IExternalEngine engine)
	{
		// The Where in StartEngines ensures the cast yields a non-null engine here.
		return new EngineAdapter(engine as IExternalLogBasedEngine)
		{
			bg = new EventHandler<ComponentEventArgs>(this.OnEngineDetected)
		};
	}

	/// <summary>
	/// Each detected handler below differs only in the source string it hands to ProcessEntries.
	/// </summary>
	private void OnEngineDetected(object sender, ComponentEventArgs e)
	{
		this.ProcessEntries(e.abt, StringTable.bi(53230));
	}

	private void OnPrimaryDetected(object sender, ComponentEventArgs e)
	{
		this.ProcessEntries(e.abt, StringTable.bi(53157));
	}

	private void OnForwarderSource1(object sender, ComponentEventArgs e)
	{
		this.ProcessEntries(e.abt, StringTable.bi(53111));
	}

	private void OnForwarderSource2(object sender, ComponentEventArgs e)
	{
		this.ProcessEntries(e.abt, StringTable.bi(51095));
	}

	private void OnForwarderSource3(object sender, ComponentEventArgs e)
	{
		this.ProcessEntries(e.abt, StringTable.bi(51037));
	}

	private void OnForwarderSource4(object sender, ComponentEventArgs e)
	{
		this.ProcessEntries(e.abt, StringTable.bi(64972));
	}

	private void OnForwarderSource5(object sender, ComponentEventArgs e)
	{
		this.ProcessEntries(e.abt, StringTable.bi(64938));
	}

	private void OnForwarderSource6(object sender, ComponentEventArgs e)
	{
		this.ProcessEntries(e.abt, StringTable.bi(64857));
	}

	private void OnForwarderSource7(object sender, ComponentEventArgs e)
	{
		this.ProcessEntries(e.abt, StringTable.bi(65311));
	}

	private void OnDualFirstDetected(object sender, ComponentEventArgs e)
	{
		this.ProcessEntries(e.abt, StringTable.bi(63898));
	}

	/// <summary>
	/// Both dual-monitor release events end in the same ReleaseEntries path.
	/// </summary>
	private void OnDualFirstReleased(object sender, ComponentEventArgs e)
	{
		this.ReleaseEntries(e);
	}

	private void OnDualSecondDetected(object sender, ComponentEventArgs e)
	{
		this.ProcessEntries(e.abt, StringTable.bi(63842));
	}

	private void OnDualSecondReleased(object sender, ComponentEventArgs e)
	{
		this.ReleaseEntries(e);
	}

	private void OnExtendedDetected(object sender, ComponentEventArgs e)
	{
		this.ProcessEntries(e.abt, StringTable.bi(63822));
	}

	private void OnSecondaryDetected(object sender, ComponentEventArgs e)
	{
		this.ProcessEntries(e.abt, StringTable.bi(63782));
	}
}
