/// <summary>
/// Declares an identifier, two state flags and an untyped Invoke over a target and an argument
/// array.
/// </summary>
interface IInvocable
{
    long Identifier { get; }

    bool IsReady { get; }

    bool IsOpen { get; }

    object Invoke(object target, object[] arguments);
}
