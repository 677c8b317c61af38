/*
 * Subscribes to the shared security event monitor and turns logon records into alerts. A
 * successful logon raises Removed with the record's fields. A failed logon raises Updated with the
 * record's channel, unless the EventFilter built from the host's title matches the record's
 * fields; then the event is only logged.
 */
using System;
using System.Diagnostics.Eventing.Reader;

internal sealed class ScopedSubscription : ActiveMonitorBase
{
    #region Constructor

    public ScopedSubscription(SettingsBase settings)
        : base(settings)
    {
        // The cast requires Host to be a ServiceSettings; any other SettingsBase type throws
        // InvalidCastException here.
        filter = new EventFilter(((ServiceSettings)Host).Title);
    }

    #endregion
    #region Fields & Props

    private readonly EventFilter filter;
    protected override string DisplayName => Host.TypeName + StringTable.bj(5372);

    #endregion
    #region Methods

    protected override void Activate()
    {
        // Each call adds one more handler to the singleton's event, so activating more than once
        // would deliver every record more than once.
        SecurityEventMonitor.Instance.RecordWritten += OnRecordWritten;
    }

    private void OnRecordWritten(object sender, EventRecordWrittenEventArgs e)
    {
        try
        {
            LogonEventInfo eventLog = new LogonEventInfo(e.EventRecord);

            if (eventLog.IsSuccessfulLogon)
            {
                RaiseAddress(Removed, eventLog.Level, eventLog.Provider, string.Empty, eventLog.Fields);
            }
            else if (eventLog.IsFailedLogon)
            {
                if (filter.a(eventLog.Fields))
                {
                    Logger.i(string.Format(StringTable.bj(5357), eventLog.Level));
                }
                else
                {
                    RaiseAddress(Updated, eventLog.Level, eventLog.Provider, eventLog.Channel, null);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.j(string.Format(StringTable.bj(5456), DisplayName, ex));
        }
    }

    #endregion
}
