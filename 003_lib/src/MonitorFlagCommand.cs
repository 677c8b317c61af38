using System;

/// <summary>
/// Strict variant that filters the secondary list using the arguments and saves what remains back
/// to the service.
/// </summary>
internal sealed class MonitorFlagCommand : FilteredOptionBase
{
	protected override bool IsStrict
	{
		get
		{
			return true;
		}
	}
	protected override CommandGroup2 CommandFactory
	{
		get
		{
			return new MonitorCommandGroup();
		}
	}
	public override void Execute(string[] args)
	{
		MonitorFlagCommand.FlagContext context = new MonitorFlagCommand.FlagContext();
		context.Owner = this;
		context.Arguments = args;
		new MonitorEventSource
		{
			Succeeded = new EventHandler<DataBundle>(context.OnFlagChanged)
		}.RunAndWait();
	}
	private sealed class FlagContext
	{
		public MonitorFlagCommand Owner;
		public string[] Arguments;
		public FlagContext()
		{
		}
		internal void OnFlagChanged(object sender, DataBundle data)
		{
			// The filtered result replaces the whole secondary list.
			EventHub.SaveSecondaryList(this.Owner.ResolveFilteredItems(this.Arguments, data.Items));
		}
	}
}
