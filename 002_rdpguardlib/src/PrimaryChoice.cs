using _ = StringTable;

internal sealed class PrimaryChoice : EventLogMonitor3 {

    /// <summary>
    /// Watches only event number 20271.
    /// </summary>
    public PrimaryChoice() : base(_.Get(20895), new[] {
        20271,
    }){}

    protected override string DisplayName => _.Get(20834);
}
