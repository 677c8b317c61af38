using System;

/// <summary>
/// Strict variant that applies the arguments to the secondary list and saves the result back to the
/// service.
/// </summary>
internal sealed class MonitorPathCommand : OptionBase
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
		MonitorPathCommand.MonitorContext context = new MonitorPathCommand.MonitorContext();
		context.Owner = this;
		context.Arguments = args;
		new MonitorEventSource
		{
			Succeeded = new EventHandler<DataBundle>(context.OnPathChanged)
		}.RunAndWait();
	}
	private sealed class MonitorContext
	{
		public MonitorPathCommand Owner;
		public string[] Arguments;
		public MonitorContext()
		{
		}
		internal void OnPathChanged(object sender, DataBundle data)
		{
			// The resolved list replaces the secondary list as a whole.
			EventHub.SaveSecondaryList(this.Owner.ResolveItems(this.Arguments, data.Items));
		}
	}
}
