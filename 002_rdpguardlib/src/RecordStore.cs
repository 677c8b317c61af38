/// <summary>
/// Keeps the firewall service passed to its constructor and declares nothing else.
/// </summary>
internal sealed class RecordStore
{
    private readonly IFirewallService service;

    public RecordStore(IFirewallService service)
    {
        this.service = service;
    }
}
