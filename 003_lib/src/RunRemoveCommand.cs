/// <summary>
/// Block commandline.
/// </summary>
internal sealed class RunRemoveCommand : BatchCommandBase {

	/// <see cref="BatchCommandBase.Label" />
	public override string Label { get { return "block"; } }

	/// <see cref="BatchCommandBase.ExecuteBatch" />
	protected override void ExecuteBatch(om[] items) { Journal.aa(items); }
}
