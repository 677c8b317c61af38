#pragma warning disable CA1812
internal abstract class ValueCommandBase : ConvertCommandBase
{
    protected override bool AllowsEmpty
    {
        get
        {
            return true;
        }
    }
}
