/// <summary>
/// Exposes an enabled flag alongside an Alert-typed Details property.
/// </summary>
interface IStatusSource
{
    bool IsEnabled { get; }

    Alert Details { get; }
}
