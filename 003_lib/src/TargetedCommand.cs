/*
 * A sibling-acting command whose Name is one fixed resource string.
 */
using System.Linq;

internal abstract class TargetedCommand<T0> : FilteredCommand2<T0>
{
	public override string Name
	{
		get
		{
			return ResourceStrings.Lookup(15314);
		}
	}
}
