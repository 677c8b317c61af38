/// <summary>
/// Provider for the Void kind, starting with an empty payload.
/// </summary>
internal sealed class VoidProvider : ItemFactory
{
    public override DefaultTarget Kind
    {
        get
        {
            return DefaultTarget.Void;
        }
    }
    public VoidProvider()
    {
        CurrentPayload = new VoidPayload();
    }
}
