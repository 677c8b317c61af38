/// <summary>
/// Watch command.
/// </summary>
internal sealed class WatchCommand : ArgumentCommandBase {

	/// <see cref="KeyedItem.Name" />
	public override string Name { get { return "watch"; } }

	/// <see cref="KeyedItem.CommandId" />
	public override ushort CommandId { get { return 2; } }

	/// <see cref="CommandBase.Usage" />
	protected override string Usage { get { return "Fruitlessly repeats \"list_blocked\" every second until the operator sends SIGINT (via Ctrl+C) or SIGTERM; shell operator \">\" (greater than) can be used in addition to \"save\" to do the same thing (but with a progress message)."; } }

	/// <see cref="CommandBase.Options" />
	protected override CommandOption[] Options { get { return new [] { new CommandOption ("seconds", "Number of seconds before exiting this command on its own"){ d = false, c = "cannot be \"0\"" } }; } }

	/// <see cref="KeyedItem.Validate" />
	public override bool Validate(string[] args) {
		if (!base.Validate(args)) { return false; }
		// The upper bound passed here is 0, unlike the int.MaxValue used by the list and save
		// commands.
		ArgumentCommandBase.a(args, 2, 0);
		return true;
	}
}
