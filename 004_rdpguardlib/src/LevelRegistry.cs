/*
 * Holds one lazily built LabelMap<cs> that pairs cs.a, cs.b and cs.c with resource strings and
 * passes cs.d as the extra base argument; the true flag on Lazy lets the private constructor run
 * only once across threads.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class LevelRegistry : LabelMap<cs>
{
	public static LevelRegistry Instance
	{
		get
		{
			return LevelRegistry.lazyInstance.Value;
		}
	}

	private LevelRegistry() : base(new Dictionary<cs, string>
	{
		{
			cs.a,
			ResourceStringTable.GetString(28207)
		},
		{
			cs.b,
			ResourceStringTable.GetString(28189)
		},
		{
			cs.c,
			ResourceStringTable.GetString(28168)
		}
	}, cs.d)
	{
	}

	private static readonly Lazy<LevelRegistry> lazyInstance = new Lazy<LevelRegistry>(() => new LevelRegistry(), true);
}
