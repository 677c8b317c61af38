using System;

internal sealed class SnapshotBuilder : aj
{
	/// <summary>
	/// Builds the COM registration handed to the base constructor. The second interface is marked
	/// as the default.
	/// </summary>
	static SnapshotBuilder()
	{
		TypeLibGuid = StandInGuid.From(StringTable.bj(29651));
		ComRegistration registration = new ComRegistration();
		registration.Clsid = StandInGuid.From(StringTable.bj(28727));
		registration.Interfaces = new InterfaceRegistration[]
		{
			new InterfaceRegistration { IsDefault = false, Iid = ComponentIds.ComponentId45, TypeLibId = TypeLibGuid },
			new InterfaceRegistration { IsDefault = true, Iid = ComponentIds.ComponentId47, TypeLibId = TypeLibGuid }
		};
		registration.Description = StringTable.bj(32316);
		registration.ProgId = StringTable.bj(32393);
		Registration = registration;
	}

	public SnapshotBuilder() : base(Registration)
	{
	}

	protected override ConfigSource BuildSnapshot(x source)
	{
		ConfigSource snapshot = new ConfigSource { Key = source.n, Label = source.b.a };
		snapshot.FromBytes(db.d(source.e.b, (int)source.e.a));
		// source.i gives the entry count. index is widened so the comparison is done in 64 bits.
		for (int index = 0; index < (long)(ulong)source.i; index++)
		{
			aa entry = db.b<aa>((IntPtr)source.j + index * db.a<aa>());
			if (global::c.bf == entry.a)
			{
				snapshot.Kind = (KeyKind)entry.c.b.aik;
			}
			if (global::c.bg == entry.a)
			{
				if (StatusCode.Code2 == entry.c.aij)
				{
					// ShortCode is set only for a single value. A range sets Detail alone.
					snapshot.ShortCode = entry.c.b.b;
					snapshot.Detail = new Placement(entry.c.b.b);
				}
				if (StatusCode.Code258 == entry.c.aij)
				{
					ValueRange range = db.b<ValueRange>(entry.c.b.u);
					// Detail is set only when both range bounds have the Code2 type. Otherwise any
					// earlier Detail stays.
					if (StatusCode.Code2 == range.Lower.aif && StatusCode.Code2 == range.Upper.aif)
					{
						snapshot.Detail = new Placement(range.Lower.b.b, range.Upper.b.b);
					}
				}
			}
		}
		return snapshot;
	}

	private static readonly Guid TypeLibGuid;

	private static readonly ComRegistration Registration;
}
