#pragma warning disable CA1812
internal sealed class PaddingGroup : CommandGroup2
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(30733);
        }
    }

    public override Command[] Commands
    {
        get
        {
            var result = new Command[7];

            result[0] = new ModeOption
            {
                ChildGroup = this, DefaultIndex = 10
            };
            result[1] = new KindOption
            {
                ChildGroup = this, DefaultIndex = 10
            };
            result[2] = new FilterOption
            {
                ChildGroup = this, DefaultIndex = 10
            };

            var commands = result;
            var parentIndex = 3;
            var parentOption = new ParentOption();
            ((SettingCommandBase)parentOption).ChildGroup = this;
            parentOption.DefaultIndex = 10;
            commands[parentIndex] = parentOption;

            result[4] = new FormatOption
            {
                ChildGroup = this, DefaultIndex = 10
            };
            result[5] = new ListingCommand
            {
                SharedRunner = this, settingIndex = 10
            };
            result[6] = new ExportCommand
            {
                SharedRunner = this, settingIndex = 10
            };

            return result;
        }
    }
}
