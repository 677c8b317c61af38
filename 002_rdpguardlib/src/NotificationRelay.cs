using System;

class NotificationRelay : RelayBase
{
    internal NotificationRelay(RelayCfg cfg) : base(cfg)
    {
    }

    private NotificationPoller Parser
    {
        get { return (NotificationPoller)JetblackLogParserBase.GetParser(typeof(NotificationPoller), base.Config); }
    }

    protected override String DisplayName { get { return "[RELAY]"; } }

    protected override void SubscribeEvents()
    {
        Parser.DATA_WRONG_USERNAME += new EventHandler<ParserEventArgs>(OnWrongUsername);
        Parser.DATA_EMPTY_USERNAME += new EventHandler<ParserEventArgs>(OnEmptyUsername);
        Parser.DATA_LOGIN_NOT_ALLOWED += new EventHandler<ParserEventArgs>(OnLoginNotAllowed);
        Parser.DATA_BAD_NET_RESPONSE += new EventHandler<ParserEventArgs>(OnBadNetResponse);
        Parser.DATA_SSPI_FAILURE += new EventHandler<ParserEventArgs>(OnSspiFailure);
        Parser.DATA_UNTRUSTED_DOMAIN += new EventHandler<ParserEventArgs>(OnUntrustedDomain);
        Parser.DATA_SPN_FAILURE += new EventHandler<ParserEventArgs>(OnSpnFailure);
        Parser.DATA_TYPE3_FAILED += new EventHandler<ParserEventArgs>(OnType3Failed);
        Parser.Start();
    }

    private void OnWrongUsername(object sender, ParserEventArgs e)
    {
        Notify(DATA_WRONG_USERNAME, e);
    }

    private void OnEmptyUsername(object sender, ParserEventArgs e)
    {
        Notify(DATA_EMPTY_USERNAME, e);
    }

    private void OnLoginNotAllowed(object sender, ParserEventArgs e)
    {
        Notify(DATA_LOGIN_NOT_ALLOWED, e);
    }

    private void OnBadNetResponse(object sender, ParserEventArgs e)
    {
        Notify(DATA_BAD_NET_RESPONSE, e);
    }

    private void OnSspiFailure(object sender, ParserEventArgs e)
    {
        Notify(DATA_SSPI_FAILURE, e);
    }

    private void OnUntrustedDomain(object sender, ParserEventArgs e)
    {
        Notify(DATA_UNTRUSTED_DOMAIN, e);
    }

    private void OnSpnFailure(object sender, ParserEventArgs e)
    {
        Notify(DATA_SPN_FAILURE, e);
    }

    private void OnType3Failed(object sender, ParserEventArgs e)
    {
        Notify(DATA_TYPE3_FAILED, e);
    }
}
