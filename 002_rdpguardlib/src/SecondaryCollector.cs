/// <summary>
/// Collector that reads through a CaptureTask for these settings.
/// </summary>
internal sealed class SecondaryCollector : TrackerCollector
{
	protected override string Title => StringTable.Get(3202);

	internal SecondaryCollector(TrackerSettings a) : base(a)
	{
		Collector = new CaptureTask(a, false);
	}
}
