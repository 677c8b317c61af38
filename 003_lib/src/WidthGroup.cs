#pragma warning disable CA1812
internal sealed class WidthGroup : CommandGroup2
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(29525);
        }
    }

    public override Command[] Commands
    {
        get
        {
            var result = new Command[4];

            result[0] = new ModeOption
            {
                ChildGroup = this, DefaultIndex = 12
            };
            result[1] = new PatternOption();
            result[2] = new ListingCommand
            {
                SharedRunner = this, settingIndex = 12
            };

            var commands = result;
            var lastIndex = 3;
            var exportCommand = new ExportCommand
            {
                SharedRunner = this, settingIndex = 12
            };

            commands[lastIndex] = exportCommand;

            return result;
        }
    }
}
