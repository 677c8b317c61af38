/*
 * Relays four events from the resolved IActionSource to the IViewUpdater d method, passing each
 * event's RequestEventArgs together with a key chosen for that event; SubscribeEvents attaches all
 * four handlers and then calls a() on the source.
 */
using System;

internal sealed class ActionEventRelay : BindingBase
{
    internal ActionEventRelay(HostContext a) : base(a)
    {
    }

    private IActionSource ActionSource
    {
        get
        {
            // Resolved through ServiceLocator on every read, so SubscribeEvents performs five
            // separate lookups.
            return (IActionSource)ServiceLocator.a(typeof(IActionSource), base.ah_);
        }
    }
    protected override string ServiceKey
    {
        get
        {
            return ResourceStrings.bj(20755);
        }
    }
    protected override void SubscribeEvents()
    {
        // Handlers are attached before a() runs, so any of these events raised during that call
        // already reaches d.
        ActionSource.akc += new EventHandler<RequestEventArgs>(this.HandleAkc);
        ActionSource.akd += new EventHandler<RequestEventArgs>(this.HandleAkd);
        ActionSource.e += new EventHandler<RequestEventArgs>(this.HandleE);
        ActionSource.h += new EventHandler<RequestEventArgs>(this.HandleH);
        ActionSource.a();
    }

    private void HandleAkc(object a, RequestEventArgs b)
    {
        ((IViewUpdater)this).d(this.bo, b);
    }

    private void HandleAkd(object a, RequestEventArgs b)
    {
        ((IViewUpdater)this).d(base.ServiceKey, b);
    }

    private void HandleE(object a, RequestEventArgs b)
    {
        ((IViewUpdater)this).d(this.e, b);
    }

    private void HandleH(object a, RequestEventArgs b)
    {
        ((IViewUpdater)this).d(this.h, b);
    }
}
