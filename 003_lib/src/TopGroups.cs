/// <summary>
/// Top-level group of the GeoIP exception list (through its forwarding command) and the licence
/// activation.
/// </summary>
internal sealed class MainCommandGroup : CommandGroup2
{
	public override string Name => "main";

	public override Command[] Commands => new Command[]
	{
		new DefaultCommand(),
		new LicenseValidator()
	};
}
