/// <summary>
/// Process-wide copy of the value RuntimeSettings keeps in AstNode.
/// </summary>
public static class l
{
    public static int ast;
}
