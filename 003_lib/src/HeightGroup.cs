#pragma warning disable CA1812
internal sealed class HeightGroup : CommandGroup2
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(29807);
        }
    }

    public override Command[] Commands
    {
        get
        {
            var result = new Command[4];

            result[0] = new ModeOption
            {
                ChildGroup = this, DefaultIndex = 9
            };
            result[1] = new LabelOption();
            result[2] = new ListingCommand
            {
                SharedRunner = this, settingIndex = 9
            };

            var commands = result;
            var lastIndex = 3;
            var exportCommand = new ExportCommand
            {
                SharedRunner = this, settingIndex = 9
            };

            commands[lastIndex] = exportCommand;

            return result;
        }
    }
}
