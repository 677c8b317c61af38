using System;

/// <summary>
/// ReportBlocked command.
/// </summary>
internal sealed class RunContextCommand : ItemCommandBase2 {

	/// <see cref="ListCommandBase{I}.HandlerFactory" />
	protected override CommandGroupBase Handler { get { return new et(); } }

	/// <see cref="KeyedItem.Describe" />
	public override void Describe() {
		base.Describe();
		Console.WriteLine("Reporters other than \"monitor\" always block.");
	}

	/// <see cref="KeyedItem.Execute" />
	public override void Execute(string[] args) {
		// Stops quietly when the base parsing rejects the arguments.
		if (!base.a(args, out FieldDescriptor field, out string value)) { return; }
		var items = this.a(value, field);
		// The list is built once before the call, and the delegate ignores the entries it
		// receives.
		et.a(new Func<mv[], mv[]>(_ => items), j);
	}
}
