using System;
using System.Threading;

internal sealed class PollingMonitor : WorkerBase
{
    private readonly FileLineCache cache;

    protected override string Name => StringTable.bj(12132);

    protected override string DisplayName => this.Name + StringTable.bj(12183) + this.cache.RootPath;

    /// <summary>
    /// Only the first host in settings is watched; an empty Hosts list throws here.
    /// </summary>
    internal PollingMonitor(SettingsBase settings) : base(settings) => this.cache = new FileLineCache(settings.Hosts[0]);

    protected override void Poll()
    {
        string[] lines;
        do
        {
            // Polls once a second and never leaves the loop; the loop ends only by an exception
            // from GetLines.
            Thread.Sleep(1000);
            lines = this.cache.GetLines();
            int index = 0;
            if (index >= lines.Length)
                continue;
            do
            {
                string line = lines[index];
                // A bad line is logged along with its text and skipped, so one failure does not
                // stop the rest of the batch.
                try
                {
                    RecordEntry entry = RecordEntry.Parse(line);
                    int num;
                    if (entry.TryGetArgument(out string argument))
                        num = 0;
                    else
                        num = 1;
                    if (num == 0)
                        this.e(entry.Name, argument);
                    if (!this.TryCreateAlert(entry, out Alert alert))
                        num = 1;
                    else
                        num = 0;
                    if (num == 0)
                        this.RaiseOne(this.Updated, alert);
                }
                catch (Exception ex)
                {
                    Logger.j(string.Format(StringTable.bj(4984), (object)this.Name, (object)ex, (object)line));
                }
                ++index;
            }
            while (index < lines.Length);
        }
        while (true);
    }

    private bool TryCreateAlert(RecordEntry entry, out Alert alert)
    {
        alert = (Alert)null;
        int num;
        // A known name among the arguments takes priority over a match search; then the alert
        // label comes from the entry's name.
        if (StringExtensions.ContainsAny(entry.Arguments, ItemOptions.Names))
            num = 0;
        else
            num = 1;
        if (num == 0)
        {
            alert = new Alert()
            {
                ala = entry.Address,
                j = this.f(entry.Name)
            };
            return true;
        }
        // With no known name and no match, no alert is raised for the line.
        if (!entry.TryFindMatch(out string match))
            return false;
        alert = new Alert()
        {
            ala = entry.Address,
            j = match
        };
        return true;
    }
}
