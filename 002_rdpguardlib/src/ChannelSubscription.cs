/*
 * Watches one extra event log channel and turns its records into alerts. Activate starts a
 * LogChannel only when that log exists. OnRecordWritten classifies each record with
 * RecordClassifier, raising Removed when the secondary pattern matched and Updated when the
 * primary one did. Errors while handling a record are logged and reported, not rethrown.
 */
using System;
using System.Diagnostics.Eventing.Reader;

internal sealed class ChannelSubscription : ActiveMonitorBase
{
    #region Constructor

    internal ChannelSubscription(EmptyState a)
        : base(a)
    {
    }

    #endregion
    #region Props

    protected override string DisplayName => StringTable.bj(6086);

    #endregion
    #region Methods

    protected override void Activate()
    {
        // When the log is absent, only a message is written and no channel is started, so this
        // monitor stays idle.
        if (!LogChannel.IsLogAvailable)
        {
            Logger.i(DisplayName + StringTable.bj(6117));

            return;
        }

        new LogChannel
        {
            RecordWritten = OnRecordWritten
        }.Start2();
    }

    private void OnRecordWritten(object sender, EventRecordWrittenEventArgs e)
    {
        try
        {
            RecordClassifier eventLog = new RecordClassifier(e.EventRecord);

            if (eventLog.Channel)
            {
                RaiseOne(Removed, new Alert
                {
                    ala = eventLog.Level,
                    j = eventLog.Provider
                });
            }

            // The two checks are independent, so a record matching both patterns raises two
            // alerts. Both carry the secondary match's user and address, because the classifier
            // overwrote the primary values.
            if (eventLog.HasPrimary)
            {
                RaiseOne(Updated, new Alert
                {
                    ala = eventLog.Level,
                    j = eventLog.Provider
                });
            }
        }
        catch (Exception ex)
        {
            Logger.j(string.Format(StringTable.bj(5172), DisplayName, ex));
            Diagnostics2.cd_.a(ex, null);
        }
    }

    #endregion
}
