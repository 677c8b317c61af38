#pragma warning disable CA1812
internal sealed class RootCommandGroup : CommandGroup2
{
    public override string Name
    {
        get
        {
            return ResourceStrings.Lookup(26230);
        }
    }

    public override Command[] Commands
    {
        get
        {
            var result = new Command[8];

            result[0] = new ShowCommand();
            result[1] = new ReplaceCommand();
            result[2] = new InsertCommand();
            result[3] = new TruncateCommand();
            result[4] = new LoadCommand();
            result[5] = new SaveCommand();
            result[6] = new ClearCommand();

            var commands = result;
            var lastIndex = 7;
            var resetCommand = new ResetCommand();

            commands[lastIndex] = resetCommand;

            return result;
        }
    }
}
