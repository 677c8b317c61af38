/// <summary>
/// Base for two-way selectors: indexing with a bool returns a value through SelectValue, and
/// indexing with a value returns a bool through Matches.
/// </summary>
internal abstract class ValueSelector<T0>
{
	protected ValueSelector()
	{
	}

	protected abstract T0 TrueValue { get; }

	protected abstract T0 FalseValue { get; }

	protected abstract T0 SelectValue(bool value);

	protected abstract bool Matches(T0 value);

	public T0 this[bool _b]
	{
		get
		{
			return this.SelectValue(_b);
		}
	}

	public bool this[T0 _s]
	{
		get
		{
			return this.Matches(_s);
		}
	}
}
