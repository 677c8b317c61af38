/// <summary>
/// Provider for the Text kind, starting with a default text payload.
/// </summary>
internal sealed class TextProvider : ItemFactory
{
    public override DefaultTarget Kind
    {
        get
        {
            return DefaultTarget.Text;
        }
    }
    public TextProvider()
    {
        CurrentPayload = new TextPayload();
    }
}
