/*
 * Relays four CacheService events to EventDispatcher.d, pairing each with a target field: asw and
 * w both go to bo, while v and h go to fields of the same name.
 */
using System;

internal sealed class CacheHandlerBase : SubscriberBase
{
    internal CacheHandlerBase(SubscriberOptions options) : base(options) { }

    /// <summary>
    /// The service is looked up again through PollerBase.a on every access, since no field keeps
    /// it.
    /// </summary>
    private CacheService CacheService { get { return (CacheService)PollerBase.a(typeof(CacheService), base.ah_); } }

    protected override string CacheKey { get { return ResourceStrings.bj(12836); } }

    protected override void SubscribeEvents()
    {
        CacheService.asw += new EventHandler<SourceEventArgs>(CacheService_OnAsw);
        CacheService.w += new EventHandler<SourceEventArgs>(CacheService_OnW);
        CacheService.v += new EventHandler<SourceEventArgs>(CacheService_OnV);
        CacheService.h += new EventHandler<SourceEventArgs>(CacheService_OnH);
        // This call runs only after all four handlers are attached.
        CacheService.a();
    }

    /// <summary>
    /// This handler shares the bo target with CacheService_OnW, so both events reach the same
    /// destination.
    /// </summary>
    private void CacheService_OnAsw(object sender, SourceEventArgs e)
    {
        ((EventDispatcher)this).d(this.bo, e);
    }

    private void CacheService_OnW(object sender, SourceEventArgs e)
    {
        ((EventDispatcher)this).d(this.bo, e);
    }

    private void CacheService_OnV(object sender, SourceEventArgs e)
    {
        ((EventDispatcher)this).d(this.v, e);
    }

    private void CacheService_OnH(object sender, SourceEventArgs e)
    {
        ((EventDispatcher)this).d(this.h, e);
    }
}
