/*
 * A singleton Windows service that, on start, builds the ban list, starts each enabled detection
 * engine and wires its ban and release events back to this class. It then runs a background loop
 * that twice a second processes two sets of records from the ban list. Banned records go through
 * BlockAddresses, which drops null, address-less and ineligible records and sends a notification
 * for each one left. Only when mz.bif.cg_ is set does it go on to store them, optionally queue
 * them for telemetry and pass them on through bo. HandleRelease removes records from the list and
 * raises bp. Errors are logged rather than thrown, except a startup failure, which is reported and
 * stops a service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using rdpguard_plugin_api;

internal sealed class MonitorService : ComponentDispatcher
{
	/// <summary>
	/// Lazy builds the single instance on the first read of Instance, passing a null descriptor to
	/// the base.
	/// </summary>
	private static readonly Lazy<MonitorService> instance =
		new Lazy<MonitorService>(() => new MonitorService(null));

	private delegate ComponentDispatcher DispatcherFactory();

	private MonitorService(EngineDescriptor a) : base(a)
	{
	}

	internal static MonitorService Instance
	{
		get
		{
			return instance.Value;
		}
	}

	protected override string ServiceName
	{
		get
		{
			return StringResolver.bj(48975);
		}
	}

	protected override void OnStart()
	{
		try
		{
			// aw must exist before any engine starts, because the engine handlers and RunWorker
			// all use it.
			aw = CreateBanList();
			Logger.i(lv.bw_ ?? "");
			AddEngine(AppContext.cr_.cw_, () => new km(AppContext.cr_.cw_));
			AddEngine(AppContext.cr_.i, () => ig.a(AppContext.cr_.i));
			AddEngine(AppContext.cr_.j, CreateSimpleEngine);
			AddEngine(AppContext.cr_.k, CreateFilteredEngine);
			AddEngine(AppContext.cr_.l, () => im.a(AppContext.cr_.l));
			AddEngine(AppContext.cr_.m, () => ks.a(AppContext.cr_.m));
			AddEngine(AppContext.cr_.@as, CreateCombinedEngine);
			AddEngine(AppContext.cr_.cx_, () => new EventMonitorService(AppContext.cr_.cx_));
			AddEngine(AppContext.cr_.cy_, CreateAuxEngine);
			AddEngine(AppContext.cr_.n, () => iy.a(AppContext.cr_.n));
			AddEngine(AppContext.cr_.ar, CreateExtraEngine);
			AddEngine(AppContext.cr_.o, () => new ha(AppContext.cr_.o));
			AddEngine(AppContext.cr_.aq, () => new cl(AppContext.cr_.aq));

			StartLogEngines();

			// Being a background thread, the endless worker loop does not keep the process alive
			// on shutdown.
			new Thread(RunWorker)
			{
				IsBackground = true
			}.Start();

			if (AppContext.cr_.am.j)
				((WorkerBase)TelemetryReporter.Instance).a();

			if (AppContext.cr_.at.p)
				((WorkerBase)ConfigSyncService.Instance).a();

			if (AppContext.cr_.at.o)
				((WorkerBase)SyncWorker.Instance).a();

			lj.bu_.c();
			li.bs_.c();
		}
		catch (Exception e)
		{
			ErrorReporter.bz_.a(e, null);
			new ServiceController(StringResolver.bj(48986)).Stop();
		}
	}

	private BanList CreateBanList()
	{
		BanList list = new BanList(AppContext.cr_.x.i, AppContext.cr_.v.i);
		// These handlers copy each setting's new value into the list whenever the setting raises
		// its change event.
		AppContext.cr_.x.a += (s, e) => list.bny = AppContext.cr_.x.i;
		AppContext.cr_.v.a += (s, e) => list.bnz = AppContext.cr_.v.i;

		return list;
	}

	private void StartLogEngines()
	{
		// The Select is deferred, so hosts are only constructed as ArrayUtil.a enumerates the
		// sequence.
		var hosts = nc.a
			.Where(engine => engine is IExternalLogBasedEngine)
			.Select(engine => new LogEngineHost(engine as IExternalLogBasedEngine)
			{
				bo = (s, e) => BlockAddresses(e.ajl, StringResolver.bj(56860))
			});
		ArrayUtil.a(hosts, host => host.a());
	}

	private void RunWorker()
	{
		BanRecord removed = null;

		Logger.m(ServiceName + StringResolver.bj(44892));
		// This loop never exits: it pauses 500 ms per pass, and for 5 s more after any exception.
		while (1.Equals(1))
		{
			Thread.Sleep(500);
			try
			{
				// Each record in dc_ is passed to BanActions.c and then removed from the list with
				// aw.c.
				BanRecord[] records = aw.dc_;
				for (int i = 0, l = records.Length; i < l; i++)
				{
					var expired = records[i];
					BanActions.c(expired);
					aw.c(expired);
				}

				BanActions.e(ee.r_.s_.Where(rule => rule.f).ToArray());
				// Records in dd_ are only logged and removed, without any BanActions call.
				records = aw.dd_;
				for (int i = 0, l = records.Length; i < l; i++)
				{
					removed = records[i];
					Logger.m(string.Concat(ServiceName, StringResolver.bj(43115), removed.j, StringResolver.bj(43072),
						string.Format(StringResolver.bj(43086), removed.ajg, removed.h, removed.i)));
					aw.c(removed);
				}
			}
			catch (Exception e)
			{
				Logger.j(string.Format(StringResolver.bj(43448), ServiceName, e));
				Thread.Sleep(5000);
			}
		}
	}

	private void AddEngine(EngineDescriptor a, DispatcherFactory b)
	{
		RegisterEngine(a, b, StringResolver.bj(42646));
	}

	/// <summary>
	/// A failure in the factory or in a() is logged with the descriptor's p_ and does not stop the
	/// other engines. Engines whose apj flag is unset are never created.
	/// </summary>
	private void RegisterEngine(EngineDescriptor a, DispatcherFactory b, string c)
	{
		try
		{
			if (a.apj)
			{
				ComponentDispatcher dispatcher = b();
				dispatcher.bo = (s, f) =>
				{
					BlockAddresses(f.ajl, c);
				};

				dispatcher.bp = (s, f) =>
				{
					HandleRelease(f);
				};

				dispatcher.a();
			}
		}
		catch (Exception e)
		{
			Logger.j(string.Format(StringResolver.bj(42161), a.p_, e));
		}
	}

	private ComponentDispatcher CreateSimpleEngine()
	{
		return new gq(AppContext.cr_.j)
		{
			an = (s, e) => BlockAddresses(e.ajl, StringResolver.bj(56911))
		};
	}

	private ComponentDispatcher CreateFilteredEngine()
	{
		var engine = js.a(AppContext.cr_.k);
		// Each flag enables one handler, and each handler carries its own label. Handlers for
		// unset flags are left as js.a returned them.
		if (AppContext.cr_.k.aq.aqd)
			engine.v = (s, e) => BlockAddresses(e.ajl, StringResolver.bj(57277));
		if (AppContext.cr_.k.aq.b)
			engine.h = (s, e) => BlockAddresses(e.ajl, StringResolver.bj(57331));
		if (AppContext.cr_.k.aq.c)
			engine.d = (s, e) => BlockAddresses(e.ajl, StringResolver.bj(57128));
		if (AppContext.cr_.k.aq.d)
			engine.e = (s, e) => BlockAddresses(e.ajl, StringResolver.bj(56773));
		if (AppContext.cr_.k.aq.e)
			engine.bi = (s, e) => BlockAddresses(e.ajl, StringResolver.bj(56794));
		if (AppContext.cr_.k.aq.f)
			engine.bj = (s, e) => BlockAddresses(e.ajl, StringResolver.bj(56685));
		if (AppContext.cr_.k.aq.g)
			engine.bk = (s, e) => BlockAddresses(e.ajl, StringResolver.bj(56671));

		return engine;
	}

	/// <summary>
	/// Both ban events go to BlockAddresses under different labels, and both release events go to
	/// HandleRelease.
	/// </summary>
	private ComponentDispatcher CreateCombinedEngine()
	{
		var engine = jl.a(AppContext.cr_.@as);
		engine.ce = (s, e) => BlockAddresses(e.ajl, StringResolver.bj(55944));
		engine.cf = (s, e) => HandleRelease(e);
		engine.cg = (s, e) => BlockAddresses(e.ajl, StringResolver.bj(56048));
		engine.ch = (s, e) => HandleRelease(e);

		return engine;
	}

	private ComponentDispatcher CreateAuxEngine()
	{
		return new kn(AppContext.cr_.cy_)
		{
			cj = (s, e) => BlockAddresses(e.ajl, StringResolver.bj(56028))
		};
	}

	private ComponentDispatcher CreateExtraEngine()
	{
		return new kl(AppContext.cr_.ar)
		{
			an = (s, e) => BlockAddresses(e.ajl, StringResolver.bj(55860))
		};
	}

	/// <summary>
	/// For example, take [null, a record with null ajg, a record whose ajg.ef_ is true]. The first
	/// two are logged and skipped, so done holds one record and one notification is sent.
	/// </summary>
	internal void BlockAddresses(BanRecord[] a, string b)
	{
		try
		{
			if (a == null || a.Length.Equals(0))
			{
				Logger.j(string.Concat(ServiceName, StringResolver.bj(41548), b, StringResolver.bj(41867)));
				return;
			}

			var done = new List<BanRecord>(a.Length);
			for (int i = 0, l = a.Length; i < l; i++)
			{
				BanRecord c = a[i];
				if (c == null)
				{
					Logger.j(string.Format(StringResolver.bj(41865), ServiceName, i, b));
				}
				else
				{
					if (c.ajg == null)
					{
						Logger.j(string.Concat(string.Format(StringResolver.bj(41777), ServiceName, i),
							StringResolver.bj(41802), c.i, StringResolver.bj(41809), c.j,
							StringResolver.bj(41143), b, StringResolver.bj(41867)));
						continue;
					}

					if (!c.ajg.ef_)
					{
						Logger.m(string.Concat(string.Format(StringResolver.bj(41057), ServiceName, i),
							string.Format(StringResolver.bj(41051), c.i, c.j, c.ajg, b)));
						continue;
					}

					done.Add(c);
				}
			}

			// Notifications go out even when mz.bif.cg_ is false and nothing is stored.
			done.ForEach(lt =>
			{
				Notifier2.c(Describe(lt, b));
			});

			if (!mz.bif.cg_)
				return;

			// Only records that pass BanActions.g are added to the list, queued for telemetry and
			// raised through bo.
			var g = done.Where(item => BanActions.g(item.ajg)).ToArray();
			aw.b(g);
			if (AppContext.cr_.am.j)
				TelemetryReporter.Instance.EnqueueItems(g);

			c(bo, g);
		}
		catch (Exception e)
		{
			Logger.j(string.Format(StringResolver.bj(41364), ServiceName, e));
		}
	}

	/// <summary>
	/// In b, two tokens are replaced by ajg.g() and j. ajj and ajk are appended with their prefixes
	/// only when non-empty, since Concat treats a null as empty.
	/// </summary>
	private static string Describe(BanRecord a, string b)
	{
		return string.Concat(a.i, StringResolver.bj(41256),
			b.Replace(StringResolver.bj(41269), a.ajg.g()).Replace(StringResolver.bj(41319), a.j),
			string.IsNullOrEmpty(a.ajj) ? null : StringResolver.bj(41326) + a.ajj,
			string.IsNullOrEmpty(a.ajk) ? null : StringResolver.bj(41329) + a.ajk);
	}

	private void HandleRelease(ComponentEventArgs a)
	{
		try
		{
			// This flag is read once, so the whole batch is handled under one state.
			bool active = mz.bif.cg_;
			var filter = new fa(AppContext.cr_.cu_.f);
			foreach (var gg in a.ajl)
			{
				bool excluded = gg.j.Equals(StringResolver.bj(41341), StringComparison.OrdinalIgnoreCase);
				// Because of short-circuiting, aw.c is never called when the service is inactive
				// or for the excluded j value.
				bool released = active && !excluded && aw.c(gg);
				// A line is also logged for a record that was not released, if cu_.e is set and
				// the filter rejects a.b.
				if (released || (AppContext.cr_.cu_.e && !filter.a(a.b)))
				{
					string message = string.Format(StringResolver.bj(41293), gg.ajg, gg.j);
					if (released)
						message += StringResolver.bj(57023);
					Logger.i(message);
				}
			}

			// bp is raised once for the whole batch, and only while active.
			if (active)
				d(bp, a);
		}
		catch (Exception e)
		{
			Logger.j(string.Format(StringResolver.bj(56880), ServiceName, e));
		}
	}
}
