using System;

/// <summary>
/// ListBlocked command.
/// </summary>
internal sealed class ShowCommand : ArgumentCommandBase {

	/// <see cref="KeyedItem.Name" />
	public override string Name { get { return "list_blocked"; } }

	/// <see cref="KeyedItem.CommandId" />
	public override ushort CommandId { get { return 2; } }

	/// <see cref="CommandBase.Usage" />
	protected override string Usage { get { return "Apply \"list_blocked\" to strings [and saved in a file] for batch processing."; } }

	/// <see cref="CommandBase.Options" />
	protected override CommandOption[] Options { get { return new [] { a_ }; } }

	/// <see cref="KeyedItem.Validate" />
	public override bool Validate(string[] args) {
		if (!base.Validate(args)) { return false; }
		// The count is read from the third token with the same bounds that Execute uses, so an
		// argument Execute would reject fails validation first.
		ArgumentCommandBase.a(args, 2, int.MaxValue);
		return true;
	}
	
	/// <see cref="KeyedItem.Execute" />
	public override void Execute(string[] args) {
		// Parsed again here because Validate discards the result.
		int count = ArgumentCommandBase.a(args, 2, int.MaxValue);
		string text = ArgumentCommandBase.c(b(), count);
		Console.Write((text.Length == 0) ? "<none>" + Environment.NewLine : text);
	}
}
