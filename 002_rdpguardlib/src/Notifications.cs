using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Error kinds of the settings stores and pipe commands.
/// </summary>
public enum ErrorCode
{
    a, b, c, d, e, f, g, h, i, j, k, l, m, n, o, q, r, s, y, aa,
    EntryNotFound, ForeignToken, InvalidState, MissingEntry, Rejected, StaleSnapshot, UnexpectedArgument
}

/// <summary>
/// An error with its kind (ce_) and arguments. c() gives the text sent to pipe clients and stored
/// with a task (JSON, as the configuration app's Payload reads it: errorCode, errorParams and
/// message); d() reads it back; a() / GetReport() build one from an exception.
/// </summary>
public sealed class ErrorKind
{
    public ErrorKind(ErrorCode code, params string[] args)
    {
        ce_ = code;
        Args = args ?? new string[0];
    }

    public ErrorCode ce_;

    public string[] Args;

    public string c() => JsonConvert.SerializeObject(new { errorCode = (int)ce_, errorParams = Args, message = string.Join(", ", Args) });

    public static ErrorKind d(string text)
    {
        var json = JObject.Parse(text);
        return new ErrorKind((ErrorCode)(int)json["errorCode"], json["errorParams"].ToObject<string[]>());
    }

    public static ErrorKind a(Exception ex) => ex is StoreException store && store.b != null ? store.b : new ErrorKind(ErrorCode.a, ex?.Message);

    public static ErrorKind GetReport(Exception ex) => a(ex);

    public ErrorKind GetSanitized(Func<string, string> sanitize) => new ErrorKind(ce_, Args.Select(x => sanitize(x)).ToArray());

    public override string ToString() => c();
}

/// <summary>
/// A store or command error of a known kind (b).
/// </summary>
public sealed class StoreException : Exception
{
    public StoreException(ErrorCode code, params string[] args) : base(code + (args != null && args.Length > 0 ? ": " + string.Join(", ", args) : string.Empty))
    {
        b = new ErrorKind(code, args);
    }

    public readonly ErrorKind b;
}

/// <summary>
/// When an action runs: Started (an address was blocked), Stopped (unblocked), Flushed (all
/// unblocked), Removed (a logon succeeded), Paged (alerts of a monitor).
/// </summary>
public enum ProviderKind
{
    Started, Stopped, Flushed, Removed, Paged, d, e, f, h
}

/// <summary>
/// The trigger of an action: its kind, its stored filter (Store) and its number (b).
/// </summary>
internal sealed class ActionTrigger
{
    public ProviderKind Kind;

    public object Store;

    public ProviderKind b => Kind;
}

/// <summary>
/// One notification action (rule): a name (Description), whether it is on, its trigger (Provider)
/// and the task it runs (Target). XML: &lt;rule enabled="" name="" trigger=""&gt; + task XML.
/// </summary>
internal sealed class SettingsEntry
{
    public bool Enabled = true;

    public string Description = string.Empty;

    public ActionTrigger Provider = new ActionTrigger();

    public BackgroundTask Target;

    public string ToReport()
    {
        return "<rule enabled=\"" + Enabled + "\" name=\"" + SecurityElement.Escape(Description) + "\" trigger=\"" + (int)Provider.Kind + "\">" + Target?.ToXml() + "</rule>";
    }

    public static SettingsEntry Parse(string xml)
    {
        var root = SafeXmlDocument.FromXml(xml).DocumentRoot;
        var task = root.ChildNodes.OfType<XmlElement>().FirstOrDefault();
        return new SettingsEntry
        {
            Enabled = !bool.TryParse(root.GetAttribute("enabled"), out var enabled) || enabled,
            Description = root.GetAttribute("name"),
            Provider = new ActionTrigger { Kind = int.TryParse(root.GetAttribute("trigger"), out var kind) ? (ProviderKind)kind : ProviderKind.Started },
            Target = task == null ? null : BackgroundTask.Parse(task.OuterXml)
        };
    }
}

/// <summary>
/// The actions as a client gets and sends them, with the token of the store they came from.
/// </summary>
internal sealed class ElementSnapshot
{
    public ElementSnapshot(SettingsEntry[] elements)
    {
        Elements = elements;
    }

    public SettingsEntry[] Elements;

    public string Token;

    public string ToXml() => "<snapshot token=\"" + SecurityElement.Escape(Token ?? string.Empty) + "\">" + string.Join(string.Empty, Elements.Select(x => x.ToReport())) + "</snapshot>";

    public static ElementSnapshot FromXml(string xml)
    {
        var root = SafeXmlDocument.FromXml(xml).DocumentRoot;
        return new ElementSnapshot(root.ChildNodes.OfType<XmlElement>().Select(x => SettingsEntry.Parse(x.OuterXml)).ToArray())
        {
            Token = root.HasAttribute("token") ? root.GetAttribute("token") : null
        };
    }
}

/// <summary>
/// A mail account used by mail actions: id, name (h), server, port, TLS, user, password (f) and the
/// password's protection rule (g).
/// </summary>
internal sealed class CacheEntry3
{
    public string ItemId = IdHelpers.Ids.GenerateShortId();

    public string h = string.Empty;

    public string Host = string.Empty;

    public int Port = 25;

    public bool Secure;

    public string UserName = string.Empty;

    public string f = string.Empty;

    public ValueRule g;

    public void SendMail(MailMessage message)
    {
        using (var client = new SmtpClient(Host, Port) { EnableSsl = Secure })
        {
            if (!string.IsNullOrEmpty(UserName))
            {
                client.Credentials = new NetworkCredential(UserName, f);
            }
            client.Send(message);
        }
    }

    public string b()
    {
        return "<entry id=\"" + SecurityElement.Escape(ItemId) + "\" name=\"" + SecurityElement.Escape(h) + "\" host=\"" + SecurityElement.Escape(Host) +
               "\" port=\"" + Port + "\" secure=\"" + Secure + "\" user=\"" + SecurityElement.Escape(UserName) + "\" password=\"" + SecurityElement.Escape(f) + "\">" +
               g?.ToXml() + "</entry>";
    }

    public static CacheEntry3 c(string xml)
    {
        var root = SafeXmlDocument.FromXml(xml).DocumentRoot;
        var rule = root.ChildNodes.OfType<XmlElement>().FirstOrDefault();
        return new CacheEntry3
        {
            ItemId = root.GetAttribute("id"),
            h = root.GetAttribute("name"),
            Host = root.GetAttribute("host"),
            Port = int.TryParse(root.GetAttribute("port"), out var port) ? port : 25,
            Secure = bool.TryParse(root.GetAttribute("secure"), out var secure) && secure,
            UserName = root.GetAttribute("user"),
            f = root.GetAttribute("password"),
            g = rule == null ? null : ValueRule.FromXml(rule)
        };
    }
}

/// <summary>
/// Base of the actions that send a request: Pattern is the address, Mode the method (0 GET, 1 POST),
/// Source the body sent when UsesSource is set.
/// </summary>
public abstract class PatternTask : BackgroundTask
{
    public string Pattern = string.Empty;

    public int Mode;

    public bool UsesSource;

    public string Source = string.Empty;
}

/// <summary>
/// Web request action; l is its body (a secret kept in the protected store), alq the body's rule.
/// </summary>
public sealed class bu : PatternTask
{
    internal ValueRule alq;

    public string l
    {
        get { return Source; }
        set { Source = value; }
    }

    protected override string Description => Pattern;

    internal override TaskCategory Kind => TaskCategory.b;

    protected override void Do()
    {
        var request = (HttpWebRequest)WebRequest.Create(ExpandTokens(Pattern));
        request.Method = Mode == 1 ? "POST" : "GET";
        if (Mode == 1 && UsesSource)
        {
            var body = Encoding.UTF8.GetBytes(ExpandTokens(Source));
            request.ContentLength = body.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
        }
        using (request.GetResponse())
        {
        }
    }

    protected override string SerializeTaskDetails() =>
        "<pattern>" + SecurityElement.Escape(Pattern) + "</pattern><mode>" + Mode + "</mode><usesource>" + UsesSource + "</usesource><source>" + SecurityElement.Escape(Source) + "</source>";

    protected override BackgroundTask DeserializeTask(string xml)
    {
        var root = SafeXmlDocument.FromXml(xml).DocumentRoot;
        return new bu
        {
            Pattern = root["pattern"]?.InnerText ?? string.Empty,
            Mode = int.TryParse(root["mode"]?.InnerText, out var mode) ? mode : 0,
            UsesSource = bool.TryParse(root["usesource"]?.InnerText, out var uses) && uses,
            Source = root["source"]?.InnerText ?? string.Empty
        };
    }

    protected override void ToHRDictInternal(Dictionary<string, object> dictionary, bool humanReadable = true)
    {
        dictionary[nameof(Pattern)] = Pattern;
        dictionary[nameof(Mode)] = Mode;
        dictionary[nameof(UsesSource)] = UsesSource;
        dictionary[nameof(Source)] = Source;
    }

    protected override void FromHRDictInternal(Dictionary<string, object> dictionary)
    {
        if (dictionary.TryGetValue(nameof(Pattern), out var pattern)) Pattern = pattern?.ToString() ?? string.Empty;
        if (dictionary.TryGetValue(nameof(Mode), out var mode)) Mode = Convert.ToInt32(mode);
        if (dictionary.TryGetValue(nameof(UsesSource), out var uses)) UsesSource = Convert.ToBoolean(uses);
        if (dictionary.TryGetValue(nameof(Source), out var source)) Source = source?.ToString() ?? string.Empty;
    }
}

/// <summary>
/// Base of the actions that run a program: Source is the command line.
/// </summary>
public abstract class PathTask : BackgroundTask
{
    public string Source = string.Empty;
}

/// <summary>
/// Program action; h is its command line (kept in the protected store), alq its rule.
/// </summary>
public sealed class bs : PathTask
{
    internal ValueRule alq;

    public string h
    {
        get { return Source; }
        set { Source = value; }
    }

    protected override string Description => Source;

    internal override TaskCategory Kind => TaskCategory.d;

    protected override void Do()
    {
        var line = ExpandTokens(Source).Trim();
        string file = line, arguments = string.Empty;
        if (line.StartsWith("\""))
        {
            var end = line.IndexOf('"', 1);
            file = end > 0 ? line.Substring(1, end - 1) : line.Trim('"');
            arguments = end > 0 ? line.Substring(end + 1).Trim() : string.Empty;
        }
        else if (line.IndexOf(' ') > 0)
        {
            file = line.Substring(0, line.IndexOf(' '));
            arguments = line.Substring(line.IndexOf(' ') + 1);
        }
        using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, CreateNoWindow = true }))
        {
            process?.WaitForExit(60000);
        }
    }

    protected override string SerializeTaskDetails() => "<source>" + SecurityElement.Escape(Source) + "</source>";

    protected override BackgroundTask DeserializeTask(string xml) => new bs { Source = SafeXmlDocument.FromXml(xml).DocumentRoot["source"]?.InnerText ?? string.Empty };

    protected override void ToHRDictInternal(Dictionary<string, object> dictionary, bool humanReadable = true) => dictionary[nameof(Source)] = Source;

    protected override void FromHRDictInternal(Dictionary<string, object> dictionary)
    {
        if (dictionary.TryGetValue(nameof(Source), out var source)) Source = source?.ToString() ?? string.Empty;
    }
}

/// <summary>
/// A checksum: the expected value of a file's hash.
/// </summary>
public sealed class ChecksumValue
{
    public string Value;
}

/// <summary>
/// Base of the actions that check a file: Source is the file, Checksum its expected SHA-256.
/// </summary>
public abstract class ChecksumTask : BackgroundTask
{
    public string Source = string.Empty;

    public ChecksumValue Checksum;
}

/// <summary>
/// Checksum action; e is the file path (kept in the protected store), alq its rule. It fails when the
/// file's SHA-256 differs from the expected value.
/// </summary>
public sealed class br : ChecksumTask
{
    internal ValueRule alq;

    public string e
    {
        get { return Source; }
        set { Source = value; }
    }

    protected override string Description => Source;

    internal override TaskCategory Kind => TaskCategory.e;

    protected override void Do()
    {
        using (var sha = System.Security.Cryptography.SHA256.Create())
        using (var stream = File.OpenRead(ExpandTokens(Source)))
        {
            var hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
            if (Checksum?.Value != null && !string.Equals(hash, Checksum.Value, StringComparison.OrdinalIgnoreCase))
            {
                throw new StoreException(ErrorCode.Rejected, Source);
            }
        }
    }

    protected override string SerializeTaskDetails() => "<source>" + SecurityElement.Escape(Source) + "</source><checksum>" + SecurityElement.Escape(Checksum?.Value ?? string.Empty) + "</checksum>";

    protected override BackgroundTask DeserializeTask(string xml)
    {
        var root = SafeXmlDocument.FromXml(xml).DocumentRoot;
        var value = root["checksum"]?.InnerText;
        return new br { Source = root["source"]?.InnerText ?? string.Empty, Checksum = string.IsNullOrEmpty(value) ? null : new ChecksumValue { Value = value } };
    }

    protected override void ToHRDictInternal(Dictionary<string, object> dictionary, bool humanReadable = true)
    {
        dictionary[nameof(Source)] = Source;
        dictionary[nameof(Checksum)] = Checksum?.Value;
    }

    protected override void FromHRDictInternal(Dictionary<string, object> dictionary)
    {
        if (dictionary.TryGetValue(nameof(Source), out var source)) Source = source?.ToString() ?? string.Empty;
        if (dictionary.TryGetValue(nameof(Checksum), out var sum) && sum != null) Checksum = new ChecksumValue { Value = sum.ToString() };
    }
}

/// <summary>
/// Message telling a client a task's state (aq) and failure (ar); c() is its text.
/// </summary>
public sealed class ControlMessage : BackgroundTask
{
    public Toggle aq;

    public ErrorKind ar;

    public string c() => (int)aq + "|" + (ar?.c() ?? string.Empty);

    protected override string Description => nameof(ControlMessage);

    internal override TaskCategory Kind => TaskCategory.c;

    protected override void Do()
    {
    }

    protected override string SerializeTaskDetails() => string.Empty;

    protected override BackgroundTask DeserializeTask(string xml) => new ControlMessage();

    protected override void ToHRDictInternal(Dictionary<string, object> dictionary, bool humanReadable = true)
    {
    }

    protected override void FromHRDictInternal(Dictionary<string, object> dictionary)
    {
    }
}

/// <summary>
/// Mail accounts as exported to and imported from a client (pipe 128/130): the entries (avh) and
/// the store they belong to (avi). a() gives the XML, b() reads it.
/// </summary>
internal sealed class EntryBundle
{
    public EntryBundle(CacheEntry3[] entries)
    {
        avh = entries ?? new CacheEntry3[0];
    }

    public CacheEntry3[] avh;

    public string avi;

    public string a() => "<bundle store=\"" + SecurityElement.Escape(avi ?? string.Empty) + "\">" + string.Join(string.Empty, avh.Select(x => x.b())) + "</bundle>";

    public static EntryBundle b(string xml)
    {
        var root = SafeXmlDocument.FromXml(xml).DocumentRoot;
        return new EntryBundle(root.ChildNodes.OfType<XmlElement>().Select(x => CacheEntry3.c(x.OuterXml)).ToArray()) { avi = root.GetAttribute("store") };
    }
}

/// <summary>
/// Stored filter of a "removed" action: event-field patterns (Payload) whose matches are not sent.
/// </summary>
internal sealed class Base64Credential
{
    public string Payload = string.Empty;
}

/// <summary>
/// Stored settings of a "paged" action: send when Count alerts came within Minutes (the same address
/// counts once), and at most once per Minutes; Payload holds field patterns that are not counted.
/// </summary>
internal sealed class ScriptedCredential
{
    public int Count = 1;

    public int Minutes = 60;

    public string Payload = string.Empty;
}

/// <summary>
/// Decides when a paged action fires, from the alerts of the monitors.
/// </summary>
internal sealed class ScriptedTrigger
{
    private readonly ScriptedCredential settings;

    private readonly Dictionary<string, DateTime> seen = new Dictionary<string, DateTime>();

    private DateTime lastFired = DateTime.MinValue;

    public ScriptedTrigger(ScriptedCredential settings)
    {
        this.settings = settings ?? new ScriptedCredential();
    }

    public bool ShouldFire(Alert alert, Dictionary<string, string> metadata, bool force, DateTime utcNow)
    {
        if (new EventFilter(settings.Payload).IsFiltered(metadata))
        {
            return false;
        }
        var window = TimeSpan.FromMinutes(Math.Max(1, settings.Minutes));
        foreach (var key in seen.Where(x => utcNow - x.Value > window).Select(x => x.Key).ToArray())
        {
            seen.Remove(key);
        }
        seen[alert.Address?.ToString() ?? string.Empty] = utcNow;
        if (!force && (seen.Count < Math.Max(1, settings.Count) || utcNow - lastFired < window))
        {
            return false;
        }
        lastFired = utcNow;
        seen.Clear();
        return true;
    }
}
