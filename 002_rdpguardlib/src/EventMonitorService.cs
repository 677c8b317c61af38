/*
 * Polls alarm requests once a second on a background thread and turns each into a BanRecord. If
 * the collector holds a matching event record, its details are copied in and the record is raised
 * at once. Otherwise the record goes through the ban list. Start2 builds the collector, watcher
 * and list before starting the thread, because Run uses all three. A settings handler keeps the
 * list's value current, and any exception ends the loop after being reported.
 */
using System;
using System.Threading;

internal sealed class EventMonitorService : ComponentDispatcher
{
	private EventWatcher watcher;

	private BanList dispatcher;

	private EventRecordCollector recordCollector;

	private ServiceContext Context => (ServiceContext)base.ah_;

	protected override string Label => StringResolver.bj(13802);

	internal EventMonitorService(ServiceContext context) : base(context)
	{
	}

	protected override void Start2()
	{
		recordCollector = new EventRecordCollector(Context);
		recordCollector.a();
		watcher = new EventWatcher(Context);
		dispatcher = new BanList(AppContext.cr_.x.i, 5);
		AppContext.cr_.x.a += OnSettingsChanged;
		// A background thread does not keep the process alive at shutdown.
		new Thread(Run)
		{
			IsBackground = true
		}.Start();
	}

	private void Run()
	{
		Logger.m(Label + StringResolver.bj(13768));
		try
		{
			while (true)
			{
				// The loop has no exit of its own, so an exception is the only way out, and
				// monitoring then stops for good.
				Thread.Sleep(1000);
				AlarmRequest[] requests = watcher.au_;
				for (int i = 0; i < requests.Length; i++)
				{
					AlarmRequest request = requests[i];
					BanRecord banRecord = new BanRecord
					{
						ajg = request.a(Context.v, Context.w)
					};
					// When a request is matched to an event, continue skips the ban list entirely.
					if (recordCollector.TryTakeRecord(request, out var entry))
					{
						banRecord.j = ((EventProperties)entry).b;
						banRecord.ajj = entry.c;
						this.b(this.bo, banRecord);
						continue;
					}
					dispatcher.a(banRecord);
					ArrayUtil.a(dispatcher.dc_, delegate(BanRecord added)
					{
						this.b(this.bo, added);
					});
					// The same dc_ entries are raised first and then passed to c, so this order is
					// kept.
					ArrayUtil.a(dispatcher.dc_, delegate(BanRecord added)
					{
						dispatcher.c(added);
					});
					ArrayUtil.a(dispatcher.dd_, delegate(BanRecord expired)
					{
						dispatcher.c(expired);
					});
				}
			}
		}
		catch (Exception ex)
		{
			ErrorReporter.bz_.a(ex);
		}
	}

	private void OnSettingsChanged(object sender, EventArgs e)
	{
		dispatcher.bny = AppContext.cr_.x.i;
	}
}
