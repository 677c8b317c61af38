#pragma warning disable CA1812
internal sealed class CountGroup : CommandGroup2
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(29961);
        }
    }

    public override Command[] Commands
    {
        get
        {
            var result = new Command[5];

            result[0] = new ModeOption
            {
                ChildGroup = this, DefaultIndex = 2
            };
            result[1] = new NumberListOption();
            result[2] = new StringListOption();
            result[3] = new ListingCommand
            {
                SharedRunner = this, settingIndex = 2
            };

            var commands = result;
            var lastIndex = 4;
            var exportCommand = new ExportCommand
            {
                SharedRunner = this, settingIndex = 2
            };

            commands[lastIndex] = exportCommand;

            return result;
        }
    }
}
