using System.Collections.Generic;

internal sealed class ProjectCommand : ProjectedCommand
{
	protected override CommandGroup2 NextCommand => new ListCommand();


	protected override Dictionary<string, object> ToDictionary(AddressRule record) => record.ToDictionary(true);


	public override void Execute(string[] args)
	{
		// Returns without contacting the service when the arguments do not parse.
		if (!TryParseArguments(args, out var code, out var address))
			return;

		new EventSubscriber
		{
			Enabled = IsEnabled,
			Succeeded = (_, e) => WriteFile(address, code, e.Settings.CurrentProfile.Exceptions)
		}.RunAndWait();
	}
}
