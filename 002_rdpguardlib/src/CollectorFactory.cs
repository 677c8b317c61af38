using System;

internal abstract class CollectorFactory : ActiveMonitorBase
{
	protected CollectorFactory(ServiceSettings a) : base(a)
	{
	}

	/// <summary>
	/// Picks the collector type from the Kind setting; any value other than Neutral or Positive
	/// throws.
	/// </summary>
	internal static CollectorFactory Create(ServiceSettings a)
	{
		return (a.Kind switch
		{
			Tristate.Neutral => new PrimaryRelayCollector(a), 
			Tristate.Positive => new SecondaryRelayCollector(a), 
			_ => throw new NotImplementedException(StringTable.Get(2959)), 
		});
	}
}
