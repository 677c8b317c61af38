#pragma warning disable CA1812
using System;

internal abstract partial class ConvertCommandBase : CommandWithHelp
{
    protected abstract Action<TextPayload> CreateAction(string[] arguments);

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
            Enabled = base.IsEnabled,
            ShouldPrepare = AllowsEmpty,
            Succeeded = (sender, info) =>
            {
                var payload = RootCommand.FindEntity(arguments[2], info.Profiles).ActiveProvider.Payload as TextPayload;
                if (payload == null)
                {
                    throw new ArgumentException(ResourceStrings.Lookup(26334));
                }

                callback(payload);
                if (AllowsEmpty)
                {
                    EventHub.SaveProfiles(info.Profiles, info.State);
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
