#nullable disable
using System;
using System.Diagnostics;

internal sealed class WatchCommand : BaseCommand {
    public override string Name => ResourceStrings.Lookup(21707);

    public override ushort ArgumentCount => 2;

    protected override string Description => ResourceStrings.Lookup(21784);

    protected override HelpOption[] Options => new HelpOption[1]{ new HelpOption(ResourceStrings.Lookup(21886), ResourceStrings.Lookup(21878)) {
      Required = false,
      Note = ResourceStrings.Lookup(21951)
    } };

    public override bool HasEnoughArguments(string[] a) {
        if (!base.HasEnoughArguments(a))
            return false;
        // The default of 0 means watching has no time limit.
        BaseCommand.ParseOptionalInt(a, 2, 0);
        return true;
    }

    private sealed class ExitHandlers {
        internal CompletionGate Gate;
        internal int TimeoutSeconds;
        internal Stopwatch Timer;

        internal void OnSessionChanged(object a, LogEventArgs b) {
            // Each event gets its own printer, so concurrent events never share arguments.
            WatchResultPrinter printer = new WatchResultPrinter();
            printer.Args = b;
            // Passing false prints without ending the watch.
            this.Gate.RunGuarded(printer.PrintResult, false);
        }

        internal void OnProcessExit(object a, EventArgs b) => this.Gate.RunGuarded(EventHub.n, false);

        internal void OnCancelKeyPress(object a, ConsoleCancelEventArgs b) {
            // Cancelling keeps the process alive so the gate can finish the watch itself.
            b.Cancel = true;
            this.Gate.RunGuarded(() => {}, true);
        }

        internal void OnTimerElapsed(object a) => this.Gate.RunGuarded(() => {
            if (!EventHub.bm)
                throw new InvalidOperationException(ResourceStrings.Lookup(21983));
        }, this.TimeoutSeconds > 0 && this.Timer.Elapsed.TotalSeconds >= this.TimeoutSeconds);
    }

    private sealed class WatchResultPrinter {
        internal LogEventArgs Args;

        internal void PrintResult() => Console.Write(BaseCommand.JoinLastResults(this.Args.Entries, int.MaxValue));
    }
}
