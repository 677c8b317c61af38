using System.Collections.Generic;

/// <summary>
/// KeepBlocking command.
/// </summary>
internal sealed class DictionaryListCommand : ListCommandBase<ListItem> {

	/// <see cref="ListCommandBase{I}.HandlerFactory" />
	protected override CommandGroupBase HandlerFactory { get { return new dt(); } }

	/// <see cref="KeyedItem.Execute" />
	public override void Execute(string[] args) {
		// Stops quietly when the base parsing rejects the arguments.
		if (!base.a(args, out var target, out var rules)) { return; }
		// This request is issued before the item request, so the value it stores is already set
		// when the items arrive.
		new jc { akn = j, akp = (_, d) => { ListItem.anp = d.a.t.h; } }.ad();
		new du { ako = false, akp = (_, d) => this.a(rules, target, CommandBase.b(d.anq)) }.ad();
	}

	/// <see cref="ListCommandBase{I}.BuildProperties" />
	protected override Dictionary<string, object> BuildProperties(ListItem item) { return item.b(); }
}
