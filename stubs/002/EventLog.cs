// Stand-in for the Windows Event Log reader API (System.Diagnostics.Eventing.Reader), which Mono does not
// have. Each log is a folder under the event-log root (environment variable EVENTLOG_STANDIN_DIR, default
// "eventlog" in the temporary folder); each event is one XML file in the form EventRecord.ToXml gives
// (<Event><System>...<EventID/>...</System><EventData>...</EventData></Event>). Files are read in name order.
// A query is honoured only for the event ids it names ("EventID=n"); any other query returns every event
// of the log. A watcher reports the files that appear after it is enabled.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1,
        FilePath = 2
    }

    public static class EventLogStandIn
    {
        public static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("EVENTLOG_STANDIN_DIR");
                return string.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "eventlog") : root;
            }
        }

        public static string LogFolder(string logName)
        {
            var name = string.Concat((logName ?? string.Empty).Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '/' || c == '\\' ? '_' : c));
            return Path.Combine(Root, name);
        }

        /// <summary>
        /// Adds an event (its XML) to a log; returns the file written.
        /// </summary>
        public static string Write(string logName, string xml)
        {
            var folder = LogFolder(logName);
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, DateTime.UtcNow.Ticks.ToString("D20", CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N") + ".xml");
            var temp = file + ".tmp";
            File.WriteAllText(temp, xml);
            File.Move(temp, file);
            return file;
        }

        /// <summary>
        /// Every event of a log, oldest first.
        /// </summary>
        public static EventRecord[] Read(string logName)
        {
            var list = new List<EventRecord>();
            using (var reader = new EventLogReader(new EventLogQuery(logName, PathType.LogName)))
            {
                for (var record = reader.ReadEvent(); record != null; record = reader.ReadEvent())
                {
                    list.Add(record);
                }
            }
            return list.ToArray();
        }

        internal static string[] Files(string logName)
        {
            var folder = LogFolder(logName);
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).ToArray() : new string[0];
        }

        internal static int[] QueryIds(string query)
        {
            return Regex.Matches(query ?? string.Empty, @"EventID\s*=\s*(\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
        }
    }

    public class EventLogQuery
    {
        public EventLogQuery(string path, PathType pathType) : this(path, pathType, null)
        {
        }

        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            PathType = pathType;
            Query = query;
        }

        public string Path { get; }

        public PathType PathType { get; }

        public string Query { get; }

        public bool ReverseDirection { get; set; }

        internal bool Matches(EventRecord record)
        {
            var ids = EventLogStandIn.QueryIds(Query);
            return ids.Length == 0 || ids.Contains(record.Id);
        }
    }

    public class EventProperty
    {
        internal EventProperty(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class EventRecord : IDisposable
    {
        private readonly string xml;

        internal EventRecord(string xml, long recordId)
        {
            this.xml = xml;
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            var system = Child(doc.DocumentElement, "System");
            Id = int.TryParse(Child(system, "EventID")?.InnerText, out var id) ? id : 0;
            ProviderName = Child(system, "Provider")?.GetAttribute("Name");
            Level = byte.TryParse(Child(system, "Level")?.InnerText, out var level) ? level : (byte?)null;
            var created = Child(system, "TimeCreated")?.GetAttribute("SystemTime");
            TimeCreated = DateTime.TryParse(created, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var time) ? time.ToLocalTime() : (DateTime?)null;
            RecordId = long.TryParse(Child(system, "EventRecordID")?.InnerText, out var rid) ? rid : recordId;
            var activity = Child(system, "Correlation")?.GetAttribute("ActivityID");
            ActivityId = Guid.TryParse(activity, out var guid) ? guid : (Guid?)null;
            LogName = Child(system, "Channel")?.InnerText;
            MachineName = Child(system, "Computer")?.InnerText;
            var data = Child(doc.DocumentElement, "EventData");
            Properties = data == null ? new List<EventProperty>() : data.ChildNodes.OfType<XmlElement>().Select(e => new EventProperty(e.InnerText)).ToList();
        }

        private static XmlElement Child(XmlElement parent, string name) => parent?.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == name);

        public int Id { get; }

        public long? RecordId { get; }

        public Guid? ActivityId { get; }

        public DateTime? TimeCreated { get; }

        public string ProviderName { get; }

        public byte? Level { get; }

        public string LevelDisplayName => Level.HasValue ? Level.Value.ToString(CultureInfo.InvariantCulture) : null;

        public string LogName { get; }

        public string MachineName { get; }

        public IList<EventProperty> Properties { get; }

        public string ToXml() => xml;

        public string FormatDescription() => string.Join(" ", Properties.Select(p => p.Value));

        public void Dispose()
        {
        }
    }

    public class EventRecordWrittenEventArgs : EventArgs
    {
        internal EventRecordWrittenEventArgs(EventRecord record, Exception exception)
        {
            EventRecord = record;
            EventException = exception;
        }

        public EventRecord EventRecord { get; }

        public Exception EventException { get; }
    }

    public class EventLogReader : IDisposable
    {
        private readonly Queue<EventRecord> records;

        public EventLogReader(EventLogQuery query)
        {
            var files = EventLogStandIn.Files(query.Path);
            var list = new List<EventRecord>();
            for (var i = 0; i < files.Length; i++)
            {
                var record = Load(files[i], i + 1);
                if (record != null && query.Matches(record))
                {
                    list.Add(record);
                }
            }
            if (query.ReverseDirection)
            {
                list.Reverse();
            }
            records = new Queue<EventRecord>(list);
        }

        internal static EventRecord Load(string file, long recordId)
        {
            try
            {
                return new EventRecord(File.ReadAllText(file), recordId);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public EventRecord ReadEvent() => records.Count > 0 ? records.Dequeue() : null;

        public EventRecord ReadEvent(TimeSpan timeout) => ReadEvent();

        public void Dispose()
        {
        }
    }

    public class EventLogWatcher : IDisposable
    {
        private readonly EventLogQuery query;

        private readonly HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);

        private Timer timer;

        private long count;

        public EventLogWatcher(EventLogQuery query)
        {
            this.query = query;
        }

        public event EventHandler<EventRecordWrittenEventArgs> EventRecordWritten;

        public bool Enabled
        {
            get { return timer != null; }
            set
            {
                if (value && timer == null)
                {
                    foreach (var file in EventLogStandIn.Files(query.Path))
                    {
                        seen.Add(file);
                    }
                    count = seen.Count;
                    timer = new Timer(_ => Poll(), null, 250, 250);
                }
                else if (!value && timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        private void Poll()
        {
            if (!Monitor.TryEnter(seen))
            {
                return;
            }
            try
            {
                foreach (var file in EventLogStandIn.Files(query.Path))
                {
                    if (!seen.Add(file))
                    {
                        continue;
                    }
                    var record = EventLogReader.Load(file, ++count);
                    if (record != null && query.Matches(record))
                    {
                        EventRecordWritten?.Invoke(this, new EventRecordWrittenEventArgs(record, null));
                    }
                }
            }
            catch (Exception ex)
            {
                EventRecordWritten?.Invoke(this, new EventRecordWrittenEventArgs(null, ex));
            }
            finally
            {
                Monitor.Exit(seen);
            }
        }

        public void Dispose()
        {
            Enabled = false;
        }
    }

    public class EventLogSession
    {
        public static EventLogSession GlobalSession { get; } = new EventLogSession();

        public IEnumerable<string> GetLogNames()
        {
            var root = EventLogStandIn.Root;
            return Directory.Exists(root) ? Directory.GetDirectories(root).Select(Path.GetFileName).ToArray() : new string[0];
        }
    }
}
