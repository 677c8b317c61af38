/// <summary>
/// Fields only: host, token, user, region, path, size in bytes, checksum and active state.
/// </summary>
internal sealed class Record
{
    public string host;

    public string token;

    public string user;

    public string region;

    public string path;

    public long sizeBytes;

    public string checksum;

    public bool isActive;
}
