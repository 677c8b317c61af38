/// <summary>
/// UnallowAll command.
/// </summary>
internal sealed class OutputCommand : QueueCommandBase {

	/// <see cref="ListCommandBase{I}.IsEnabled" />
	protected override bool IsEnabled { get { return true; } }

	/// <see cref="ListCommandBase{I}.HandlerFactory" />
	protected override CommandGroupBase HandlerFactory { get { return new fi(); } }

	/// <see cref="KeyedItem.Execute" />
	public override void Execute(string[] args) {
		// The item list passed on is built from the arguments together with the data in the
		// response.
		new fj { akp = (_, d) => Journal.x(b(args, d.arm)) }.ad();
	}
}
