using System;

/// <summary>
/// Prints the primary list once; ShouldPrepare is false, so changes to the list are not followed.
/// </summary>
internal sealed class EventWatchCommand : CommandBase4
{
	protected override CommandGroup2 CommandFactory
	{
		get
		{
			return new CommandGroup();
		}
	}
	public override void Execute(string[] args)
	{
		new ConnectionEventSource
		{
			ShouldPrepare = false, 
			Succeeded = new EventHandler<DataBundle>(this.OnDataReceived)
		}.RunAndWait();
	}
	private void OnDataReceived(object sender, DataBundle data)
	{
		this.WriteTable(data.Items);
	}
}
