using System;
using System.Linq;

/// <summary>
/// The console program's start: args[0] names a top-level group, which reads the rest. Anything
/// else is left to the service's own verbs and service mode.
/// </summary>
public static class CommandLine
{
	internal static CommandGroup2[] Groups => new CommandGroup2[]
	{
		new RootCommand(),
		new CommandGroup(),
		new MonitorCommandGroup(),
		new CommandCatalog(),
		new MainCommandGroup(),
		new SettingGroup(),
		new CountGroup(),
		new MarginGroup(),
		new HeightGroup(),
		new PaddingGroup(),
		new SizeGroup(),
		new WidthGroup(),
		new DefaultPluginSet()
	};

	public static bool TryParseArgs(string[] args, out int code)
	{
		code = 0;
		if (args == null || args.Length == 0)
			return false;

		var group = Groups.FirstOrDefault(g => string.Equals(g.Name, args[0], StringComparison.OrdinalIgnoreCase));
		if (group == null)
			return false;

		Environment.ExitCode = 0;
		group.Run(args);
		code = Environment.ExitCode;
		return true;
	}
}
