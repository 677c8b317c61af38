/// <summary>
/// BlockAll command.
/// </summary>
internal sealed class ItemWriteCommand : ItemCommandBase2 {

	/// <see cref="ListCommandBase{I}.HandlerFactory" />
	protected override CommandGroupBase HandlerFactory { get { return new fa(); } }

	/// <see cref="KeyedItem.Execute" />
	public override void Execute(string[] args) {
		// Stops quietly when the base parsing rejects the arguments.
		if (!base.a(args, out FieldDescriptor field, out string value)) { return; }
		// The item list is built from the parsed value and field only when the response arrives.
		new fb { akp = (_, d) => Journal.z(this.a(value, field)) }.ad();
	}
}
