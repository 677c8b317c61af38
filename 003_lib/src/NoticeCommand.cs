/// <summary>
/// AllowAll command.
/// </summary>
internal sealed class NoticeCommand : ItemCommandBase2 {

	/// <see cref="ListCommandBase{I}.IsEnabled" />
	protected override bool IsEnabled { get { return true; } }

	/// <see cref="ListCommandBase{I}.HandlerFactory" />
	protected override CommandGroupBase HandlerFactory { get { return new fi(); } }

	/// <see cref="KeyedItem.Execute" />
	public override void Execute(string[] args) {
		// Stops quietly when the base parsing rejects the arguments.
		if (!base.a(args, out FieldDescriptor field, out string value)) { return; }
		// The item list is built from the parsed value and field when the response arrives.
		new fj { akp = (_, d) => Journal.x(this.a(value, field)) }.ad();
	}
}
