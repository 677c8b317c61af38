#pragma warning disable CA1812
internal sealed class SettingGroup : CommandGroup2
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(29113);
        }
    }

    public override Command[] Commands
    {
        get
        {
            var result = new Command[6];

            result[0] = new ModeOption
            {
                ChildGroup = this, DefaultIndex = 1
            };
            result[1] = new SourceOption();
            result[2] = new PriorityOption();
            result[3] = new StateOption();
            result[4] = new ListingCommand
            {
                SharedRunner = this, settingIndex = 1
            };

            var commands = result;
            var lastIndex = 5;
            var exportCommand = new ExportCommand
            {
                SharedRunner = this, settingIndex = 1
            };

            commands[lastIndex] = exportCommand;

            return result;
        }
    }
}
