/*
 * Wraps an inner Provider and passes on only records whose Label starts with one of a fixed list
 * of command words, raising Updated with the record's Kind. The two sealed subclasses differ only
 * in which inner task their constructors create and in their display names.
 */
using System;

internal abstract class FilteredProviderBase : ProviderFactory
{
    protected Provider InnerProvider;

    /// <summary>
    /// The prefix match ignores case because the text is converted with ToUpperInvariant; for
    /// example "pwd /home" matches and "LIST" does not.
    /// </summary>
    protected bool IsAllowedUrl(string command)
    {
        string upper = command.ToUpperInvariant();
        return
            upper.StartsWith("MKDIR")   ||
            upper.StartsWith("CDUP")    ||
            upper.StartsWith("PWD")     ||
            upper.StartsWith("XCWD")    ||
            upper.StartsWith("RNTO")    ||
            upper.StartsWith("RNFR")    ||
            upper.StartsWith("MDTM")    ||
            upper.StartsWith("TYPE")    ||
            upper.StartsWith("SIZE");
    }

    internal FilteredProviderBase(ProviderState state) : base(state)
    {
    }

    /// <summary>
    /// InnerProvider must already be set by the subclass constructor, or this line fails.
    /// </summary>
    protected override void Activate() { this.InnerProvider.RecordReceived += OnRecordReceived; this.InnerProvider.a(); }
    private void OnRecordReceived(object sender, StatusArgs args)
    {
        // The args are cast to RecordArgs to read Kind, and the address is raised with empty
        // strings and null.
        if (IsAllowedUrl(args.Label))
            RaiseAddress(this.Updated, ((RecordArgs)args).Kind, "", "", null);
    }
}

internal sealed class FilteredProviderOne : FilteredProviderBase
{
    protected override string DisplayName => "ProftpdCmd Collector";

    internal FilteredProviderOne(ProviderState state) : base(state) { this.InnerProvider = new DeviceScanTask(state, false); }
}

internal sealed class FilteredProviderTwo : FilteredProviderBase
{
    protected override string DisplayName => "ProftpdDaemon Collector";

    internal FilteredProviderTwo(ProviderState state) : base(state) { this.InnerProvider = new CaptureTask(state, false); }
}
