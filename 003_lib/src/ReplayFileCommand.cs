/*
 * Loads the file named by the third argument, validates it with the owner's parser, and returns an
 * action that applies that content to the given settings.
 */
using System;
using System.IO;

internal sealed class ReplayFileCommand : PromptedCommand
{
    public ReplayFileCommand(ConsoleApp owner) : base(owner)
    {
    }

    public override string Name => ResourceStrings.Lookup(12000);

    protected override string Description => ResourceStrings.Lookup(11999) + Owner.CommandName + ResourceStrings.Lookup(11991);

    protected override HelpOption[] Options => new HelpOption[]
    {
        new HelpOption(ResourceStrings.Lookup(11970), ResourceStrings.Lookup(12095))
        {
            Note = Owner.CommandKey,
            DefaultValue = ResourceStrings.Lookup(12038)
        }
    };

    public override Action<AppSettings2> CreateAction(string[] arguments)
    {
        // Reading and validation run when the action is created, before any settings change, and
        // the action reuses the same content.
        string content = File.ReadAllText(arguments[2]);

        Owner.CreateParser(content).ValidateAll();

        return settings =>
        {
            Owner.Apply(settings, content);
        };
    }
}
