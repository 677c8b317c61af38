/*
 * Prompted command with no options; its action is the owner's Run method, called with the caller's
 * settings, and the arguments are ignored.
 */
using System;

internal sealed class ListCommand2 : PromptedCommand
{
    public ListCommand2(ConsoleApp owner) : base(owner)
    {
    }

    public override string Name => ResourceStrings.Lookup(12309);

    protected override string Description => ResourceStrings.Lookup(12625) + Owner.CommandName + ResourceStrings.Lookup(12734);

    protected override HelpOption[] Options => Array.Empty<HelpOption>();

    public override Action<AppSettings2> CreateAction(string[] arguments)
    {
        return Owner.Run;
    }
}
