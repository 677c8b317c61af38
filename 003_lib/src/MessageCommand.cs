/// <summary>
/// UnblockAll command.
/// </summary>
internal sealed class MessageCommand : QueueCommandBase {

	/// <see cref="ListCommandBase{I}.HandlerFactory" />
	protected override CommandGroupBase HandlerFactory { get { return new fa(); } }

	/// <see cref="KeyedItem.Execute" />
	public override void Execute(string[] args) {
		// The item list passed on is built from the arguments and the data in the response.
		new fb { akp = (_, d) => Journal.z(b(args, d.arm)) }.ad();
	}
}
