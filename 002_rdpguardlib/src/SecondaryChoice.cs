using _ = StringTable;

internal sealed class SecondaryChoice : EventLogMonitor3 {

    /// <summary>
    /// Watches only event number 4652.
    /// </summary>
    public SecondaryChoice() : base(_.Get(26813), new[] {
        4652,
    }){}

    protected override string DisplayName => _.Get(26779);
}
