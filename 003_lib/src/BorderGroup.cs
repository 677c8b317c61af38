#pragma warning disable CA1812
internal sealed class BorderGroup : CommandGroup2
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(30843);
        }
    }

    public override Command[] Commands
    {
        get
        {
            var result = new Command[11];

            result[0] = new ModeOption
            {
                ChildGroup = this, DefaultIndex = 5
            };
            result[1] = new LevelOption
            {
                ChildGroup = this, DefaultIndex = 5
            };
            result[2] = new ValueMapOption();
            result[3] = new TagsOption
            {
                ChildGroup = this, DefaultIndex = 5
            };
            result[4] = new KindOption
            {
                ChildGroup = this, DefaultIndex = 5
            };
            result[5] = new FilterOption
            {
                ChildGroup = this, DefaultIndex = 5
            };

            var commands = result;
            var parentIndex = 6;
            var parentOption = new ParentOption();
            ((SettingCommandBase)parentOption).ChildGroup = this;
            parentOption.DefaultIndex = 5;
            commands[parentIndex] = parentOption;

            result[7] = new FormatOption
            {
                ChildGroup = this, DefaultIndex = 5
            };
            result[8] = new TypedValueOption();
            result[9] = new ListingCommand
            {
                SharedRunner = this, settingIndex = 5
            };
            result[10] = new ExportCommand
            {
                SharedRunner = this, settingIndex = 5
            };

            return result;
        }
    }
}
