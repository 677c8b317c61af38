/*
 * Tracks files in one directory and returns only the lines added since they were last read. The
 * constructor records the current size of every matching file, so content present at startup is
 * skipped. Each GetLines call lists the matching files and drops state for vanished ones. It then
 * reads each file whose size differs from the recorded one through a per-file TailReader and
 * stores the new size. Subclasses may override IsIncluded, which is asked about a file after a
 * non-empty read until it passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal class FileLineCache
{
    /// <summary>
    /// Null by default, which MatchesAny treats as excluding nothing.
    /// </summary>
    public string[] ExcludePatterns;
    private string rootPath;
    public string RootPath
    {
        get { return rootPath; }
        private set { rootPath = value; }
    }

    private Dictionary<string, TailReader> readers = new Dictionary<string, TailReader>();

    /// <summary>
    /// Field initialisers run before the constructor body, so this default is already set when the
    /// constructor first scans the directory.
    /// </summary>
    public string[] IncludePatterns = new string[] { StringTable.bj(60070) };

    #region Private Variables
    /// <summary>
    /// Last length seen per full path. A missing entry means the file appeared after startup.
    /// </summary>
    private Dictionary<string, long> fileSizes = new Dictionary<string, long>();
    /// <summary>
    /// Files whose IsIncluded check passed. A file that fails is asked again on its next non-empty
    /// read.
    /// </summary>
    private readonly HashSet<string> verifiedFiles = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
    #endregion

    #region Plugin Constructor
    public FileLineCache(string path)
    {
        RootPath = path;
        // No sizes are known yet, so every matching file counts as changed and gets its size
        // recorded.
        EnumerableExtensions.ForEach(GetChangedFiles(RootPath, IncludePatterns, ExcludePatterns), new Action<FileInfo>(RememberSize));
    }
    #endregion

    #region Private Class Methods

    private FileInfo[] GetChangedFiles(string directory, string[] includePatterns, string[] excludePatterns)
    {
        var changed = new FileInfo[] { };

        try
        {
            var files = new DirectoryInfo(directory).EnumerateFiles().Where(delegate (FileInfo file)
            {
                return (MatchesAny(file.Name, includePatterns) && !MatchesAny(file.Name, excludePatterns));
            }).ToArray<FileInfo>();

            PruneRemoved(files.Select(file => file.FullName).ToArray<string>());

            EnumerableExtensions.ForEach(files, delegate (FileInfo file)
            {
                // Refresh reloads Length from disk, so the size comparison below sees current
                // values rather than cached ones.
                file.Refresh();
            });

            // This should effectively only include new or modified files.
            changed = files.Where(delegate (FileInfo file)
            {
                var knownSize = default(long);
                // A missing entry compares against -1, which no file length equals, so unseen
                // files always count as changed. A file that shrank also counts as changed.
                return (file.Length != (this.fileSizes.TryGetValue(file.FullName, out knownSize) ? knownSize : -1L));
            }).ToArray<FileInfo>();
        }
        catch (Exception ex)
        {
            // Any failure, such as a missing directory, is logged and yields no changed files.
            Logger.j(string.Format(StringTable.bj(60139), StringTable.bj(60222), directory, ex));
        }
        return changed;
    }

    /// <summary>
    /// Remove all file that were removed from the watched directory.
    /// </summary>
    private void PruneRemoved(string[] paths)
    {
        var kept = new HashSet<string>(paths, StringComparer.InvariantCultureIgnoreCase);
        // Files now filtered out by the patterns are dropped too. A file that reappears later
        // starts again with offset -1.
        foreach (var path in fileSizes.Keys.Where(p => !kept.Contains(p)).ToArray())
        {
            fileSizes.Remove(path);
        }

        foreach (var path in readers.Keys.Where(p => !kept.Contains(p)).ToArray())
        {
            readers.Remove(path);
        }

        foreach (var path in verifiedFiles.Where(p => !kept.Contains(p)).ToArray())
        {
            verifiedFiles.Remove(path);
        }
    }

    private static bool MatchesAny(string path, string[] patterns)
    {
        if (EnumerableExtensions.IsNullOrEmpty(patterns))
        {
            return false;
        }

        string fileName = Path.GetFileName(path) ?? string.Empty;
        for (int i = 0; i < patterns.Length; i++)
        {
            string pattern = patterns[i];
            if (pattern != null && new WildcardMatcher(pattern, true).IsMatch(fileName))
            {
                return true;
            }
        }
        return false;
    }

    protected virtual bool IsIncluded(TailReader reader)
    {
        return true;
    }

    public string[] GetLines()
    {
        return this.GetChangedFiles(this.RootPath, this.IncludePatterns, this.ExcludePatterns)
            .Select<FileInfo, string[]>(new Func<FileInfo, string[]>(this.ReadFile)).SelectMany(lines => lines).
            ToArray<string>();
    }

    /// <summary>
    /// Reads the file contents and returns the collected events since last read.
    /// </summary>
    private string[] ReadLines(string path, long size)
    {
        var lines = new string[] { };

        try
        {
            TailReader reader;
            this.readers.TryGetValue(path, out reader);

            if (reader == null)
            {
                Logger.i(StringTable.bj(55446) + path);
                long knownSize;
                // -1 marks a file unknown at startup. Only then, and only if the reader reports it
                // recent, is the whole file read before the new lines.
                var offset = (this.fileSizes.TryGetValue(path, out knownSize) ? knownSize : -1L);

                this.readers.Add(path, reader = new TailReader(path, offset));

                if (offset < 0L && reader.IsRecent)
                {
                    lines = reader.ReadAllLines();
                }
            }

            lines = lines.Concat(reader.ReadNewLines()).ToArray<string>();
            if (lines.Any<string>())
            {
                if (!this.verifiedFiles.Contains(path))
                {
                    // The lines are returned whether or not this check passes. A failure is only
                    // logged.
                    if (this.IsIncluded(reader))
                    {
                        this.verifiedFiles.Add(path);
                    }
                    else
                    {
                        Logger.j(StringTable.bj(55466) + path);
                    }
                }
            }

            // The size is stored only after a successful read. On an exception the old size stays,
            // so the file is tried again on the next call.
            fileSizes[path] = size;
        }
        catch (Exception ex)
        {
            Logger.j(string.Format(StringTable.bj(55533), StringTable.bj(55643), path, ex));
        }

        return lines;
    }

    private void RememberSize(FileInfo file)
    {
        fileSizes[file.FullName] = file.Length;
    }

    private string[] ReadFile(FileInfo file)
    {
        return ReadLines(file.FullName, file.Length);
    }
    #endregion
}
