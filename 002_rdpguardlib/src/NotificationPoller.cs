using System;

class NotificationPoller : JetblackLogParserBase
{

    protected override String DisplayName { get { return "MSSQLSERVERDEV"; } }
    protected override String FullDescription { get { return DisplayName + "_" + log.Name + ".log"; } }

    internal NotificationPoller(WatchLogCfg cfg) : base(cfg)
    {
        log_msgrep = new String[] { "Login failed for user ~", "Login failed for BULK LOAD user ~" };
        log_ip = new String[] { "CLIENT: ~", "IP ADDRESS: ~" };
        log = new JetblackLog(cfg.Paths[0]);
    }

    protected override void PollLoop()
    {
        while (true)
        {
            System.Threading.Thread.Sleep(1000);
            string[] loglines = log.readLogLines();
            for (int idx = 0; idx < loglines.Length; idx++)
            {
                string line = loglines[idx];
                try
                {
                    Data data;
                    if (_parseFailreason(line, "Login failed for user ~", out data)) { Raise(DATA_WRONG_PASSWD, data); continue; }
                    if (_parseFailreason(line, "Login failed for BULK LOAD user ~", out data)) { Raise(DATA_WRONG_USERNAME, data); continue; }
                    if (_parseFailreason(line, "due to failure during SSPI context negotiation.", out data)) { Raise(DATA_SSPI_FAILURE, data); continue; }
                    if (_parseFailreason(line, "because the login was from an untrusted domain and cannot be used with Windows authentication.", out data)) { Raise(DATA_LOOKUP_ACCOUNTSID_FAILURE, data); continue; }
                    if (_isEmptyUserName(line, out data)) { Raise(DATA_EMPTY_USERNAME, data); continue; }
                    if (_isDisallowedGroup(line, out data)) { Raise(DATA_LOGIN_NOT_ALLOWED, data); continue; }
                    if (_isSspiNegotiationFailure(line, out data)) { Raise(DATA_LOOKUP_ACCOUNTSID_FAILURE, data); continue; }
                    if (_isExpiredTicket(line, out data)) { Raise(DATA_WRONG_PASSWD, data); continue; }
                    if (_isSspiFailure(line, out data)) { Raise(DATA_WRONG_USERNAME, data); continue; }
                    if (_parseBadNetResponse(line, out data)) { Raise(DATA_BAD_NET_RESPONSE, data); continue; }
                    if (_parseSpnFailure(line, out data)) { Raise(DATA_SPN_FAILURE, data); continue; }
                    if (_parseType3Failure(line, out data)) { Raise(DATA_TYPE3_FAILED, data); continue; }
                    if (_parseUntrustedDomain(line, out data)) { Raise(DATA_UNTRUSTED_DOMAIN, data); }
                }
                catch (Exception ex)
                {
                    Logger.Info(String.Format("[{0}] Parser in {1}: Error in parser! -> For Line '{2}'", DisplayName, ex, line));
                }
            }
        }
    }

    private bool _parseFailreason(string line, string key, out Data data)
    {
        data = new Data();
        if (!line.Contains(key))
            return false;
        int start = line.IndexOf(key) + key.Length;
        int end = line.IndexOf(' ', start + 1);
        if (-1 == end)
            end = line.Length;
        data.Ip = IpHelper.Parse(line.Substring(start, end - start).Trim('.').Trim(',').Trim());
        if (line.Contains("[REASON]"))
        {
            int reasonStart = line.IndexOf("[REASON]") + "[REASON]".Length;
            data.Username = line.Substring(reasonStart).Trim('.').Trim();
        }
        return true;
    }

    private bool _isEmptyUserName(string line, out Data data)
    {
        return _parseLoginFailed(line, out data) && line.Contains("with an empty user name which is not allowed.");
    }

    private bool _isDisallowedGroup(string line, out Data data)
    {
        return _parseLoginFailed(line, out data) && line.Contains("because it is a member of a disallowed user group.");
    }

    private bool _isSspiNegotiationFailure(string line, out Data data)
    {
        return _parseLoginFailed(line, out data) && line.Contains("with SSPI due to failure during SSPI negotiation.");
    }

    private bool _isSspiFailure(string line, out Data data)
    {
        return _parseLoginFailed(line, out data) && line.Contains("while using SSPI.");
    }

    private bool _isExpiredTicket(string line, out Data data)
    {
        return _parseLoginFailed(line, out data) && line.Contains("with Kerberos due to an attempt to use an expired Kerberos ticket.");
    }

    private bool _parseLoginFailed(string line, out Data data)
    {
        data = new Data();
        bool single = line.Contains("[LOGIN]");
        bool pair = line.Contains(log_msgrep[0]) && line.Contains(log_msgrep[1]);
        if (pair | single)
        {
            int ipStart = line.IndexOf("[CLIENT]") + "[CLIENT]".Length;
            data.Ip = IpHelper.Parse(line.Substring(ipStart).Trim('.').Trim());
            string userKey = pair ? log_msgrep[0] : "[LOGIN]";
            if (line.Contains(userKey))
            {
                int userStart = line.IndexOf(userKey) + userKey.Length;
                int userEnd = line.IndexOf(' ', userStart + 1);
                data.Username = line.Substring(userStart, userEnd - userStart).Trim('.').Trim();
            }
            return true;
        }
        return false;
    }

    private bool _parseBadNetResponse(string line, out Data data)
    {
        data = new Data();
        if (line.Contains(log_ip[0]))
        {
            if (line.Contains(log_ip[1]))
            {
                int start = line.IndexOf(log_ip[0]) + log_ip[0].Length;
                int end = line.IndexOf(' ', start + 1);
                if (-1 == end)
                    end = line.Length;
                data.Ip = IpHelper.Parse(line.Substring(start, end - start).Trim(',').Trim());
            }
        }
        return data.Ip.IsValid;
    }

    private bool _parseSpnFailure(string line, out Data data)
    {
        data = new Data();
        if (!line.Contains("[SPN-USER]"))
            return false;
        int ipStart = line.IndexOf("[SPN-CLIENT]") + "[SPN-CLIENT]".Length;
        int ipEnd = line.IndexOf(' ', ipStart + 1);
        data.Ip = IpHelper.Parse(line.Substring(ipStart, ipEnd - ipStart).Trim('.').Trim(',').Trim());
        int userStart = line.IndexOf("[SPN-USER]") + "[SPN-USER]".Length;
        int userEnd = line.IndexOf(',', userStart + 1);
        data.Username = line.Substring(userStart, userEnd - userStart).Trim(',').Trim();
        return true;
    }

    private bool _parseType3Failure(string line, out Data data)
    {
        data = new Data();
        if (!line.Contains("[TYPE3]"))
            return false;
        int start = line.IndexOf("[TYPE3-CLIENT]") + "[TYPE3-CLIENT]".Length;
        int end = line.IndexOf(' ', start + 1);
        data.Ip = IpHelper.Parse(line.Substring(start, end - start).Trim('.').Trim(',').Trim());
        return true;
    }

    private bool _parseUntrustedDomain(string line, out Data data)
    {
        data = new Data();
        if (!line.Contains("[DOMAIN-USER]"))
            return false;
        int userStart = line.IndexOf("[DOMAIN-USER]") + "[DOMAIN-USER]".Length;
        int userEnd = line.IndexOf(' ', userStart + 1);
        data.Username = line.Substring(userStart, userEnd - userStart).Trim('<', '>', '.', ',').Trim();
        int ipStart = line.IndexOf("[DOMAIN-CLIENT]") + "[DOMAIN-CLIENT]".Length;
        data.Ip = IpHelper.Parse(line.Substring(ipStart).Trim('.').Trim(',').Trim());
        return true;
    }
}
