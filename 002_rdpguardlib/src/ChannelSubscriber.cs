/// <summary>
/// Relays eight events of a SignatureScanner worker, found through the host, as this class's own
/// events. Activate subscribes one handler to each scanner event and then calls the scanner's a().
/// Each handler passes its PayloadEnvelope unchanged to Dispatch with the matching event, so
/// subscribers get the scanner's payloads as they arrive.
/// </summary>
sealed class ChannelSubscriber : SipSessionBase
{
    internal ChannelSubscriber(TrackerSettings settings) : base(settings)
    {
    }

    void OnUpdated(object sender, PayloadEnvelope e)
    {
        this.Dispatch(this.Updated, e);
    }

    void OnStarted(object sender, PayloadEnvelope e)
    {
        this.Dispatch(this.Started, e);
    }

    void OnStopped(object sender, PayloadEnvelope e)
    {
        this.Dispatch(this.Stopped, e);
    }

    void OnMessageSent(object sender, PayloadEnvelope e)
    {
        this.Dispatch(this.MessageSent, e);
    }

    void OnRinging(object sender, PayloadEnvelope e)
    {
        this.Dispatch(this.Ringing, e);
    }

    void OnMessageReceived(object sender, PayloadEnvelope e)
    {
        this.Dispatch(this.MessageReceived, e);
    }

    void OnAnswered(object sender, PayloadEnvelope e)
    {
        this.Dispatch(this.Answered, e);
    }

    void OnHangup(object sender, PayloadEnvelope e)
    {
        this.Dispatch(this.Hangup, e);
    }

    private SignatureScanner Scanner
    {
        // The scanner is looked up through WorkerBase.a on every access, not cached in a field.
        get { return (SignatureScanner)WorkerBase.a(typeof(SignatureScanner), base.Host); }
    }

    protected override string DisplayName
    {
        get { return StringTable.bj(3951); }
    }

    protected override void Activate()
    {
        this.Scanner.bbn += this.OnUpdated;
        this.Scanner.w += this.OnStarted;
        this.Scanner.bbq += this.OnStopped;
        this.Scanner.bbr += this.OnMessageSent;
        this.Scanner.bj += this.OnRinging;
        this.Scanner.bbs += this.OnMessageReceived;
        this.Scanner.bk += this.OnAnswered;
        this.Scanner.bl += this.OnHangup;

        // Handlers are attached before a() is called, so events it raises at once are still
        // relayed.
        this.Scanner.a();
    }
}
