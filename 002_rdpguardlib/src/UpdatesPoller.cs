/*
 * Every second reads the lines added to the first host's file since the last read and raises
 * Updated with the alerts found in them. A line counts only if it contains "active" and " rdp",
 * ignoring case. ParsedLine then takes the first two words after "id:" as account and address.
 * Lines with fewer words give no alert and are dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

internal sealed class UpdatesPoller : WorkerBase
{
    private readonly TailReader reader;
    
    internal EventHandler<PayloadEnvelope> Updated;
    protected override string Title => "QwinstaSniffer";
    protected override string Summary => $"{Title} of {reader.FilePath} returned no lines";
 
    /// <summary>
    /// Only Hosts[0] is read, so the settings need at least one host.
    /// </summary>
    internal UpdatesPoller(SettingsBase lib) : base(lib) => this.reader = new TailReader(lib.Hosts[0], -1L);

    protected override void Poll()
    {
        while (true)
        {
            this.RaiseAll(this.Updated, this.CollectAlerts());
            Thread.Sleep(1 * 1000);
        }
    }

    private Alert[] CollectAlerts()
    {
        IEnumerable<ParsedLine> lines = System.Linq.Enumerable.Select(this.reader.ReadNewLines(), line => new ParsedLine(line));
        // Lines are filtered before Item is read, so only matching lines are parsed; the null
        // check removes lines with too few words.
        return System.Linq.Enumerable.ToArray<Alert>(
            System.Linq.Enumerable.Where(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(lines, line => line.IsActive && line.IsEnabled), line => line.Item), alert => alert != null));
    }
}

internal sealed class ParsedLine
{
    private readonly string text;

    internal ParsedLine(String lib) => this.text = lib ?? String.Empty;

    internal bool IsActive => this.text.ToLowerInvariant().Contains("active");

    /// <summary>
    /// The leading space means "rdp" must follow a space, not another letter.
    /// </summary>
    internal bool IsEnabled => this.text.ToLowerInvariant().Contains(" rdp");
    
    private String Remainder => this.text.Substring(this.text.ToLowerInvariant().IndexOf("id:") + "id:".Length).Trim();

    /// <summary>
    /// Expects at least two words after "id:": account, then an address, optionally in square
    /// brackets; with fewer there is no alert (null).
    /// </summary>
    internal Alert Item
    {
        get
        {
            Alert alert = default;
            var words = StringExtensions.SplitWords(this.Remainder);
            if (words.Length < 2)
            {
                return alert;
            }
            alert = new Alert();
            alert.Account = words[0];
            alert.Address = IpAddressRange.Parse(words[1].TrimStart('[').TrimEnd(']'));
            return alert;
        }
    }
}
