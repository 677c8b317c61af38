/*
 * Configures the base monitor with a looked-up name and four event IDs.
 */
using System;

internal sealed class EventLogTask : EventLogMonitor3
{
	public EventLogTask() : base(StringTable.Get(51251), new Int32[] { 131, 102, 103, 140 })
	{
	}

	protected override String DisplayName
	{
		get
		{
			return StringTable.Get(51225);
		}
	}
}
