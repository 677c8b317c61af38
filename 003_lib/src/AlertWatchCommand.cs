using System;

internal sealed class AlertWatchCommand : FilteredOptionBase
{
	protected override CommandGroup2 CommandFactory
	{
		get
		{
			return new CommandGroup();
		}
	}
	/// <summary>
	/// Reads the primary list, filters it using the arguments, and saves the result back as the new
	/// list.
	/// </summary>
	public override void Execute(string[] args)
	{
		AlertWatchCommand.AlertContext context = new AlertWatchCommand.AlertContext();
		context.Owner = this;
		context.Arguments = args;
		new ConnectionEventSource
		{
			Succeeded = new EventHandler<DataBundle>(context.OnAlertChanged)
		}.RunAndWait();
	}
	private sealed class AlertContext
	{
		public AlertWatchCommand Owner;
		public string[] Arguments;
		public AlertContext()
		{
		}
		internal void OnAlertChanged(object sender, DataBundle data)
		{
			// The filtered result replaces the whole primary list held by the service.
			EventHub.SavePrimaryList(this.Owner.ResolveFilteredItems(this.Arguments, data.Items));
		}
	}
}
