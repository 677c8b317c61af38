/*
 * Writes a file by first saving to a sibling path ending in ".tmp" and then swapping that file
 * into place. The target is either written completely or left as it was, and the temporary file is
 * removed afterwards whether or not the write succeeded.
 */
using System;
using System.Security;
using System.Security.AccessControl;
using System.IO;


internal static class AtomicFileWriter
{
    public static void WriteAllTextAtomic(string _file, string _data)
    {
        // Writes the text into the temporary path that ReplaceFileWith supplies, so the target
        // itself is never half-written.
        ReplaceFileWith(_file, (_tmpFile) => File.WriteAllText(_tmpFile, _data));
    }

    public static void ReplaceFileWith(string _file, Action<string> _save)
    {
        string _tmpFile = _file + ".tmp";
        try
        {
            _save(_tmpFile);
            // An existing target is swapped with File.Replace, with no backup copy kept. A missing
            // target is moved into place instead.
            if (File.Exists(_file))
                File.Replace(_tmpFile, _file, null);
            else
                File.Move(_tmpFile, _file);
        }
        finally
        {
            // On success the temporary file is already gone. After a failure this removes the
            // partial file. Any error while deleting is only logged, so it never hides an
            // exception from _save or the swap.
            Delete(_tmpFile);
        }
    }

    static private void Delete(string _path)
    {
        try
        {
            if (!File.Exists(_path)) return;
            File.Delete(_path);
        }
        catch (Exception _e)
        {
            ConsoleLineWriter.WriteLine(string.Format("File remove error for path '{0}': {1}", _path, _e));
        }
    }
}
