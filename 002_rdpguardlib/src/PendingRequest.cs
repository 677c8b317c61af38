/// <summary>
/// Plain data for a request: key, host, path, secure flag, document and completion state.
/// </summary>
internal sealed class PendingRequest
{
    public string key;

    public string host;

    public string path;

    public bool isSecure;

    public Document document;

    public bool isComplete;
}
