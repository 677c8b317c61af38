#pragma warning disable CA1812
internal sealed class SizeGroup : CommandGroup2
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(29815);
        }
    }

    public override Command[] Commands
    {
        get
        {
            var result = new Command[3];

            result[0] = new ModeOption
            {
                ChildGroup = this, DefaultIndex = 11
            };
            result[1] = new ListingCommand
            {
                SharedRunner = this, settingIndex = 11
            };

            var commands = result;
            var lastIndex = 2;
            var exportCommand = new ExportCommand
            {
                SharedRunner = this, settingIndex = 11
            };

            commands[lastIndex] = exportCommand;

            return result;
        }
    }
}
