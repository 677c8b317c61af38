using System.Collections.Generic;

internal sealed class ProjectCommand : ProjectedCommand
{
	protected override CommandGroup2 NextCommand => new ListCommand();


	protected override Dictionary<string, object> ToDictionary(AddressRule record) => record.ToDictionary(true);


	public override void Execute(string[] args)
	{
		// Returns without contacting the service when the arguments do not parse.
		if (!a(args, out var code, out var address))
			return;

		new EventSubscriber
		{
			aqu = IsEnabled,
			Succeeded = (_, e) => a(address, code, e.Settings.ao.Exceptions)
		}.RunAndWait();
	}
}
