#pragma warning disable CA1812
using System;

internal abstract partial class ConvertCommandBase : CommandWithHelp
{
    protected override CommandGroup2 Group
    {
        get
        {
            return new RootCommandGroup();
        }
    }

    public override ushort ArgumentCount
    {
        get
        {
            return (ushort)(2 + Options.Length);
        }
    }

    public override bool RequiresArguments
    {
        get
        {
            return AllowsEmpty;
        }
    }

    protected virtual bool AllowsEmpty
    {
        get
        {
            return false;
        }
    }

    protected HelpOption DefaultOption
    {
        get
        {
            return new HelpOption(ResourceStrings.Lookup(26195), ResourceStrings.Lookup(26256));
        }
    }

    public override bool HasEnoughArguments(string[] arguments)
    {
        Environment.ExitCode = 1;
        if (!base.HasEnoughArguments(arguments))
        {
            return false;
        }

        RootCommand.MatchesName(arguments[2]);
        return true;
    }

    public override void Execute(string[] arguments)
    {
        Environment.ExitCode = 1;
        var callback = CreateAction(arguments);

        var notifier = new ProgressNotifier
        {
            aqu = base.IsEnabled,
            ShouldPrepare = AllowsEmpty,
            Succeeded = (sender, info) =>
            {
                var payload = RootCommand.FindEntity(arguments[2], info.auj).auh.aun as TextPayload;
                if (payload == null)
                {
                    throw new ArgumentException(ResourceStrings.Lookup(26334));
                }

                callback(payload);
                if (AllowsEmpty)
                {
                    EventHub.aj(info.auj, info.auk);
                    return;
                }

                Environment.ExitCode = 0;
            },
            Finished = (sender, info) =>
            {
                Environment.ExitCode = 0;
            }
        };

        notifier.RunAndWait();
    }
}
