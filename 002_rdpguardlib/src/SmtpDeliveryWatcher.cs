/*
 * Polls a FileListSource once a second for file names, loads each one with MailItem.a and inspects
 * its c text. A failure prefix registers the second part that kk.f returns, and text starting with
 * cw.i yields a ParsedReference for c with am. Errors are logged together with the file name so
 * that the remaining files still run.
 */
using System;
using System.Linq;
using System.Threading;
using rdpguard_lib;

class SmtpDeliveryWatcher : WatcherBase
{
    protected override string Title => mc.a(4445);

    protected override string Description => string.Concat(this.Title, mc.a(4426), cfc.f);

    internal SmtpDeliveryWatcher(ParserContext context) : base(context)
    {
        cfc = new FileListSource(context.ba);
    }

    protected override void Run()
    {
        for (; ; )
        {
            Thread.Sleep(1000);

            string[] files = cfc.c();
            for (int i = 0; i < files.Length; i++)
            {
                string s = files[i];
                try
                {
                    MailItem message = MailItem.a(s);
                    if ((this.IsFailure(message)))
                    {
                        RegisterFailure(message);
                    }
                    ParsedReference reference;
                    if ((this.TryGetReference(message, out reference)))
                    {
                        this.c(am, reference);
                    }

                }
                catch (Exception ex)
                {
                    ko.j(string.Format(mc.a(4477), this.Title, ex, s));
                }
            }
        }
    }

    private bool IsFailure(MailItem message) => (message.c.ToUpper().StartsWith(mc.a(4460)));

    private void RegisterFailure(MailItem message)
    {
        // With fewer than two parts nothing is registered.
        string[] parts = kk.f(message.c);
        if ((parts.Length > 1))
        {
            a(message.cfd, parts[1]);
        }
    }

    private bool TryGetReference(MailItem message, out ParsedReference reference)
    {
        reference = null;
        // This test is case-sensitive, unlike IsFailure, which compares against upper-cased text.
        if ((!message.c.StartsWith(cw.i)))
        {
            return false;
        }

        reference = new ParsedReference { ccd = message.b, h = b(message.cfd) };
        return true;
    }
}
