/// <summary>
/// KeepUnblocking command.
/// </summary>
internal sealed class ItemHandlerCommand : FileCommandBase {

	/// <see cref="ListCommandBase{I}.HandlerFactory" />
	protected override CommandGroupBase HandlerFactory { get { return new fa(); } }

	/// <see cref="KeyedItem.Execute" />
	public override void Execute(string[] args) {
		// Stops quietly when the base parsing rejects the arguments.
		if (!base.a(args, out FieldDescriptor field, out string value)) { return; }
		// The parsed value and field are applied to the data in the response.
		new fb { ako = false, akp = (_, d) => this.a(value, field, d.arm) }.ad();
	}
}
