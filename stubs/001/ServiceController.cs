// Stand-in for the Windows service control manager as 001 uses it through
// System.ServiceProcess.ServiceController (ServiceHelper, ServiceStatusInfo, DashboardViewModel) and
// through advapi32 in PipeClient. Declared in namespace Configuration, so 001's code binds to it
// instead of the framework class, which has no service manager behind it on this machine.
//
// State: one file per installed service, <dir>/<service name>.json, where <dir> is the environment
// variable SCM_STANDIN_DIR or <temp>/scm-standin. The file holds {"BinaryPath": "...",
// "ProcessId": n}; it is written by whoever installs the service. Start runs the binary under
// mono-service (in the foreground of a child process, so its process id is the service's) and
// records the id; Stop sends SIGTERM, which mono-service turns into OnStop. A service whose
// process is gone reads as Stopped.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using Newtonsoft.Json;

namespace Configuration
{
    internal sealed class ServiceController : IDisposable
    {
        private sealed class State
        {
            public string BinaryPath;
            public int ProcessId;
            public bool StopRequested;
        }

        private readonly string serviceName;

        private ServiceControllerStatus? status;

        public ServiceController(string name)
        {
            serviceName = name;
        }

        public static string StateDirectory =>
            Environment.GetEnvironmentVariable("SCM_STANDIN_DIR") ?? Path.Combine(Path.GetTempPath(), "scm-standin");

        private string StatePath => Path.Combine(StateDirectory, serviceName + ".json");

        /// <summary>
        /// Throws InvalidOperationException when the service is not installed, as the framework
        /// class does.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (status == null)
                    Refresh();
                return status.Value;
            }
        }

        /// <summary>
        /// Process id of the running service, 0 when it is not running.
        /// </summary>
        public int ProcessId
        {
            get
            {
                State state = Load();
                return IsAlive(state.ProcessId) ? state.ProcessId : 0;
            }
        }

        public void Refresh()
        {
            State state = Load();
            if (!IsAlive(state.ProcessId))
                status = ServiceControllerStatus.Stopped;
            else if (state.StopRequested)
                status = ServiceControllerStatus.StopPending;
            else
                status = ServiceControllerStatus.Running;
        }

        public void Start()
        {
            State state = Load();
            if (IsAlive(state.ProcessId))
                throw new InvalidOperationException("An instance of the service is already running.", new Win32Exception(1056));
            var info = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Quote(Path.Combine(StateDirectory, serviceName + ".lock")) + " " + Quote(state.BinaryPath))
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(state.BinaryPath))
            };
            using (Process process = Process.Start(info))
            {
                state.ProcessId = process.Id;
            }
            state.StopRequested = false;
            Save(state);
            status = null;
        }

        public void Stop()
        {
            State state = Load();
            if (!IsAlive(state.ProcessId))
                throw new InvalidOperationException("The service has not been started.", new Win32Exception(1062));
            state.StopRequested = true;
            Save(state);
            using (Process kill = Process.Start(new ProcessStartInfo("kill", "-TERM " + state.ProcessId) { UseShellExecute = false }))
                kill.WaitForExit();
            status = null;
        }

        public void Dispose()
        {
        }

        private State Load()
        {
            if (!File.Exists(StatePath))
                throw new InvalidOperationException("Service " + serviceName + " was not found on computer '.'.", new Win32Exception(1060));
            return JsonConvert.DeserializeObject<State>(File.ReadAllText(StatePath)) ?? new State();
        }

        private void Save(State state)
        {
            File.WriteAllText(StatePath, JsonConvert.SerializeObject(state));
        }

        private static bool IsAlive(int processId)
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

        private static string Quote(string value) => "\"" + value + "\"";
    }
}
