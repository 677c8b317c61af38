/*
 * Holds one lazily built LabelMap<co> that pairs co.a through co.d with resource strings and
 * passes co.e as the extra base argument; LogEntry uses it to label a kind and, in Parse, to map a
 * one-character label back to co.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class TypeRegistry : LabelMap<co>
{
	public static TypeRegistry Instance
	{
		get
		{
			return TypeRegistry.lazyInstance.Value;
		}
	}

	private TypeRegistry() : base(new Dictionary<co, string>
	{
		{
			co.a,
			ResourceStringTable.GetString(28299)
		},
		{
			co.b,
			ResourceStringTable.GetString(28301)
		},
		{
			co.c,
			ResourceStringTable.GetString(28303)
		},
		{
			co.d,
			ResourceStringTable.GetString(28273)
		}
	}, co.e)
	{
	}

	private static readonly Lazy<TypeRegistry> lazyInstance = new Lazy<TypeRegistry>(() => new TypeRegistry(), true);
}
