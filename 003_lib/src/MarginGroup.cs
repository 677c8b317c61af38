#pragma warning disable CA1812
internal sealed class MarginGroup : CommandGroup2
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(30257);
        }
    }

    public override Command[] Commands
    {
        get
        {
            var result = new Command[6];

            result[0] = new ModeOption
            {
                ChildGroup = this, DefaultIndex = 8
            };
            result[1] = new MappedChoiceOption();
            result[2] = new OptionalTextOption();
            result[3] = new FirstValueOption();
            result[4] = new ListingCommand
            {
                SharedRunner = this, settingIndex = 8
            };

            var commands = result;
            var lastIndex = 5;
            var exportCommand = new ExportCommand
            {
                SharedRunner = this, settingIndex = 8
            };

            commands[lastIndex] = exportCommand;

            return result;
        }
    }
}
