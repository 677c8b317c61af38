using System;
using System.Diagnostics.Eventing.Reader;

internal sealed class WarningEventMonitor : ActiveMonitorBase
{
    protected override string DisplayName => StringTable.bj(9319);

    internal WarningEventMonitor() : base(null)
    {
    }

    protected override void Activate()
    {
        // The monitor is not kept in a field, so nothing here can stop or dispose it; the Start2
        // call comes after the initializer sets RecordWritten.
        new GenericEventMonitor(new int[] { 521 })
        {
            RecordWritten = OnRecordWritten
        }.Start2();
    }

    private void OnRecordWritten(object sender, EventRecordWrittenEventArgs e)
    {
        try
        {
            int num1;
            if (!this.TryCreateAlert(e.EventRecord, out Alert alert))
            {
                num1 = 1;
            }
            else
                num1 = 0;
            if (num1 != 0)
                return;
            this.RaiseOne(this.Updated, alert);
        }
        catch (Exception ex)
        {
            Logger.j(string.Format(StringTable.bj(9349), (object)this.DisplayName, (object)ex));
            Diagnostics2.cd_.a(ex, null);
        }
    }

    private bool TryCreateAlert(EventRecord record, out Alert alert)
    {
      alert = (Alert) null;
      // Only records whose level value is 3 go on; any other level returns false with alert left
      // null.
      if (3 != (int) record.Level.Value)
        return false;
      int num;
      // Records from any provider other than the one named here are ignored.
      if (!(record.ProviderName != StringTable.bj(9460)))
        num = 1;
      else
        num = 0;
      if (num == 0)
        return false;
      RecordBase gcVar = new RecordBase(record);
      alert = gcVar.Details;
      // The RecordBase parse decides success, and its alert is passed out even when success is false.
      return gcVar.IsEnabled;
    }
}
