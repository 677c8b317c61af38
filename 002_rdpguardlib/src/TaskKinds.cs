global using TaskCategory = bj;

/// <summary>
/// Kind of a notification action: a mail, b web request, c service control message, d program,
/// e checksum request. SendMailTask and the task registry call it TaskCategory.
/// </summary>
public enum bj
{
    a = 0,
    b = 1,
    c = 2,
    d = 3,
    e = 4,
    f = 5,
    Notification = a
}

public abstract partial class BackgroundTask
{
    internal abstract TaskCategory Kind { get; }
}
