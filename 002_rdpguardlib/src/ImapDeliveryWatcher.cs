/*
 * Polls an ImapFileListSource once a second and handles each returned item on its own. An item
 * whose e equals a fixed string is registered through a(k, f), and an item whose j equals cw.i
 * yields a ParsedReference passed to c with am. A failing item is logged and skipped, while an
 * exception from cfe.a() itself ends Run.
 */
using System;
using System.Linq;
using System.Threading;
using rdpguard_lib;

class ImapDeliveryWatcher : WatcherBase
{
    protected override string Title => mc.a(4483);

    protected override string Description => string.Concat(this.Title, mc.a(4534), cfe.f, mc.a(4523));

    internal ImapDeliveryWatcher(ParserContext context) : base(context)
    {
        cfe = new ImapFileListSource(context.ba);
    }

    protected override void Run()
    {
        for (; ; )
        {
            Thread.Sleep(1000);

            ImapItem[] items = cfe.a();
            for (int i = 0; i < items.Length; i++)
            {
                ImapItem item = items[i];
                try
                {
                    // The failure check and the reference check are independent, so one item can
                    // do both.
                    if ((this.IsFailure(item)))
                    {
                        RegisterFailure(item);
                    }
                    ParsedReference reference;
                    if ((this.TryGetReference(item, out reference)))
                    {
                        this.c(am, reference);
                    }

                }
                catch (Exception ex)
                {
                    ko.j(string.Format(mc.a(4521), this.Title, ex, item));
                }
            }
        }
    }

    private bool IsFailure(ImapItem item) => (mc.a(4568) == item.e);

    private void RegisterFailure(ImapItem item)
    {
        a(item.k, item.f);
    }

    private bool TryGetReference(ImapItem item, out ParsedReference reference)
    {
        reference = null;
        if ((cw.i != item.j))
        {
            return false;
        }

        reference = new ParsedReference { ccd = item.i, h = this.b(item.k) };
        return true;
    }
}
