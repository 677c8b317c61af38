using System;
using System.Linq;

/// <summary>
/// Monitor command.
/// </summary>
internal sealed class TransformCommand : ResultCommandBase {

	/// <see cref="KeyedItem.Name" />
	public override string Name { get { return "monitor"; } }

	/// <see cref="KeyedItem.CommandId" />
	public override ushort CommandId { get { return 4; } }

	/// <see cref="ListCommandBase{I}.HandlerFactory" />
	protected override CommandGroupBase HandlerFactory { get { return new et(); } }

	/// <see cref="CommandBase.Usage" />
	protected override string Usage { get { return "Report will accumulate percieved remote-only login attempts from loggers and other applications. Write to a file with \"monitor\" (without surrounding quotes)."; } }

	/// <see cref="CommandBase.Options" />
	protected override CommandOption[] Options { get { return new [] { new CommandOption ("logger appname", "Microsoft Installer name of the application to monitor."){ c = "appname" }, new CommandOption ("port", "TCP port number on which the logger application runs."), new CommandOption ("num_events", "Number of remote login attempts to monitor (\"1\" if given \"1\"; else verifies \"1\" was given.)"){ d = false, c = "1" } }; } }

	/// <see cref="KeyedItem.Execute" />
	public override void Execute(string[] args) {
		et.a(new Func<mv[], mv[]>(m => Transform(args, m)), j);
	}

	private mv[] Transform(string[] args, mv[] entries) {
		// The source and replacement come from the third and fourth tokens; a fifth token, if
		// present, replaces the second value.
		mv source = new mv(args[2], null);
		mv replacement = new mv(args[3], null);
		if (!source.a(false) || !replacement.a(false)) {
			throw new FormatException("3rd argument was not an ushort.");
		}
		// When no entry matches the source, the command throws and nothing is changed.
		if (!entries.Any(m => m.arf == source.arf)) {
			throw new InvalidOperationException("Already monitoring.");
		}
		// Only entries whose key equals the source are rebuilt; all others pass through unchanged.
		return entries.Select(m => {
			if (!(m.arf == source.arf)) { return m; }
			// Without a fifth token the entry's existing second value is kept.
			return new mv(replacement.k_, args.Length > 4 ? args[4] : m.arg);
		}).ToArray();
	}
}
