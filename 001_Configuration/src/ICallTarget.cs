/*
 * Contract for a size, read-only and enabled flags, and Invoke with an argument array.
 */
namespace Configuration;
internal interface ICallTarget
{
    long Size { get; }

    bool IsReadOnly { get; }

    bool IsEnabled { get; }

    object Invoke(object target, object[] args);
}
