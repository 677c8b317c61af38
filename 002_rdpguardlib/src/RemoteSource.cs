/// <summary>
/// A correlator factory whose work item is a CaptureTask built from the given settings with false
/// as its second argument.
/// </summary>
internal sealed class RemoteSource : CorrelatorFactory
{
    #region Constructor

    internal RemoteSource(ServiceSettings settings)
        : base(settings)
    {
        au = new CaptureTask(settings, false);
    }

    #endregion
    #region Props

    protected override string SourceLabel => StringTable.bj(5300);

    #endregion
}
