/// <summary>
/// Collector that reads through a DeviceScanTask for these settings.
/// </summary>
internal sealed class PrimaryCollector : TrackerCollector
{
	protected override string Title => StringTable.Get(3221);

	internal PrimaryCollector(TrackerSettings a) : base(a)
	{
		Collector = new DeviceScanTask(a, false);
	}
}
