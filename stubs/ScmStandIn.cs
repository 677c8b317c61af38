// Stand-in for the Windows service control manager's database and its start/stop, shared by 001
// (stubs/001/ServiceController.cs) and 002 (stubs/002/ScmServiceController.cs, ScmInstaller.cs), so
// both see the same services.
//
// State: one file per installed service, <dir>/<service name>.json, where <dir> is the environment
// variable SCM_STANDIN_DIR or <temp>/scm-standin. The file holds {"BinaryPath": "...",
// "ProcessId": n} and what the installer registered (display name, start type, account,
// dependencies). Start runs the program of the binary path under mono-service (in the foreground of
// a child process, so its process id is the service's; its output goes to <dir>/<name>.log) and
// records the id; Stop sends SIGTERM, which mono-service turns into OnStop. A service whose process
// is gone reads as Stopped. Dependencies are recorded only: the services named there are Windows'
// own and have no stand-in.
//
// Names: the programs name their service by hidden strings, placeholders here ("s" + number, a
// different one at each call site), while the installer registers it under its ServiceName. A
// placeholder name that is not registered itself stands for the service an installer registered
// (RegisteredBy set), when there is exactly one.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

internal static class ScmStandIn
{
    internal sealed class State
    {
        public string BinaryPath;
        public int ProcessId;
        public bool StopRequested;
        public string DisplayName;
        public string Description;
        public string StartType;
        public string Account;
        public string[] ServicesDependedOn;
        public string RegisteredBy;
    }

    public static string StateDirectory =>
        Environment.GetEnvironmentVariable("SCM_STANDIN_DIR") ?? Path.Combine(Path.GetTempPath(), "scm-standin");

    private static string StatePath(string name) => Path.Combine(StateDirectory, name + ".json");

    public static bool Exists(string name) => File.Exists(StatePath(name));

    public static string Resolve(string name)
    {
        if (name == null || Exists(name) || !Regex.IsMatch(name, @"^s\d+$") || !Directory.Exists(StateDirectory))
            return name;
        string[] installed = Directory.GetFiles(StateDirectory, "*.json")
            .Where(f => JsonConvert.DeserializeObject<State>(File.ReadAllText(f))?.RegisteredBy != null).ToArray();
        return installed.Length == 1 ? Path.GetFileNameWithoutExtension(installed[0]) : name;
    }

    /// <summary>
    /// Throws InvalidOperationException when the service is not installed, as the framework's
    /// ServiceController does.
    /// </summary>
    public static State Load(string name)
    {
        if (!Exists(name))
            throw new InvalidOperationException("Service " + name + " was not found on computer '.'.", new Win32Exception(1060));
        return JsonConvert.DeserializeObject<State>(File.ReadAllText(StatePath(name))) ?? new State();
    }

    public static void Save(string name, State state)
    {
        Directory.CreateDirectory(StateDirectory);
        File.WriteAllText(StatePath(name), JsonConvert.SerializeObject(state, Formatting.Indented));
    }

    public static void Delete(string name)
    {
        Load(name);
        File.Delete(StatePath(name));
    }

    public static ServiceControllerStatus GetStatus(string name)
    {
        State state = Load(name);
        if (!IsAlive(state.ProcessId))
            return ServiceControllerStatus.Stopped;
        return state.StopRequested ? ServiceControllerStatus.StopPending : ServiceControllerStatus.Running;
    }

    /// <summary>
    /// Process id of the running service, 0 when it is not running.
    /// </summary>
    public static int GetProcessId(string name)
    {
        State state = Load(name);
        return IsAlive(state.ProcessId) ? state.ProcessId : 0;
    }

    public static void Start(string name)
    {
        State state = Load(name);
        if (IsAlive(state.ProcessId))
            throw new InvalidOperationException("An instance of the service is already running.", new Win32Exception(1056));
        string program = ProgramOf(state.BinaryPath);
        // mono-service refuses to start while its lock file exists; one left by a process that is
        // gone (stopped before it could remove it) is stale.
        string lockFile = Path.Combine(StateDirectory, name + ".lock");
        if (File.Exists(lockFile) && (!int.TryParse(File.ReadAllText(lockFile).Trim(), out int holder) || !IsAlive(holder)))
            File.Delete(lockFile);
        // exec keeps the shell's process id for mono-service.
        var info = new ProcessStartInfo("/bin/sh", "-c 'exec mono-service --no-daemon \"-l:$0\" \"$1\" >>\"$2\" 2>&1' " +
            Quote(lockFile) + " " + Quote(program) + " " + Quote(Path.Combine(StateDirectory, name + ".log")))
        {
            UseShellExecute = false,
            WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(program))
        };
        using (Process process = Process.Start(info))
        {
            state.ProcessId = process.Id;
            // The shell and the mono-service script exec into Mono; like the service control
            // manager, return once the process runs its final image.
            for (int i = 0; i < 100 && !process.HasExited && !RunsMono(process.Id); i++)
                Thread.Sleep(100);
        }
        state.StopRequested = false;
        Save(name, state);
    }

    public static void Stop(string name)
    {
        State state = Load(name);
        if (!IsAlive(state.ProcessId))
            throw new InvalidOperationException("The service has not been started.", new Win32Exception(1062));
        state.StopRequested = true;
        Save(name, state);
        using (Process kill = Process.Start(new ProcessStartInfo("kill", "-TERM " + state.ProcessId) { UseShellExecute = false }))
            kill.WaitForExit();
    }

    private static bool RunsMono(int processId)
    {
        try
        {
            string image = File.ReadAllText("/proc/" + processId + "/cmdline").Split('\0')[0];
            return Path.GetFileName(image).StartsWith("mono", StringComparison.Ordinal);
        }
        catch (IOException)
        {
            return false;
        }
    }

    public static bool IsAlive(int processId)
    {
        if (processId <= 0)
            return false;
        try
        {
            using (Process process = Process.GetProcessById(processId))
                return !process.HasExited;
        }
        catch (ArgumentException)
        {
            return false;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }

    /// <summary>
    /// The program a binary path (a command line) runs: the rooted path in it that ends in .exe and
    /// names an existing file. The quotes around it may be hidden strings (placeholders) here, so
    /// they are not relied on; otherwise the whole path without quotes.
    /// </summary>
    public static string ProgramOf(string binaryPath)
    {
        int start = binaryPath.IndexOf(Path.DirectorySeparatorChar);
        for (int end = start < 0 ? -1 : binaryPath.IndexOf(".exe", start, StringComparison.OrdinalIgnoreCase); end >= 0; end = binaryPath.IndexOf(".exe", end + 1, StringComparison.OrdinalIgnoreCase))
        {
            string candidate = binaryPath.Substring(start, end + 4 - start);
            if (File.Exists(candidate))
                return candidate;
        }
        return binaryPath.Trim('"');
    }

    private static string Quote(string value) => "\"" + value + "\"";
}
