/*
 * Prompted command with no options whose action passes empty content to the owner's Apply, the
 * same call ReplayFileCommand makes with a file's content.
 */
using System;

internal sealed class ResetCommand2 : PromptedCommand
{
    public ResetCommand2(ConsoleApp owner) : base(owner)
    {
    }

    public override string Name => ResourceStrings.Lookup(12237);

    protected override string Description => ResourceStrings.Lookup(12235) + Owner.CommandName + ResourceStrings.Lookup(12376);

    protected override HelpOption[] Options => Array.Empty<HelpOption>();

    public override Action<AppSettings2> CreateAction(string[] arguments)
    {
        return Reset;
    }

    private void Reset(AppSettings2 settings)
    {
        Owner.Apply(settings, "");
    }
}
