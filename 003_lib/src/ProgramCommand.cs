#pragma warning disable CA1812
using System;
using System.Linq;

internal sealed class ProgramCommand : Command
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(26200);
        }
    }

    public override ushort ArgumentCount
    {
        get
        {
            return 3;
        }
    }

    protected override CommandGroup2 Group
    {
        get
        {
            return new RootCommand();
        }
    }

    public override void Run()
    {
        Console.WriteLine(ResourceStrings.Lookup(26190));
        Console.WriteLine(ResourceStrings.Lookup(26406));
        new RootCommandGroup().Run(Array.Empty<string>());
    }

    public override void Execute(string[] arguments)
    {
        new RootCommandGroup
        {
            IsEnabled = IsEnabled
        }.Run(arguments.Skip(1).ToArray());
    }
}
