/// <summary>
/// Provider for the Code kind, starting with its own payload.
/// </summary>
internal sealed class CodeProvider : ItemFactory
{

    public override DefaultTarget Kind
    {
        get
        {
            return DefaultTarget.Code;
        }
    }
    public CodeProvider()
    {
        CurrentPayload = new CodePayload();
    }
}
