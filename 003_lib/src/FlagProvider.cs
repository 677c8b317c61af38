/// <summary>
/// Provider for the Flag kind, starting with its own payload.
/// </summary>
internal sealed class FlagProvider : ItemFactory
{
    public override DefaultTarget Kind
    {
        get
        {
            return DefaultTarget.Flag;
        }
    }
    public FlagProvider()
    {
        CurrentPayload = new FlagPayload();
    }
}
