internal sealed class GenericEventMonitor : EventLogMonitor3
{
    protected override string DisplayName => StringTable.bj(8920);

    /// <summary>
    /// The log name is fixed here; only the event IDs vary per instance.
    /// </summary>
    public GenericEventMonitor(int[] eventIds) : base(StringTable.bj(12164), eventIds)
    {
    }
}
