using System.IO;
using System.Text;

namespace Configuration
{
    /// <summary>
    /// Writes a file through a temporary file in the same folder, so readers see either the old
    /// or the new content, never a partial one.
    /// </summary>
    internal static class AtomicFile
    {
        public static void WriteAtomic(string path, string content)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(directory);
            string temp = Path.Combine(directory, Path.GetFileName(path) + ".tmp");
            File.WriteAllText(temp, content, Encoding.UTF8);
            if (File.Exists(path))
                File.Replace(temp, path, null);
            else
                File.Move(temp, path);
        }
    }
}
