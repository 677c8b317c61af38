/*
 * Appends timestamped UI log lines to ui.log in a given folder. Before a write would take the file
 * past 1 MiB, it renames the file to ui.old.log and starts a new one. An entry identical to the
 * previous one is not written again; it is only counted. The count is written as one summary line
 * when a different entry arrives, on Flush or ReadLog, or when a duplicate comes in 60 seconds or
 * more after the last write or flush. All file access and the suppression state are guarded by one
 * lock, and every public method swallows its own errors.
 */
using System;
using System.IO;
using System.Text;

namespace Configuration
{
    /// <summary>
    /// Persistent file log for the UI process. Repeated identical entries are counted and
    /// written as a single summary line instead of being logged again.
    /// </summary>
    internal sealed class LogFile
    {
        /// <summary>
        /// Longer text is cut and given " ... &lt;TRUNCATED&gt;", so a 300-character message is
        /// stored as its first 256 characters plus that suffix.
        /// </summary>
        private const int MaxMessageLength = 256;
        private const int MaxDetailsLength = 16000;
        /// <summary>
        /// 1,048,576 bytes. This is the rollover limit for ui.log and also the most
        /// ReadFileTail_NoLock reads from one file.
        /// </summary>
        private const long MaxFileSizeBytes = 1024 * 1024;
        private const int SuppressionWindowSeconds = 60;

        private static readonly Encoding Encoding = new UTF8Encoding(false);

        private readonly string directory;
        private readonly object gate;
        /// <summary>
        /// Measures time since the last line was written or the last summary was flushed. It is
        /// restarted by both, and the 60-second duplicate window is checked against it.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch suppressionTimer;

        /// <summary>
        /// Holds the full formatted entry, including the showMessageBox flag and the details. A
        /// duplicate must match all of these, not only the message.
        /// </summary>
        private string previousMessage;
        private long suppressedCount;
        /// <summary>
        /// Reset to the time of the most recent duplicate each time one is counted, so the summary
        /// shows when the last repeat arrived.
        /// </summary>
        private DateTime suppressedSince;

        public LogFile(string directory)
        {
            this.directory = directory;
            this.gate = new object();
            this.suppressionTimer = System.Diagnostics.Stopwatch.StartNew();
        }

        public void WriteEntry(string message, string details, bool showMessageBox)
        {
            try
            {
                string logStr = @"message=""" + Truncate(message, MaxMessageLength)
                    + @"""; showMessageBox=""" + showMessageBox.ToString()
                    + @"""; details=""" + Truncate(details, MaxDetailsLength);

                bool acquired = false;
                try
                {
                    // The ref-flag form of Enter lets the finally block release the lock only if
                    // it was actually taken.
                    System.Threading.Monitor.Enter(this.gate, ref acquired);

                    DateTime now = DateTime.UtcNow;
                    if (logStr == this.previousMessage)
                    {
                        // previousMessage is left unchanged here, so repeats go on being counted
                        // after a summary is flushed. Five identical entries in ten seconds write
                        // the first and count four, and the next different entry is preceded by
                        // "Suppressed 4 duplicate messages since ...".
                        this.suppressedCount++;
                        this.suppressedSince = now;
                        if (this.suppressionTimer.Elapsed >= TimeSpan.FromSeconds(SuppressionWindowSeconds))
                        {
                            this.FlushSuppressed_NoLock();
                        }
                        return;
                    }

                    // Any pending count is written before the new entry, so the summary stays in
                    // order.
                    this.FlushSuppressed_NoLock();

                    using (var process = System.Diagnostics.Process.GetCurrentProcess())
                    {
                        // Each line starts with the UTC time and the two Version values, followed
                        // by the process id and the entry.
                        string processInfo = string.Format("Msg:<{0}> UI:<{1}> Engine:<{2}> ",
                            now, Version.CultureProtection, Version.LongProtection);

                        this.AppendLine_NoLock(processInfo + string.Format("PID:<{0}> {1}", process.Id, logStr));

                        this.suppressionTimer.Restart();
                        this.previousMessage = logStr;
                        this.suppressedSince = now;
                    }
                }
                finally
                {
                    if (acquired)
                    {
                        System.Threading.Monitor.Exit(this.gate);
                    }
                }
            }
            catch
            {
                // Logging must never throw into the UI.
            }
        }

        public string ReadLog()
        {
            // Flush takes and releases the lock on its own. The lock is then taken again for the
            // read, so a summary pending before the call is included.
            this.Flush();

            try
            {
                bool acquired = false;
                try
                {
                    System.Threading.Monitor.Enter(this.gate, ref acquired);
                    // The newer file comes first, so the result can be up to about 2 MiB of text.
                    return this.ReadFileTail_NoLock("ui.log") + this.ReadFileTail_NoLock("ui.old.log");
                }
                finally
                {
                    if (acquired)
                    {
                        System.Threading.Monitor.Exit(this.gate);
                    }
                }
            }
            catch
            {
                // Any read error makes the caller see an empty log instead of an exception.
                return string.Empty;
            }
        }

        public void Flush()
        {
            try
            {
                bool acquired = false;
                try
                {
                    System.Threading.Monitor.Enter(this.gate, ref acquired);
                    this.FlushSuppressed_NoLock();
                }
                finally
                {
                    if (acquired)
                    {
                        System.Threading.Monitor.Exit(this.gate);
                    }
                }
            }
            catch
            {
            }
        }

        private void FlushSuppressed_NoLock()
        {
            if (this.suppressedCount == 0)
            {
                return;
            }
            this.AppendLine_NoLock(string.Format(
                "Suppressed {0} duplicate messages since {1}. ",
                this.suppressedCount, this.suppressedSince));
            this.suppressedCount = 0;
            // Restarting here starts a new 60-second window for the next batch of duplicates.
            this.suppressionTimer.Restart();
        }

        private void AppendLine_NoLock(string line)
        {
            System.IO.Directory.CreateDirectory(this.directory);

            byte[] data = Encoding.GetBytes(line + Environment.NewLine);

            string current = Path.Combine(this.directory, "ui.log");
            if (File.Exists(current))
            {
                long currentLength = new FileInfo(current).Length;
                // A single line larger than the limit is still written, into the new file.
                if (currentLength + data.Length > MaxFileSizeBytes)
                {
                    string archive = Path.Combine(this.directory, "ui.old.log");
                    // Only one archive is kept. Its previous contents are deleted when ui.log
                    // rolls over.
                    File.Delete(archive);
                    File.Move(current, archive);
                }
            }

            // FileShare.Read lets other handles read the file while this one appends.
            using (var stream = new FileStream(current, FileMode.Append, FileAccess.Write, FileShare.Read))
            {
                stream.Write(data, 0, data.Length);
            }
        }

        private string ReadFileTail_NoLock(string name)
        {
            string path = Path.Combine(this.directory, name);
            if (!File.Exists(path))
            {
                return string.Empty;
            }

            // ReadWrite and Delete sharing let the file stay open for reading while other handles
            // write to it or move it.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                // Caps a file at the last 1 MiB. If the file is smaller, the whole file is read.
                int wanted = (int)Math.Min(stream.Length, (long)MaxFileSizeBytes);
                stream.Seek(-wanted, SeekOrigin.End);

                byte[] buffer = new byte[wanted];
                int offset = 0;
                // Read may return fewer bytes than asked for, so it loops. If the stream ends
                // early it stops and decodes only what it got.
                while (offset < wanted)
                {
                    int read = stream.Read(buffer, offset, wanted - offset);
                    if (read <= 0)
                    {
                        break;
                    }
                    offset += read;
                }
                return Encoding.GetString(buffer, 0, offset);
            }
        }

        private static string Truncate(string value, int maxLength)
        {
            if (value == null || value.Length <= maxLength)
            {
                return value;
            }
            return value.Substring(0, maxLength) + " ... <TRUNCATED>";
        }
    }
}
