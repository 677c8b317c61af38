using System;
using System.Collections.Generic;

/// <summary>
/// Maps each task kind to the name used in dictionary and JSON form. Lookups go both ways, so
/// stored names must stay stable.
/// </summary>
internal sealed class TaskTypeRegistry : StrictLookup<bj>
{
	internal static TaskTypeRegistry Instance
	{
		get
		{
			return LazyInstance.Value;
		}
	}

	private TaskTypeRegistry() : base(new Dictionary<bj, string>
	{
		{ bj.a, StringTable.bj(32429) },
		{ bj.b, StringTable.bj(32461) },
		{ bj.c, StringTable.bj(32498) },
		{ bj.d, StringTable.bj(32493) },
		{ bj.e, StringTable.bj(32537) }
	}, bj.f, null)
	{
	}

	/// <summary>
	/// Lazy builds the single instance once, even under concurrent first use.
	/// </summary>
	private static readonly Lazy<TaskTypeRegistry> LazyInstance = new Lazy<TaskTypeRegistry>(() => new TaskTypeRegistry());
}
