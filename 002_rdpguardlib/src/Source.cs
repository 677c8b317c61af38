using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Threading;

internal partial class EventLogCollector : EventServiceBase
{
	protected override string DisplayName
	{
		get
		{
			return "1ae3dbed0a7e46f0b7246a82a577f657";
		}
	}

	internal EventLogCollector(ServiceHost host) : base(host)
	{
	}

	protected override void Initialize()
	{
		this.j = new List<EventRecord>();
		fi.a.z += this.OnEventRecordWritten;
	}

	private void OnEventRecordWritten(object sender, EventRecordWrittenEventArgs args)
	{
		try
		{
			EventRecord record = new EventRecord(args.EventRecord);
			if (record.b)
			{
				lock (this.j)
				{
					this.j.Add(record);
				}
			}
		}
		catch (Exception ex)
		{
			ErrorReporter.j(string.Format("1965d7a32f7347bfb8ef839caa098372", this.DisplayName, ex));
			kt.bp_.a(ex);
		}
	}

	public bool TryFindEvent(EventQuery query, out EventRecord record)
	{
		EventTimeFilter filter = new EventTimeFilter();
		filter.query = query;
		record = null;
		try
		{
			lock (this.j)
			{
				if (this.j.Count < 1)
				{
					return false;
				}
				record = this.j.Where(filter.IsAtReferenceTime).FirstOrDefault<EventRecord>();
				if (record != null)
				{
					return true;
				}
				record = this.j.Where(filter.IsNearReference).FirstOrDefault<EventRecord>();
				if (record != null)
				{
					return true;
				}
				record = this.j.Where(filter.IsSameMinuteSecond).FirstOrDefault<EventRecord>();
				if (record != null)
				{
					return true;
				}
				this.j = this.j.Where(RecentEventFilter.Instance.IsWithinRecentWindow).ToList<EventRecord>();
			}
		}
		catch (Exception ex)
		{
			ErrorReporter.j(string.Format("c062d6100caf4f30a837685bc2a55613", this.DisplayName, ex));
			kt.bp_.a(ex);
		}
		return false;
	}

	private sealed class EventTimeFilter
	{
		internal EventQuery query;

		public EventTimeFilter()
		{
		}

		internal bool IsAtReferenceTime(EventRecord record)
		{
			return record.dmt == this.query.x_;
		}

		internal bool IsNearReference(EventRecord record)
		{
			TimeSpan timeSpan = record.dmt - this.query.x_;
			timeSpan = timeSpan.Duration();
			return timeSpan.TotalMilliseconds <= 1500.0;
		}

		internal bool IsSameMinuteSecond(EventRecord record)
		{
			return record.dmt.Minute == this.query.x_.Minute && record.dmt.Second == this.query.x_.Second;
		}
	}

	[Serializable]
	private sealed class RecentEventFilter
	{
		internal static readonly RecentEventFilter Instance;

		static RecentEventFilter()
		{
			Instance = new RecentEventFilter();
		}

		public RecentEventFilter()
		{
		}

		internal bool IsWithinRecentWindow(EventRecord record)
		{
			TimeSpan timeSpan = DateTime.Now - record.dmt;
			timeSpan = timeSpan.Duration();
			return timeSpan.TotalMinutes <= 5.0;
		}
	}
}

internal partial class EventLogService : EventServiceBase
{
	private ServiceHost Host
	{
		get
		{
			return (ServiceHost)this.z_;
		}
	}

	internal EventLogService(ServiceHost host) : base(host)
	{
	}

	protected override string Name
	{
		get
		{
			return "128d914b09704a11bfd7d5671b70a70a";
		}
	}

	protected override void Start2()
	{
		this.m = new EventLogCollector(this.Host);
		this.m.a();
		this.k = new StateReporter(this.Host);
		this.l = new Uploader(lv.cb_.t.i, 5);
		lv.cb_.t.a += this.OnSettingsChanged;
		new Thread(this.Run) { IsBackground = true }.Start();
	}

	private void Run()
	{
		ErrorReporter.l(this.Name + "625e6dcfb8fa4b469c5afaca59885e64");
		try
		{
			while (true)
			{
				Thread.Sleep(1000);
				EventQuery[] queries = this.k.am_;
				for (int i = 0; i < queries.Length; i++)
				{
					EventQuery query = queries[i];
					ParsedTarget target = new ParsedTarget
					{
						czo = query.a(this.Host.t, this.Host.u)
					};
					EventRecord record;
					if (this.m.TryFindEvent(query, out record))
					{
						target.j = ((id)record).b;
						target.czr = ((id)record).c;
						this.b(this.bb, target);
					}
					else
					{
						this.l.a(target);
						Dispatcher.a<ParsedTarget>(this.l.ci_, this.ProcessTarget);
						Dispatcher.a<ParsedTarget>(this.l.ci_, this.QueueTarget);
						Dispatcher.a<ParsedTarget>(this.l.cj_, this.RequeueTarget);
					}
				}
			}
		}
		catch (Exception ex)
		{
			kt.bp_.a(ex);
		}
	}

	private void OnSettingsChanged(object sender, EventArgs e)
	{
		this.l.dsj = lv.cb_.t.i;
	}

	private void ProcessTarget(ParsedTarget target)
	{
		this.b(this.bb, target);
	}

	private void QueueTarget(ParsedTarget target)
	{
		this.l.c(target);
	}

	private void RequeueTarget(ParsedTarget target)
	{
		this.l.c(target);
	}
}

internal partial class PolicySyncService : ServiceBase
{
	internal static PolicySyncService Instance
	{
		get
		{
			return PolicySyncService.n.Value;
		}
	}

	protected override string Label
	{
		get
		{
			return "c2f63133b8a84f6e82cf48848a420ef7";
		}
	}

	protected override void Start()
	{
		this.o = new Thread(this.Run) { IsBackground = true };
		this.o.Start();
	}

	public void Restart()
	{
		if (this.o != null)
		{
			this.o.Interrupt();
			this.o = null;
		}
		if (lv.cb_.ao.l)
		{
			ck.i_.a();
			this.Start();
		}
	}

	private void Run()
	{
		try
		{
			ErrorReporter.l(this.Label + "6b33ffc1fa3445fba2d6aaf2c8cc9c4a");
			try
			{
				this.ApplyConfig(lv.cb_.ao);
			}
			catch (Exception ex)
			{
				ErrorReporter.j(string.Format("ad79209dd462481b87e54ce0adb4a445", this.Label, ex));
			}
			for (;;)
			{
				try
				{
					this.RequestSync();
				}
				catch (Exception ex2)
				{
					ErrorReporter.j(string.Format("b46c4d27c63b4a2a954239f669ed0055", this.Label, ex2));
				}
				Thread.Sleep(82800000);
			}
		}
		catch (ThreadInterruptedException)
		{
		}
	}

	private void RequestSync()
	{
		if (!lv.cb_.ao.l)
		{
			return;
		}
		SyncRequest request = new SyncRequest
		{
			h = lv.cb_.ao.f.Select(SyncMappers.Instance.GetName).ToArray<string>(),
			i = mz.b,
			j = lv.cb_.ao.j,
			m = lv.cb_.ao.k,
			o = kx.bq_,
			p = kx.br_,
			u = ch.b[lv.cb_.ao.dbt]
		};
		lx.c(new SyncArgs(request)
		{
			@as = this.OnSyncCompleted
		});
	}

	private bool ReplaceRules(SyncRule[] rules, string source, string key)
	{
		SyncRule[] current = ck.i_.c(key);
		SyncRule[] added = rules.Except(current).ToArray<SyncRule>();
		SyncRule[] removed = current.Except(rules).ToArray<SyncRule>();
		ErrorReporter.i(string.Format("3f9a1c7e52d84b0e9c6a0b7d41e2f583", rules.Length, source) + string.Format("a71e4c09d2b6453f8e1b5c3a9d0f6e24", added.Length, removed.Length));
		if (removed.Any<SyncRule>() || added.Any<SyncRule>())
		{
			ck.i_.v(key);
			ck.i_.g(rules, key);
		}
		return removed.Any<SyncRule>() || added.Any<SyncRule>();
	}

	private void ApplyConfig(SyncConfig config)
	{
		ck.i_.u();
		if (config.l && config.g.Any())
		{
			ck.i_.t(config.g);
		}
		ck.i_.m();
		if (config.l && config.h)
		{
			ck.i_.l();
		}
		ck.i_.p();
		if (config.l && config.i)
		{
			ck.i_.o();
		}
		ck.i_.s();
		if (config.l)
		{
			ck.i_.r();
		}
	}

	public void ApplyDiff(SyncConfig previous, SyncConfig current)
	{
		MissingItemFilter filter = new MissingItemFilter();
		filter.config = current;
		if (filter.config.l && previous.d == filter.config.d)
		{
			ck.i_.a();
			Dispatcher.a<SyncItem>(previous.f.Where(filter.IsNew), SyncMappers.Instance.UnregisterItem);
			this.ApplyConfig(filter.config);
			return;
		}
		ck.i_.w();
	}

	public PolicySyncService()
	{
	}

	static PolicySyncService()
	{
		PolicySyncService.n = new Lazy<PolicySyncService>(SyncMappers.Instance.CreateSync);
	}

	private void OnSyncCompleted(object sender, EventArgs e)
	{
		ApplyContext context = new ApplyContext();
		context.args = (SyncArgs)sender;
		if (context.args.cf_)
		{
			SyncRule[] extraRules = context.args.v.k.Select(SyncMappers.Instance.ToAllowRule)
				.Concat(context.args.v.l.Select(SyncMappers.Instance.ToDenyRule)
				.Concat(context.args.v.n.Select(SyncMappers.Instance.ToExcludeRule)))
				.ToArray<SyncRule>();
			bool changed = false;
			SyncItem[] items = context.args.v.g;
			for (int i = 0; i < items.Length; i++)
			{
				SyncItem item = items[i];
				SyncRule[] rules = item.dut.Select(SyncMappers.Instance.ToIncludeRule).ToArray<SyncRule>();
				if (Dispatcher.c(rules))
				{
					rules = item.dus.Select(SyncMappers.Instance.ParseRule).ToArray<SyncRule>();
				}
				if (extraRules.Any<SyncRule>())
				{
					rules = no.a(rules, extraRules);
				}
				if (rules.Any<SyncRule>())
				{
					changed |= this.ReplaceRules(rules, item.dur, item.i);
				}
			}
			if (changed)
			{
				al.m();
			}
			Dispatcher.a<SyncItem>(context.args.v.g, SyncMappers.Instance.ClearRuleList);
			Dispatcher.a<SyncItem>(context.args.v.g, SyncMappers.Instance.ClearItemList);
			if (context.args.v.g.Length != 0)
			{
				lv.cb_.d(new lv.cud(context.ClearFileList));
			}
		}
		ck.i_.d();
		ErrorReporter.i(string.Format("8f04cf6a4cc245df8acaea5515b5bc60", ck.i_.l_));
	}

	private sealed class ApplyContext
	{
		internal SyncArgs args;

		public ApplyContext()
		{
		}

		internal void ClearFileList(SyncConfig config)
		{
			config.f = this.args.v.g;
		}
	}

	[Serializable]
	private sealed class SyncMappers
	{
		internal static readonly SyncMappers Instance;

		static SyncMappers()
		{
			Instance = new SyncMappers();
		}

		public SyncMappers()
		{
		}

		internal string GetName(SyncItem item)
		{
			return item.duq;
		}

		internal SyncRule ToAllowRule(RuleSource source)
		{
			return new SyncRule(source);
		}

		internal SyncRule ToDenyRule(RuleSource source)
		{
			return new SyncRule(source);
		}

		internal SyncRule ToExcludeRule(RuleSource source)
		{
			return new SyncRule(source);
		}

		internal SyncRule ToIncludeRule(RuleSource source)
		{
			return new SyncRule(source);
		}

		internal SyncRule ParseRule(string text)
		{
			return SyncRule.i(text);
		}

		internal void ClearRuleList(SyncItem item)
		{
			item.dus = null;
		}

		internal void ClearItemList(SyncItem item)
		{
			item.dut = null;
		}

		internal void UnregisterItem(SyncItem item)
		{
			ck.i_.v(item.i);
		}

		internal PolicySyncService CreateSync()
		{
			return new PolicySyncService();
		}
	}

	private sealed class MissingItemFilter
	{
		internal SyncConfig config;

		public MissingItemFilter()
		{
		}

		internal bool IsNew(SyncItem item)
		{
			SameNameFilter filter = new SameNameFilter();
			filter.item = item;
			return !this.config.f.Any(filter.SameName);
		}
	}

	private sealed class SameNameFilter
	{
		internal SyncItem item;

		public SameNameFilter()
		{
		}

		internal bool SameName(SyncItem other)
		{
			return this.item.duq == other.duq;
		}
	}
}
