/// <summary>
/// Allow commandline.
/// </summary>
internal sealed class RunAddCommand : BatchCommandBase {

	/// <see cref="BatchCommandBase.Label" />
	public override string Label { get { return "allow"; } }

	/// <see cref="BatchCommandBase.ExecuteBatch" />
	protected override void ExecuteBatch(om[] items) { Journal.ad(items); }
}
