/// <summary>
/// MonitorBlocked command.
/// </summary>
internal sealed class ResultPrintCommand : FileCommandBase {

	/// <see cref="ListCommandBase{I}.HandlerFactory" />
	protected override CommandGroupBase HandlerFactory { get { return new et(); } }

	/// <see cref="KeyedItem.Execute" />
	public override void Execute(string[] args) {
		// Stops quietly when the base parsing rejects the arguments.
		if (!base.a(args, out FieldDescriptor field, out string value)) { return; }
		// The value and field parsed from the arguments are applied to the data delivered with the
		// response.
		new jc { akn = j, akp = (_, d) => this.a(value, field, d.a.p.g) }.ad();
	}
}
