/// <summary>
/// Subscribes to a PageSource's ako, akp, e and h events and re-raises each through
/// EventDispatcher.d, pairing it with its own field and passing the original args on.
/// </summary>
internal sealed class PageEventForwarder : SubscriberBase
{
	internal PageEventForwarder(SubscriberOptions options) : base(options)
	{
	}

	private PageSource Source
	{
		get
		{
			// Resolved again on every access, so AttachHandlers looks it up once per line.
			return (PageSource)PollerBase.a(typeof(PageSource), base.ah_);
		}
	}

	protected override string LookupName
	{
		get
		{
			return ResourceStrings.bj(13032);
		}
	}

	protected override void AttachHandlers()
	{
		this.Source.ako += this.HandleAko;
		this.Source.akp += this.HandleAkp;
		this.Source.e += this.HandleE;
		this.Source.a();
		// h is attached only after a() returns, so any h raised during that call is not forwarded.
		this.Source.h += this.HandleH;
	}

	private void HandleAko(object sender, SourceEventArgs args)
	{
		((EventDispatcher)this).d(this.bo, args);
	}

	private void HandleAkp(object sender, SourceEventArgs args)
	{
		((EventDispatcher)this).d(base.d, args);
	}

	private void HandleE(object sender, SourceEventArgs args)
	{
		((EventDispatcher)this).d(this.e, args);
	}

	private void HandleH(object sender, SourceEventArgs args)
	{
		((EventDispatcher)this).d(this.h, args);
	}
}
