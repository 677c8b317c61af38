/// <summary>
/// Provider for the Value kind, starting with its own payload.
/// </summary>
internal sealed class ValueProvider : ItemFactory
{
    public override DefaultTarget Kind
    {
        get
        {
            return DefaultTarget.Value;
        }
    }
    public ValueProvider()
    {
        CurrentPayload = new ValuePayload();
    }
}
