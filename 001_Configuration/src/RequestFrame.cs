namespace Configuration
{
    /// <summary>
    /// Argument of MessageHub.SendRequestFrame, whose body is hidden (Invoker); the members it
    /// carries are not known from any caller.
    /// </summary>
    internal sealed class RequestFrame
    {
    }
}
