/// <summary>
/// A correlator factory whose work item is a DeviceScanTask built from the given settings with
/// false as its second argument.
/// </summary>
internal sealed class LocalSource : CorrelatorFactory
{
    #region Constructor

    internal LocalSource(ServiceSettings settings)
        : base(settings)
    {
        au = new DeviceScanTask(settings, false);
    }

    #endregion
    #region Props

    protected override string SourceLabel => StringTable.bj(5236);

    #endregion
}
