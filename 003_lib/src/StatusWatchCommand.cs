using System;

internal sealed class StatusWatchCommand : OptionBase
{
	protected override CommandGroup2 CommandFactory
	{
		get
		{
			return new CommandGroup();
		}
	}
	/// <summary>
	/// Reads the primary list, applies the command's arguments to it, and saves the result back to
	/// the service.
	/// </summary>
	public override void Execute(string[] args)
	{
		StatusWatchCommand.WatchContext context = new StatusWatchCommand.WatchContext();
		context.Owner = this;
		context.Arguments = args;
		new ConnectionEventSource
		{
			Succeeded = new EventHandler<DataBundle>(context.OnStatusChanged)
		}.RunAndWait();
	}
	private sealed class WatchContext
	{
		public StatusWatchCommand Owner;
		public string[] Arguments;
		public WatchContext()
		{
		}
		internal void OnStatusChanged(object sender, DataBundle data)
		{
			// Whatever ResolveItems returns replaces the list the service currently holds.
			EventHub.SavePrimaryList(this.Owner.ResolveItems(this.Arguments, data.Items));
		}
	}
}
