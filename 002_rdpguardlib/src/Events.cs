/*
 * Picks a concrete event provider from a ProviderState and relays worker events into the shared
 * Updated event. Create first branches on Mode, then on Kind for windows or on Kind5 for linux.
 * Combinations it does not map throw NotImplementedException. Each relay class gets a worker for
 * its own type through WorkerBase.Create with the base Host. Activate subscribes to one worker
 * event and then calls a(), and the handler passes each PayloadEnvelope to Dispatch.
 */
using System;

internal abstract class ProviderFactory : ActiveMonitorBase
{
    internal ProviderFactory(ProviderState state) : base(state)
    {
    }

    /// <summary>
    /// Two-level choice: for example, Mode linux with Kind5 Third returns EventRelayProviderThree,
    /// and Mode windows with Kind Positive returns FilteredProviderTwo.
    /// </summary>
    internal static ProviderFactory Create(ProviderState state)
    {
        switch (state.Mode)
        {
            case ModeKind.windows: return winfire(state);
            case ModeKind.linux  : return lnxfire(state);
        }

        // Reached for any Mode other than windows or linux.
        throw new NotImplementedException("unsupported platform " + state.Mode);
    }

    /// <summary>
    /// The windows branch reads Kind, not Kind5; only the Neutral and Positive values are mapped.
    /// </summary>
    private static ProviderFactory winfire(ProviderState state)
    {
        switch (state.Kind)
        {
            case Tristate.Neutral : return new FilteredProviderOne(state);
            case Tristate.Positive: return new FilteredProviderTwo(state);
        }

        throw new NotImplementedException("no implementation for null method: " + state.Kind);
    }

    /// <summary>
    /// The linux branch reads Kind5 and maps seven LayoutMode values, each to its own relay class.
    /// </summary>
    private static ProviderFactory lnxfire(ProviderState state)
    {
        switch (state.Kind5)
        {
            case LayoutMode.First2 : return new EventRelayProviderOne  (state);
            case LayoutMode.Second : return new EventRelayProviderTwo  (state);
            case LayoutMode.Third  : return new EventRelayProviderThree(state);
            case LayoutMode.Fourth : return new EventRelayProviderFour (state);
            case LayoutMode.Fifth  : return new EventRelayProviderFive (state);
            case LayoutMode.Sixth  : return new EventRelayProviderSix  (state);
            case LayoutMode.Seventh: return new EventRelayProviderSeven(state);
        }

        throw new NotImplementedException("no implementation for null method: " + state.Kind5);
    }
}

internal sealed class EventRelayProviderOne : ProviderFactory
{
    /// <summary>
    /// Each read of Worker calls WorkerBase.Create again. Activate reads it twice, so subscribing
    /// and starting reach the same worker only if Create returns one shared instance for the type
    /// and Host.
    /// </summary>
    private ScanWorker Worker => (ScanWorker)WorkerBase.Create(typeof(ScanWorker), Host);

    internal EventRelayProviderOne(ProviderState state) : base(state)
    {
    }

    protected override string DisplayName => "WFP Collector";

    /// <summary>
    /// The handler is attached before a() so that events raised as soon as the worker starts are
    /// already forwarded.
    /// </summary>
    protected override void Activate() { Worker.bcw += OnUpdated;  Worker.a(); }
    /// <summary>
    /// The worker's sender is dropped; only the envelope is passed on through Dispatch to Updated.
    /// </summary>
    private void OnUpdated(object sender, PayloadEnvelope ev) { Dispatch(Updated, ev); }
}

internal sealed class EventRelayProviderTwo : ProviderFactory
{
    private SignatureScanner Worker => (SignatureScanner)WorkerBase.Create(typeof(SignatureScanner), Host);

    internal EventRelayProviderTwo(ProviderState state) : base(state)
    {
    }

    protected override string DisplayName => "WFW Collector";

    protected override void Activate() { Worker.bbo += OnUpdated;  Worker.a(); }
    private void OnUpdated(object sender, PayloadEnvelope ev) { Dispatch(Updated, ev); }
}

internal sealed class EventRelayProviderThree : ProviderFactory
{
    /// <summary>
    /// The remaining relay classes repeat this pattern and differ only in worker type, subscribed
    /// event and display name.
    /// </summary>
    internal EventRelayProviderThree(ProviderState state) : base(state) { }
    private CommandWatcher Worker => (CommandWatcher)WorkerBase.Create(typeof(CommandWatcher), Host);
    protected override string DisplayName => "SSH Collector";
    protected override void Activate() { Worker.bbg += OnUpdated; Worker.a(); }
    private void OnUpdated(object sender, PayloadEnvelope ev) { Dispatch(Updated, ev); }
}

internal sealed class EventRelayProviderFour : ProviderFactory
{
    internal EventRelayProviderFour(ProviderState state) : base(state) { }
    private EventLogMonitor2 Worker => (EventLogMonitor2)WorkerBase.Create(typeof(EventLogMonitor2), Host);
    protected override string DisplayName => "XRDP Collector";
    protected override void Activate() { Worker.awq += OnUpdated; Worker.a(); }
    private void OnUpdated(object sender, PayloadEnvelope ev) { Dispatch(Updated, ev); }
}

internal sealed class EventRelayProviderFive : ProviderFactory
{
    internal EventRelayProviderFive(ProviderState state) : base(state) { }
    private EventSourceFive Worker => (EventSourceFive)WorkerBase.Create(typeof(EventSourceFive), Host);
    protected override string DisplayName => "TELNET Collector";
    protected override void Activate() { Worker.f += OnUpdated; Worker.a(); }
    private void OnUpdated(object sender, PayloadEnvelope ev) { Dispatch(Updated, ev); }
}

internal sealed class EventRelayProviderSix : ProviderFactory
{
    internal EventRelayProviderSix(ProviderState state) : base(state) { }
    private EventSourceSix Worker => (EventSourceSix)WorkerBase.Create(typeof(EventSourceSix), Host);
    protected override string DisplayName => "VSFTPD Collector";
    /// <summary>
    /// This worker's event is named Lost, but it is handled the same way as the other workers'
    /// events.
    /// </summary>
    protected override void Activate() { Worker.Lost += OnUpdated; Worker.a(); }
    private void OnUpdated(object sender, PayloadEnvelope ev) { Dispatch(Updated, ev); }
}

internal sealed class EventRelayProviderSeven : ProviderFactory
{
    internal EventRelayProviderSeven(ProviderState state) : base(state) { }
    private LineDispatcher Worker => (LineDispatcher)WorkerBase.Create(typeof(LineDispatcher), Host);
    protected override string DisplayName => "MySql Collector";
    /// <summary>
    /// Subscribes to ErrorReceived, which also carries a PayloadEnvelope and is forwarded
    /// unchanged.
    /// </summary>
    protected override void Activate() { Worker.ErrorReceived += OnUpdated; Worker.a(); }
    private void OnUpdated(object sender, PayloadEnvelope ev) { Dispatch(Updated, ev); }
}
