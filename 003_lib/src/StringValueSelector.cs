/*
 * Maps a bool to TrueValue or FalseValue; reading back, only a case-insensitive match with
 * TrueValue counts as true.
 */
using System;

internal abstract class StringValueSelector : ValueSelector<string>
{
	protected override string SelectValue(bool value)
	{
		if (!value)
		{
			return this.FalseValue;
		}
		return this.TrueValue;
	}

	protected override bool Matches(string value)
	{
		// Null, FalseValue or unknown text all yield false.
		return string.Equals(value, this.TrueValue, StringComparison.InvariantCultureIgnoreCase);
	}
}
