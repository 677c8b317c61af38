/// <summary>
/// Provides the reset command.
/// </summary>
internal sealed class ResetCommand : CommandBase2
{
    /// <inheritdoc />
    public override string Id => Resources.GetString(21299);

    /// <inheritdoc />
    protected override void DisplayName(Request[] requests) => EventHub.Reset(requests);
}
