using System;
using System.Linq;

using rdpguard.lib;


internal sealed class RootCommand : CommandGroup2
{
    public override string Name { get => ResourceStrings.Lookup(24829); }

    public override Command[] Commands { get => new Command[] { new ReportCommand2(), new MappingCommand(), new TransformCommand(), new ExcludeCommand(), new ListCommand3(), new ExportCommand4(), new ProgramCommand(), new StatusReportCommand(), new FetchCommand() }; }

    public static void MatchesName(string a)
    {
        if(string.IsNullOrWhiteSpace(a) || ResourceStrings.Lookup(24812) == a)
            throw new ArgumentException(ResourceStrings.Lookup(24814));
    }

    public static UserProfile FindEntity(string a, UserProfile[] b)
    {
        RootCommand.MatchesName(a);

        UserProfile k = b.SingleOrDefault(i => (i.DisplayName == a));

        if(null == k)
            throw new ArgumentException(ResourceStrings.Lookup(24777) + a + ResourceStrings.Lookup(24880));

        return k;
    }
}
