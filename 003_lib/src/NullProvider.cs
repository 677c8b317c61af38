/// <summary>
/// Provider for the Null kind, starting with an empty payload.
/// </summary>
internal sealed class NullProvider : ItemFactory
{
    public override DefaultTarget Kind
    {
        get
        {
            return DefaultTarget.Null;
        }
    }
    public NullProvider()
    {
        CurrentPayload = new NullPayload();
    }
}
