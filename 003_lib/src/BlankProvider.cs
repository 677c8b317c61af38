/// <summary>
/// Provider for the Blank kind, starting with an empty payload.
/// </summary>
internal sealed class BlankProvider : ItemFactory
{
    public override DefaultTarget Kind
    {
        get
        {
            return DefaultTarget.Blank;
        }
    }
    public BlankProvider()
    {
        CurrentPayload = new BlankPayload();
    }
}
