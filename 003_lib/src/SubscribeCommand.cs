/*
 * Does nothing when the a(...) check returns false. Otherwise the string and flag it outputs are
 * captured by the Succeeded handler, which passes the result of a(flag, str) to
 * EventHub.SaveSecondaryList, and then RunAndWait is called.
 */
#nullable disable
internal sealed class SubscribeCommand : FilteredCommand {
    protected override bool AllowsEmptyInput => true;

    protected override CommandGroup2 CreateParser => new MonitorCommandGroup();

    public override void ExecuteSubscribe(string[] a) {
        if (!this.a(a, out string str, out bool flag))
            return;
        MonitorEventSource source = new MonitorEventSource();
        source.Succeeded = (sender, args) => EventHub.SaveSecondaryList(this.a(flag, str));
        source.RunAndWait();
    }
}
