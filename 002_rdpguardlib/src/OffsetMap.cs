/*
 * Attaches a view to four events of a PageStore obtained through the host and relays each event's
 * arguments through the ComponentDispatcher to one of three targets. Two of the events share a
 * target. After subscribing, the store's a method is called. A static lookup also maps a fixed set
 * of integer codes to other integers.
 */
using System;

internal sealed class OffsetMap : ViewBase {

    internal OffsetMap(ConnectionHost host) : base(host) {
    }

    /// <summary>
    /// The store is looked up again on every access rather than cached, and the cast throws if the
    /// lookup returns some other type.
    /// </summary>
    private PageStore Store {
        get {
            return (PageStore)MonitorBase.a(typeof(PageStore), this.ah);
        }
    }

    protected override string DisplayName {
        get {
            return StringResolver.bj(26829);
        }
    }

    /// <summary>
    /// The handlers are attached before Store.a() runs, so any of these events raised during that
    /// call is already relayed.
    /// </summary>
    protected override void BindEvents() {
        Store.asw += new EventHandler<ComponentEventArgs>(this.OnStoreAsw);
        Store.w += new EventHandler<ComponentEventArgs>(this.OnStoreW);
        Store.v += new EventHandler<ComponentEventArgs>(this.OnStoreV);
        Store.h += new EventHandler<ComponentEventArgs>(this.OnStoreH);
        Store.a();
    }

    /// <summary>
    /// Forwards to the same target as OnStoreW, so both events end up in one place.
    /// </summary>
    private void OnStoreAsw(object sender, ComponentEventArgs e) {
        ((ComponentDispatcher)this).d(this.bo, e);
    }

    private void OnStoreW(object sender, ComponentEventArgs e) {
        ((ComponentDispatcher)this).d(this.bo, e);
    }

    private void OnStoreV(object sender, ComponentEventArgs e) {
        ((ComponentDispatcher)this).d(this.v, e);
    }

    private void OnStoreH(object sender, ComponentEventArgs e) {
        ((ComponentDispatcher)this).d(this.h, e);
    }

    /// <summary>
    /// Codes not listed, such as 101 or 103, return -1. Code 96 also returns -1, so a caller cannot
    /// tell it apart from an unknown code. For example, SelectCode(110) returns 47.
    /// </summary>
    internal static int SelectCode(int code) {
        switch (code) {
            case 95:
                return 63;
            case 96:
                return -1;
            case 97:
                return -7;
            case 98:
                return 57;
            case 99:
                return 54;
            case 100:
                return -61;
            case 102:
                return 4;
            case 104:
                return 7;
            case 107:
                return 6;
            case 110:
                return 47;
            case 111:
                return 11;
            case 112:
                return 26;
            case 116:
                return 29;
            default:
                return -1;
        }
    }
}
