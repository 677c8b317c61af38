/// <summary>
/// Provider for the Zero kind, starting with an empty payload.
/// </summary>
internal sealed class ZeroProvider : ItemFactory
{
    public override DefaultTarget Kind
    {
        get
        {
            return DefaultTarget.Zero;
        }
    }
    public ZeroProvider()
    {
        CurrentPayload = new ZeroPayload();
    }
}
