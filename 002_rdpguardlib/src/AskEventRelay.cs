/*
 * Forwards four events from the resolved IPromptSource to the IViewUpdater d method with a key per
 * event and the original RequestEventArgs, then SubscribeEvents calls a() on the source.
 */
using System;

internal sealed class AskEventRelay : BindingBase
{
    internal AskEventRelay(HostContext a) : base(a)
    {
    }

    private IPromptSource PromptSource
    {
        get
        {
            return (IPromptSource)ServiceLocator.a(typeof(IPromptSource), base.ah_);
        }
    }
    protected override string ServiceKey
    {
        get
        {
            return ResourceStrings.bj(20951);
        }
    }
    protected override void SubscribeEvents()
    {
        // All handlers are attached before a() is called, so events raised by that call are not
        // missed.
        PromptSource.ask += new EventHandler<RequestEventArgs>(this.HandleAsk);
        PromptSource.w += new EventHandler<RequestEventArgs>(this.HandleW);
        PromptSource.v += new EventHandler<RequestEventArgs>(this.HandleV);
        PromptSource.h += new EventHandler<RequestEventArgs>(this.HandleH);
        PromptSource.a();
    }

    private void HandleAsk(object a, RequestEventArgs b)
    {
        ((IViewUpdater)this).d(this.bo, b);
    }

    /// <summary>
    /// Uses the same key bo as HandleAsk, so d receives an identical key for both events.
    /// </summary>
    private void HandleW(object a, RequestEventArgs b)
    {
        ((IViewUpdater)this).d(this.bo, b);
    }

    private void HandleV(object a, RequestEventArgs b)
    {
        ((IViewUpdater)this).d(this.v, b);
    }

    private void HandleH(object a, RequestEventArgs b)
    {
        ((IViewUpdater)this).d(this.h, b);
    }
}
