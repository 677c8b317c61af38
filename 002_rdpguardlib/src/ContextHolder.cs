/// <summary>
/// Wraps a SipTransport as an EventedTransport whose Connection is a CaptureTask over that same
/// transport, with its Name read from StringTable.
/// </summary>
internal sealed class ContextHolder : EventedTransport {
    readonly CaptureTask captureTask;
    protected override Provider Connection {
        get {
            return captureTask;
        }
    }
    protected override string Name {
        get {
            return StringTable.Get(494);
        }
    }
    internal ContextHolder(SipTransport transport) : base(transport) {
        // Built once per instance, so every Connection read returns this same CaptureTask.
        captureTask = new CaptureTask(transport, true);
    }
}
