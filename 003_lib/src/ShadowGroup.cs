#pragma warning disable CA1812
internal sealed class ShadowGroup : CommandGroup2
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(30834);
        }
    }

    public override Command[] Commands
    {
        get
        {
            var result = new Command[10];

            result[0] = new ModeOption
            {
                ChildGroup = this, DefaultIndex = 7
            };
            result[1] = new LevelOption
            {
                ChildGroup = this, DefaultIndex = 7
            };
            result[2] = new MapLookupOption();
            result[3] = new TagsOption
            {
                ChildGroup = this, DefaultIndex = 7
            };
            result[4] = new KindOption
            {
                ChildGroup = this, DefaultIndex = 7
            };
            result[5] = new FilterOption
            {
                ChildGroup = this, DefaultIndex = 7
            };

            var commands = result;
            var parentIndex = 6;
            var parentOption = new ParentOption();
            ((SettingCommandBase)parentOption).ChildGroup = this;
            parentOption.DefaultIndex = 7;
            commands[parentIndex] = parentOption;

            result[7] = new FormatOption
            {
                ChildGroup = this, DefaultIndex = 7
            };
            result[8] = new ListingCommand
            {
                SharedRunner = this, settingIndex = 7
            };
            result[9] = new ExportCommand
            {
                SharedRunner = this, settingIndex = 7
            };

            return result;
        }
    }
}
