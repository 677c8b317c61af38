using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Service log: each line goes to the log file in the settings folder and to the console, is kept in
/// memory for the pipe's log request (208), and is raised through <see cref="a"/> so that connected
/// clients get it pushed (210). i, Info and Message write information, j and Error errors, k, l and m
/// diagnostic lines.
/// </summary>
internal static class Logger
{
    private const int MaxEntries = 1000;

    private static readonly object SyncRoot = new object();

    private static readonly List<CacheEntry4> Recent = new List<CacheEntry4>();

    /// <summary>
    /// Raised with every new log line.
    /// </summary>
    public static event EventHandler<EntriesEventArgs> a;

    public static CacheEntry4[] Entries
    {
        get { lock (SyncRoot) { return Recent.ToArray(); } }
    }

    /// <summary>
    /// The folder the log file is written to.
    /// </summary>
    public static System.IO.DirectoryInfo eq_ => new System.IO.DirectoryInfo(ServiceSettings2.InstanceIfCreated?.FolderPath ?? SecureFileOps.AppDataRoot);

    public static CacheEntry4[] es_ => Entries;

    public static void Info(string text) => Write(Phase.Value0, text);

    public static void Message(string text) => Write(Phase.Value0, text);

    public static void Warn(string text) => Write(Phase.Value1, text);

    public static void Warning(string text) => Write(Phase.Value1, text);

    public static void Error(string text) => Write(Phase.Value2, text);

    public static void Exception(string text) => Write(Phase.Value2, text);

    public static void Debug(string text) => Write(Phase.Value3, text);

    public static void Trace(string text) => Write(Phase.Value3, text);

    public static void Verbose(string text) => Write(Phase.Value3, text);

    public static void i(string text) => Info(text);

    public static void j(string text) => Error(text);

    public static void k(string text) => Debug(text);

    public static void l(string text) => Debug(text);

    public static void m(string text) => Debug(text);

    /// <summary>
    /// Appends entries sent by a client (pipe 210) to the log.
    /// </summary>
    public static void Append(CacheEntry4[] entries)
    {
        foreach (var entry in entries)
        {
            Add(entry);
        }
    }

    public static void h(CacheEntry4[] entries) => Append(entries);

    private static void Write(Phase kind, string text)
    {
        Add(new CacheEntry4(kind, text ?? string.Empty));
    }

    private static void Add(CacheEntry4 entry)
    {
        if (entry == null || entry.IsEmpty)
        {
            return;
        }

        var line = entry.ToString();
        lock (SyncRoot)
        {
            Recent.Add(entry);
            if (Recent.Count > MaxEntries)
            {
                Recent.RemoveAt(0);
            }

            try
            {
                Console.WriteLine(line);
                var folder = ServiceSettings2.InstanceIfCreated?.FolderPath;
                if (!string.IsNullOrEmpty(folder))
                {
                    File.AppendAllText(Path.Combine(folder, LogFileName), line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // A log line that cannot be written is dropped; logging never stops the caller.
            }
        }

        a?.Invoke(null, new EntriesEventArgs(new[] { entry }));
    }

    public static string LogFileName = "service.log";
}
