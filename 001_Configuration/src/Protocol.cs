namespace Configuration
{
    /// <summary>
    /// The 13 protected protocols (ProbeBase.Type, BlockRule.Protocol, action 9). The numbers are
    /// stored in rule JSON and passed on the command line; kr..ld are the same 13 in the same order.
    /// </summary>
    public enum Protocol
    {
        Any2 = -2,
        Unknown = -1,
        Rdp = 0, RdWeb, RdGateway, Ftp, Smtp, Pop3, Imap, MsSql, MySql, Voip, IpSec, WebForms, Exchange,
        kr = Rdp, ks = RdWeb, kt = RdGateway, ku = Ftp, kv = Smtp, kw = Pop3, kx = Imap, ky = MsSql, kz = MySql,
        la = Voip, lb = IpSec, lc = WebForms, ld = Exchange
    }
}
