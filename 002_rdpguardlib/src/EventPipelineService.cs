/*
 * Runs a background polling loop that pairs each source from the reader with a buffered event
 * record. Once a second it takes the reader's source array and builds a ConfigEntry for each
 * source. If the buffer yields a matching record, its fields are copied into the entry and the
 * entry is dispatched at once. Otherwise the entry goes to the processor, whose db_ entries are
 * dispatched and released and whose dc_ entries are only released.
 */
using System;
using System.Threading;

internal sealed class EventPipelineService : EventDispatcher
{
	private jj reader;
	private om processor;
	private EventRecordBuffer cache;

	private dw Owner
	{
		get
		{
			return (dw)base.ah_;
		}
	}

	internal EventPipelineService(dw owner) : base(owner)
	{
	}

	protected override string LogPrefix
	{
		get
		{
			return ResourceStrings.bj(26463);
		}
	}

	protected override void StartWorkers()
	{
		this.cache = new EventRecordBuffer(this.Owner);
		new Thread(new ThreadStart(this.ProcessLoop))
		{
			IsBackground = true
		}.Start();
		nz.cr_.x.a += new System.EventHandler(this.OnSettingsChanged);
		// Built from the same setting that OnSettingsChanged later copies into bnx, so changes to
		// that setting reach the processor.
		this.processor = new om(nz.cr_.x.i, 5);
		this.reader = new jj(this.Owner);
		this.cache.a();
	}

	private void ProcessLoop()
	{
		ia[] sources = null;
		int index = 0;
		ia source = null;
		ConfigEntry entry = null;
		EventItem match = null;
		Log.m(this.LogPrefix + ResourceStrings.bj(26436));
		try
		{
			while (true)
			{
				// The loop has no exit condition: any exception ends the thread after it is
				// reported.
				Thread.Sleep(1000);
				sources = this.reader.au_;
				for (index = 0; index < sources.Length; index++)
				{
					source = sources[index];
					entry = new ConfigEntry();
					entry.ajf = source.a(this.Owner.v, this.Owner.w);
					if (this.cache.TryRemoveMatch(source, out match))
					{
						entry.j = ((QueuedEventInfo)match).b;
						entry.aji = match.c;
						this.b(this.bo, entry);
					}
					else
					{
						this.processor.a(entry);
						pm.a(this.processor.db_, new Action<ConfigEntry>(this.DispatchEntry));
						pm.a(this.processor.db_, new Action<ConfigEntry>(this.ReleaseEntry));
						pm.a(this.processor.dc_, new Action<ConfigEntry>(this.ReleaseExpiredEntry));
					}
				}
			}
		}
		catch (System.Exception ex)
		{
			ErrorReporter.bz_.a(ex, null);
		}
	}

	private void OnSettingsChanged(object sender, System.EventArgs e)
	{
		this.processor.bnx = nz.cr_.x.i;
	}

	private void DispatchEntry(ConfigEntry entry)
	{
		this.b(this.bo, entry);
	}

	private void ReleaseEntry(ConfigEntry entry)
	{
		this.processor.c(entry);
	}

	private void ReleaseExpiredEntry(ConfigEntry entry)
	{
		this.processor.c(entry);
	}
}
