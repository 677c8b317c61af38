/*
 * An event log monitor bound to one named log and event ID 4. IsLogAvailable checks the global
 * session's log names, so callers can skip starting it when that log does not exist.
 */
using System.Diagnostics.Eventing.Reader;
using System.Linq;

internal sealed class LogChannel : EventLogMonitor3
{
    #region Static

    private static readonly string LogName = StringTable.bj(4204);

    public static bool IsLogAvailable => EventLogSession.GlobalSession.GetLogNames().Contains(LogName);

    #endregion
    #region Constructor

    public LogChannel()
        : base(LogName, new[] { 4 })
    {
    }

    #endregion
    #region Props

    protected override string DisplayName => StringTable.bj(4165);

    #endregion
}
