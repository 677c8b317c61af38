using System;

/// <summary>
/// Relays each reader event to one of this component's own events. The args are passed on
/// unchanged.
/// </summary>
internal class TypeSignatureBinder : SubscriberBase
{
	private TypeSignatureReader Reader
	{
		get
		{
			// The reader is looked up by type through the host on every access, not stored.
			return (TypeSignatureReader)ParserBase.a(typeof(TypeSignatureReader), base.aa_);
		}
	}

	protected override string Kind
	{
		get
		{
			return qg.a(4175);
		}
	}

	internal TypeSignatureBinder(ComponentHost host)
		: base(host)
	{
	}

	protected override void Subscribe()
	{
		// Every handler is attached before the final call, so events raised after it reach a
		// handler.
		Reader.dij += new EventHandler<ParseEventArgs>(this.HandleFirst);
		Reader.l += new EventHandler<ParseEventArgs>(this.HandleSecond);
		Reader.dim += new EventHandler<ParseEventArgs>(this.HandleThird);
		Reader.din += new EventHandler<ParseEventArgs>(this.HandleFourth);
		Reader.ap += new EventHandler<ParseEventArgs>(this.HandleFifth);
		Reader.dio += new EventHandler<ParseEventArgs>(this.HandleSixth);
		Reader.aq += new EventHandler<ParseEventArgs>(this.HandleSeventh);
		Reader.ar += new EventHandler<ParseEventArgs>(this.HandleEighth);
		Reader.a();
	}

	private void HandleFirst(object sender, ParseEventArgs args)
	{
		base.e(this.av, args);
	}

	private void HandleSecond(object sender, ParseEventArgs args)
	{
		base.e(this.l, args);
	}

	private void HandleThird(object sender, ParseEventArgs args)
	{
		base.e(base.f, args);
	}

	private void HandleFourth(object sender, ParseEventArgs args)
	{
		base.e(dkh, args);
	}

	private void HandleFifth(object sender, ParseEventArgs args)
	{
		base.e(this.ap, args);
	}

	private void HandleSixth(object sender, ParseEventArgs args)
	{
		base.e(dkg, args);
	}

	private void HandleSeventh(object sender, ParseEventArgs args)
	{
		base.e(this.aq, args);
	}

	private void HandleEighth(object sender, ParseEventArgs args)
	{
		base.e(this.ar, args);
	}
}
