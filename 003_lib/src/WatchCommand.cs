/*
 * Prints EventHub log entries until a CompletionGate wait ends. Execute stores the optional
 * timeout from args[2] and a started stopwatch in an ExitHandlers object. It then hooks that
 * object's handlers to LogReceived, process exit and Ctrl+C, and starts a one-second timer. Every
 * handler works through Gate.RunGuarded, and only Ctrl+C or the timer can pass true.
 */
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
        BaseCommand.ParseOptionalInt(a, 2, 0);
        return true;
    }

    /// <summary>
    /// Prints the log entries the service sends until Ctrl+C, the optional number of seconds in
    /// args[2], or the loss of the connection.
    /// </summary>
    public override void Execute(string[] a) {
        ExitHandlers handlers = new ExitHandlers {
            TimeoutSeconds = BaseCommand.ParseOptionalInt(a, 2, 0),
            Timer = Stopwatch.StartNew()
        };
        // This pause runs before any handler is attached, so entries raised during it are not
        // printed.
        Delay.Pause(10000);
        using (handlers.Gate = new CompletionGate(null)) {
            EventHandler<LogEventArgs> onLog = handlers.OnSessionChanged;
            EventHandler onExit = handlers.OnProcessExit;
            ConsoleCancelEventHandler onCancel = handlers.OnCancelKeyPress;
            EventHub.LogReceived += onLog;
            AppDomain.CurrentDomain.ProcessExit += onExit;
            Console.CancelKeyPress += onCancel;
            try {
                // The timer first fires after one second and then every second, and it is disposed
                // before the finally block unsubscribes.
                using (new System.Threading.Timer(handlers.OnTimerElapsed, null, 1000, 1000))
                    handlers.Gate.Wait(System.Threading.Timeout.Infinite);
            } finally {
                EventHub.LogReceived -= onLog;
                AppDomain.CurrentDomain.ProcessExit -= onExit;
                Console.CancelKeyPress -= onCancel;
            }
        }
    }

    private sealed class ExitHandlers {
        internal CompletionGate Gate;
        /// <summary>
        /// Zero or less disables the timeout, because OnTimerElapsed tests TimeoutSeconds &gt; 0
        /// first.
        /// </summary>
        internal int TimeoutSeconds;
        internal Stopwatch Timer;

        internal void OnSessionChanged(object a, LogEventArgs b) {
            WatchResultPrinter printer = new WatchResultPrinter();
            printer.Args = b;
            this.Gate.RunGuarded(printer.PrintResult, false);
        }

        internal void OnProcessExit(object a, EventArgs b) => this.Gate.RunGuarded(EventHub.Close, false);

        internal void OnCancelKeyPress(object a, ConsoleCancelEventArgs b) {
            // Cancel stops Ctrl+C from ending the process, so the finally block can still
            // unsubscribe.
            b.Cancel = true;
            this.Gate.RunGuarded(() => {}, true);
        }

        /// <summary>
        /// Each tick throws inside RunGuarded when the connection is lost. For example, with
        /// TimeoutSeconds 30, ticks before 30 seconds pass false, and the first tick at or after 30
        /// seconds passes true.
        /// </summary>
        internal void OnTimerElapsed(object a) => this.Gate.RunGuarded(() => {
            if (!EventHub.IsConnected)
                throw new InvalidOperationException(ResourceStrings.Lookup(21983));
        }, this.TimeoutSeconds > 0 && this.Timer.Elapsed.TotalSeconds >= this.TimeoutSeconds);
    }

    private sealed class WatchResultPrinter {
        internal LogEventArgs Args;

        internal void PrintResult() => Console.Write(BaseCommand.JoinLastResults(this.Args.Entries, int.MaxValue));
    }
}
