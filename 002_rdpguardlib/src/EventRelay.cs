/// <summary>
/// Forwards eight events from a LogSource to its own dispatch. Each handler passes its arguments to
/// EventDispatcher.d with a different member of this class. Subscribe attaches all eight handlers
/// and only then calls a() on the source. The source is fetched through PollerBase.a on every
/// Source access.
/// </summary>
internal sealed class EventRelay : SubscriberBase
{
    internal EventRelay(SubscriberOptions options) : base(options)
    {
    }

    private LogSource Source
    {
        get
        {
            return (LogSource)PollerBase.a(typeof(LogSource), this.ah_);
        }
    }

    protected override string ComponentName => ResourceStrings.bj(15571);

    protected override void Subscribe()
    {
        // Each Source access calls PollerBase.a again, so this method asks for the source nine
        // times.
        this.Source.axq += this.OnSourceEvent1;
        this.Source.v += this.OnSourceEvent2;
        this.Source.axt += this.OnSourceEvent3;
        this.Source.axu += this.OnSourceEvent4;
        this.Source.bi += this.OnSourceEvent5;
        this.Source.axv += this.OnSourceEvent6;
        this.Source.bj += this.OnSourceEvent7;
        this.Source.bk += this.OnSourceEvent8;
        // Called after all handlers are attached, so anything raised by a() reaches these
        // handlers.
        this.Source.a();
    }

    private void OnSourceEvent1(object sender, SourceEventArgs args)
    {
        ((EventDispatcher)this).d(this.bo, args);
    }

    private void OnSourceEvent2(object sender, SourceEventArgs args)
    {
        ((EventDispatcher)this).d(this.v, args);
    }

    private void OnSourceEvent3(object sender, SourceEventArgs args)
    {
        ((EventDispatcher)this).d(base.h, args);
    }

    private void OnSourceEvent4(object sender, SourceEventArgs args)
    {
        ((EventDispatcher)this).d(base.e, args);
    }

    private void OnSourceEvent5(object sender, SourceEventArgs args)
    {
        ((EventDispatcher)this).d(this.bi, args);
    }

    private void OnSourceEvent6(object sender, SourceEventArgs args)
    {
        ((EventDispatcher)this).d(base.d, args);
    }

    private void OnSourceEvent7(object sender, SourceEventArgs args)
    {
        ((EventDispatcher)this).d(this.bj, args);
    }

    private void OnSourceEvent8(object sender, SourceEventArgs args)
    {
        ((EventDispatcher)this).d(this.bk, args);
    }
}
