using System;
using System.IO;
using System.Text;

/// <summary>
/// Save command.
/// </summary>
internal sealed class SaveCommand : ArgumentCommandBase {

	/// <see cref="KeyedItem.Name" />
	public override string Name { get { return "save"; } }

	/// <see cref="KeyedItem.CommandId" />
	public override ushort CommandId { get { return 3; } }

	/// <see cref="CommandBase.Usage" />
	protected override string Usage { get { return "Alternative to the shell operator \">\" (greater than, or \"mark here\"); use the \"list_blocked\" command for generating lists as strings."; } }

	/// <see cref="CommandBase.Options" />
	protected override CommandOption[] Options { get { return new [] { new CommandOption ("file", "Output file."), a_ }; } }

	/// <see cref="KeyedItem.Validate" />
	public override bool Validate(string[] args) {
		if (!base.Validate(args)) { return false; }
		// A missing or blank path is rejected before anything is written.
		if (string.IsNullOrWhiteSpace(args[2])) { throw new ArgumentException("First argument must be a writeable file's path."); }
		// The count token sits at index three here, after the file path, and is checked with the
		// same bounds as in Execute.
		ArgumentCommandBase.a(args, 3, int.MaxValue);
		return true;
	}

	/// <see cref="KeyedItem.Execute" />
	public override void Execute(string[] args) {
		// Parsed again with the same bounds because Validate discards the result.
		int count = ArgumentCommandBase.a(args, 3, int.MaxValue);
		// Writing with Encoding.UTF8 on .NET Framework puts a byte order mark at the start of the
		// file, and an existing file is overwritten.
		File.WriteAllText(args[2], ArgumentCommandBase.c(b(), count), Encoding.UTF8);
		Console.WriteLine("created file; there may be a tag indicating Windows-1251 at the top");
	}
}
