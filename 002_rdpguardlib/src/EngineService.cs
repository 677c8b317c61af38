/*
 * Runs the protection engines as a singleton service. Process starts each enabled built-in engine
 * through RegisterEngine and wraps each external log-based plugin engine, then starts a background
 * maintenance thread and the event monitors. Engines report batches of entries through handlers
 * that end in one of two methods. ProcessNewEntries passes the entries that hc.h accepts to store
 * and forwards them, and ProcessClearedEntries reports entries for which store.c returns true. The
 * maintenance loop runs about twice a second, takes the cj_ and ck_ arrays from store and passes
 * notifications to hc, and a failure during Process stops a named Windows service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using rdpguard_plugin_api;

internal class EngineService : ed
{
	/// <summary>
	/// Signature shared by every factory passed to RegisterEngine; a factory is called only when
	/// its config is enabled.
	/// </summary>
	private delegate ed EngineFactory();

	/// <summary>
	/// Built on the first read of Instance; Lazy's default mode is thread-safe, so concurrent first
	/// reads still create a single instance.
	/// </summary>
	private static Lazy<EngineService> instance;

	/// <summary>
	/// Template used by the two-argument RegisterEngine and by external engines; set once in the
	/// static constructor.
	/// </summary>
	private static string defaultTemplate;

	/// <summary>
	/// Used both from the maintenance thread and from engine handlers, so its members are called
	/// from more than one thread.
	/// </summary>
	private ki store;

	internal static EngineService Instance
	{
		get
		{
			return EngineService.instance.Value;
		}
	}

	protected override string Label
	{
		get
		{
			return om.a(7333);
		}
	}

	static EngineService()
	{
		EngineService.instance = new Lazy<EngineService>(() => new EngineService(null));
		EngineService.defaultTemplate = om.a(7622);
	}

	/// <summary>
	/// Private, so Instance is the only way to get an object, and that path passes a null config to
	/// the base class.
	/// </summary>
	private EngineService(jt config)
		: base(config)
	{
		this.store = new ki();
	}

	/// <summary>
	/// Engines are created and started in the listed order; an exception from one engine is caught
	/// inside RegisterEngine and does not stop the rest, while an exception elsewhere here reaches
	/// the catch below.
	/// </summary>
	protected override void Process()
	{
		try
		{
			my.i(ik.bn_ ?? "");
			// Most engines are built by a lambda over their own config entry; four use methods
			// below that also attach extra entry handlers with their own templates.
			this.RegisterEngine(jx.ce_.ak, () => new gy(jx.ce_.ak));
			this.RegisterEngine(jx.ce_.an, () => en.a(jx.ce_.an));
			this.RegisterEngine(jx.ce_.ao, this.CreateConfigurableEngine);
			this.RegisterEngine(jx.ce_.ap, () => ev.a(jx.ce_.ap));
			this.RegisterEngine(jx.ce_.aq, () => hf.a(jx.ce_.aq));
			this.RegisterEngine(jx.ce_.au, this.CreateMixedEngine);
			this.RegisterEngine(jx.ce_.al, () => new fw(jx.ce_.al));
			this.RegisterEngine(jx.ce_.am, this.CreateSimpleEngine);
			this.RegisterEngine(jx.ce_.ar, () => fh.a(jx.ce_.ar));
			this.RegisterEngine(jx.ce_.at, this.CreateAlternateEngine);
			this.RegisterEngine(jx.ce_.@as, () => new cy(jx.ce_.@as));
			// External engines start after the built-in ones, and only plugins implementing
			// IExternalLogBasedEngine are wrapped.
			this.StartExternalEngines();
			// Background thread, so its endless loop does not keep the process alive at shutdown.
			new Thread(this.RunMaintenance)
			{
				IsBackground = true
			}.Start();
			if (jx.ce_.ag.k)
			{
				((EventMonitorBase)dk.q_).a();
			}
			if (jx.ce_.ai.k)
			{
				((EventMonitorBase)di.o_).a();
			}
			hx.bi_.b();
		}
		catch (Exception ex)
		{
			// After the exception is passed on, the Windows service named by this string is
			// stopped, so a failure here ends the service.
			im.bq_.a(ex);
			new ServiceController(om.a(7344)).Stop();
		}
	}

	private void StartExternalEngines()
	{
		IExternalEngine[] engines = iy.b;
		// Where and Select are deferred, so each wrapper is created only as mu.a enumerates the
		// sequence.
		IEnumerable<cu> logEngines = engines.Where(engine => engine is IExternalLogBasedEngine).Select(engine => this.CreateExternalEngine(engine));
		mu.a<cu>(logEngines, engine => engine.a());
	}

	private void RunMaintenance()
	{
		my.l(string.Concat(this.Label, om.a(7296)));
		while (true)
		{
			// Half-second pause per pass; after a failure the catch adds five more seconds before
			// the next pass.
			Thread.Sleep(500);
			try
			{
				ap[] expired = this.store.cj_;
				// foreach casts each ap element to Alert; an element of another type throws
				// InvalidCastException, which the catch below handles for the whole pass.
				foreach (Alert entry in expired)
				{
					this.store.c(entry);
					hc.c(entry);
				}
				Notification[] notifications = bb.u();
				// Only notifications whose e_ flag is set are passed on, as one array per pass.
				hc.e(notifications.Where(notification => notification.e_).ToArray());
				ap[] released = this.store.ck_;
				foreach (Alert entry in released)
				{
					this.store.c(entry);
					my.l(string.Concat(this.Label, om.a(7321), entry.h, om.a(7280), string.Format(om.a(7286), entry.cni, entry.f, entry.g)));
				}
			}
			catch (Exception ex)
			{
				my.j(string.Format(om.a(7246), this.Label, ex));
				// Back-off so a failure that repeats every pass does not recur twice a second.
				Thread.Sleep(5000);
			}
		}
	}

	private void RegisterEngine(jt config, EngineFactory factory)
	{
		this.RegisterEngine(config, factory, EngineService.defaultTemplate);
	}

	/// <summary>
	/// Does nothing when config.bc is false. Handlers are attached before engine.a() so entries
	/// raised from the start reach ProcessNewEntries with the given template or
	/// ProcessClearedEntries. A factory or start exception is reported with config.Protocol and
	/// does not reach Process.
	/// </summary>
	private void RegisterEngine(jt config, EngineFactory factory, string template)
	{
		try
		{
			if (config.bc)
			{
				ed engine = factory();
				engine.ap = new EventHandler<aq>((sender, args) => this.ProcessNewEntries(args.a, template));
				engine.aq = new EventHandler<aq>((sender, args) => this.ProcessClearedEntries(args.a));
				engine.a();
			}
		}
		catch (Exception ex)
		{
			my.j(string.Format(om.a(7253), config.Protocol, ex));
		}
	}

	/// <summary>
	/// Adds up to seven entry handlers to the engine from ge.a, one per flag on the aq settings,
	/// each with its own template; RegisterEngine then still attaches the default ap and aq
	/// handlers to the returned engine.
	/// </summary>
	private ed CreateConfigurableEngine()
	{
		ge engine = ge.a(jx.ce_.ao);
		if (jx.ce_.ao.aq.cuy)
		{
			engine.f = new EventHandler<aq>(this.OnConfigurableEntries1);
		}
		if (jx.ce_.ao.aq.cuz)
		{
			engine.e = new EventHandler<aq>(this.OnConfigurableEntries2);
		}
		if (jx.ce_.ao.aq.cva)
		{
			engine.af = new EventHandler<aq>(this.OnConfigurableEntries3);
		}
		if (jx.ce_.ao.aq.d)
		{
			engine.ag = new EventHandler<aq>(this.OnConfigurableEntries4);
		}
		if (jx.ce_.ao.aq.e)
		{
			engine.aj = new EventHandler<aq>(this.OnConfigurableEntries5);
		}
		if (jx.ce_.ao.aq.f)
		{
			engine.ak = new EventHandler<aq>(this.OnConfigurableEntries6);
		}
		if (jx.ce_.ao.aq.g)
		{
			engine.al = new EventHandler<aq>(this.OnConfigurableEntries7);
		}
		return engine;
	}

	/// <summary>
	/// Four handlers are always attached: two route new entries with separate templates and two
	/// route cleared entries.
	/// </summary>
	private ed CreateMixedEngine()
	{
		fz engine = fz.a(jx.ce_.au);
		engine.bm = new EventHandler<aq>(this.OnMixedEntries1);
		engine.bn = new EventHandler<aq>(this.OnMixedCleared1);
		engine.bo = new EventHandler<aq>(this.OnMixedEntries2);
		engine.bp = new EventHandler<aq>(this.OnMixedCleared2);
		return engine;
	}

	private ed CreateSimpleEngine()
	{
		return new gz(jx.ce_.am)
		{
			br = new EventHandler<aq>(this.OnSimpleEntries)
		};
	}

	private ed CreateAlternateEngine()
	{
		return new gx(jx.ce_.at)
		{
			bq = new EventHandler<aq>(this.OnAlternateEntries)
		};
	}

	/// <summary>
	/// Two filters run over the same batch: entries passing mv.a are formatted and handed to my.i,
	/// and entries passing hc.h form resolved. ToArray builds resolved once, so store.b, dk.q_.d
	/// when the ag flag is set, and d with this service's ap handler all get the same entries; an
	/// empty batch still passes an empty array on. Exceptions are reported with Label and not
	/// rethrown.
	/// </summary>
	internal void ProcessNewEntries(ap[] entries, string template)
	{
		try
		{
			mu.a<ap>(entries.Where(entry => mv.a(entry.cni)), entry => my.i(EngineService.FormatEntry(entry, template)));
			ap[] resolved = entries.Where(entry => hc.h(entry.cni)).ToArray();
			this.store.b(resolved);
			if (jx.ce_.ag.k)
			{
				dk.q_.d(resolved);
			}
			this.d(this.ap, resolved);
		}
		catch (Exception ex)
		{
			my.j(string.Format(om.a(7221), this.Label, ex));
		}
	}

	/// <summary>
	/// Result is entry.g, a fixed separator, then the template with every occurrence of the first
	/// placeholder replaced by entry.cni and of the second by entry.h; a placeholder absent from
	/// the template leaves it unchanged.
	/// </summary>
	private static string FormatEntry(Alert entry, string template)
	{
		return entry.g + om.a(7191) + template.Replace(om.a(7188), entry.cni).Replace(om.a(7199), entry.h);
	}

	/// <summary>
	/// Only entries for which RemoveFromStore returns true are handed to my.i, but the whole batch
	/// goes to d with the aq handler.
	/// </summary>
	private void ProcessClearedEntries(ap[] entries)
	{
		try
		{
			// Deferred: RemoveFromStore runs for each entry only when mu.a enumerates removed, not
			// on this line.
			IEnumerable<ap> removed = entries.Where(entry => this.RemoveFromStore(entry));
			mu.a<ap>(removed, entry => my.i(string.Concat(om.a(8068), entry.cni, om.a(8093), entry.h, om.a(8042))));
			this.d(this.aq, entries);
		}
		catch (Exception ex)
		{
			my.j(string.Format(om.a(7648), this.Label, ex));
		}
	}

	/// <summary>
	/// The as cast gives null for an engine lacking IExternalLogBasedEngine; StartExternalEngines
	/// passes only engines that implement it.
	/// </summary>
	private cu CreateExternalEngine(IExternalEngine engine)
	{
		return new cu(engine as IExternalLogBasedEngine)
		{
			ap = new EventHandler<aq>(this.OnExternalEngineEntries)
		};
	}

	private void OnExternalEngineEntries(object sender, aq args)
	{
		this.ProcessNewEntries(args.a, EngineService.defaultTemplate);
	}

	/// <summary>
	/// The configurable, mixed, simple and alternate handlers differ only in the template string
	/// they pass.
	/// </summary>
	private void OnConfigurableEntries1(object sender, aq args)
	{
		this.ProcessNewEntries(args.a, om.a(7607));
	}

	private void OnConfigurableEntries2(object sender, aq args)
	{
		this.ProcessNewEntries(args.a, om.a(7533));
	}

	private void OnConfigurableEntries3(object sender, aq args)
	{
		this.ProcessNewEntries(args.a, om.a(7460));
	}

	private void OnConfigurableEntries4(object sender, aq args)
	{
		this.ProcessNewEntries(args.a, om.a(7448));
	}

	private void OnConfigurableEntries5(object sender, aq args)
	{
		this.ProcessNewEntries(args.a, om.a(7927));
	}

	private void OnConfigurableEntries6(object sender, aq args)
	{
		this.ProcessNewEntries(args.a, om.a(7808));
	}

	private void OnConfigurableEntries7(object sender, aq args)
	{
		this.ProcessNewEntries(args.a, om.a(7794));
	}

	private void OnMixedEntries1(object sender, aq args)
	{
		this.ProcessNewEntries(args.a, om.a(7717));
	}

	private void OnMixedCleared1(object sender, aq args)
	{
		this.ProcessClearedEntries(args.a);
	}

	private void OnMixedEntries2(object sender, aq args)
	{
		this.ProcessNewEntries(args.a, om.a(7693));
	}

	private void OnMixedCleared2(object sender, aq args)
	{
		this.ProcessClearedEntries(args.a);
	}

	private void OnSimpleEntries(object sender, aq args)
	{
		this.ProcessNewEntries(args.a, om.a(8177));
	}

	private void OnAlternateEntries(object sender, aq args)
	{
		this.ProcessNewEntries(args.a, om.a(8137));
	}

	/// <summary>
	/// Wraps store.c as the predicate for the filter in ProcessClearedEntries.
	/// </summary>
	private bool RemoveFromStore(Alert entry)
	{
		return this.store.c(entry);
	}
}
