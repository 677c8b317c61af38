using System;

internal sealed class SecurityEventMonitor : EventLogMonitor3
{
    /// <summary>
    /// Lazy builds the single instance on first access to Instance, and its base constructor starts
    /// watching then.
    /// </summary>
    private static readonly Lazy<SecurityEventMonitor> lazyInstance = new Lazy<SecurityEventMonitor>((Func<SecurityEventMonitor>) (() => new SecurityEventMonitor()));
    public static SecurityEventMonitor Instance => SecurityEventMonitor.lazyInstance.Value;

    protected override string DisplayName => StringTable.bj(8842);

    /// <summary>
    /// Watches only event IDs 4624 and 4625.
    /// </summary>
    private SecurityEventMonitor() : base(StringTable.bj(8866), new int[2]
    {
        4624,
        4625
    })
    {
    }
}
