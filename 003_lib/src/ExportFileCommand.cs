/*
 * Writes the owner's value for the given settings to the file named by the third argument.
 */
using System;
using System.IO;

internal sealed class ExportFileCommand : AppCommand
{
    public ExportFileCommand(ConsoleApp owner) : base(owner)
    {
    }

    public override string Name => ResourceStrings.Lookup(12104);

    protected override string Description => ResourceStrings.Lookup(12103) + Owner.CommandName + ResourceStrings.Lookup(12223);

    protected override HelpOption[] Options => new HelpOption[]
    {
        new HelpOption(ResourceStrings.Lookup(12200), ResourceStrings.Lookup(12197))
        {
            Note = Owner.CommandKey + ResourceStrings.Lookup(12275)
        }
    };

    public override Action<AppSettings2> CreateAction(string[] arguments)
    {
        return settings =>
        {
            // The path is read when the action runs, not when it is created, and File.WriteAllText
            // replaces any existing file.
            File.WriteAllText(arguments[2], Owner.ReadValue(settings));
        };
    }
}
