/// <summary>
/// Maps booleans to two resource-table strings and back, using the case-insensitive true-string
/// test inherited from StringValueSelector.
/// </summary>
internal sealed class BooleanSelector : StringValueSelector
{
	public static BooleanSelector Instance
	{
		get
		{
			// Each read builds a new instance; none is cached.
			return new BooleanSelector();
		}
	}

	protected override string TrueValue
	{
		get
		{
			return ResourceStrings.Lookup(61290);
		}
	}

	protected override string FalseValue
	{
		get
		{
			return ResourceStrings.Lookup(61317);
		}
	}
}
