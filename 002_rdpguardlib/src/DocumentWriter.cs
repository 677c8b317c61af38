/*
 * Stores a full path resolved at construction, plus optional directory security settings for that
 * location.
 */
using System.IO;
using System.Security.AccessControl;

internal sealed class DocumentWriter
{
    private readonly DirectorySecurity security;

    private readonly string filePath;

    public DocumentWriter(string path, DirectorySecurity security = null)
    {
        filePath = Path.GetFullPath(path);
        this.security = security;
    }
}
