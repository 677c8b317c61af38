/// <summary>
/// Abstract base with Label, Description and State; IsDefaultState tests State against de.a.
/// </summary>
public abstract class ItemBase
{
    public string Label;
    public string Description;

    public de State = de.b;

    public bool IsDefaultState => de.a == State;
}
