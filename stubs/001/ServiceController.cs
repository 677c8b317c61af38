// Stand-in for the Windows service control manager as 001 uses it through
// System.ServiceProcess.ServiceController (ServiceHelper, ServiceStatusInfo, DashboardViewModel) and
// through advapi32 in PipeClient. Declared in namespace Configuration, so 001's code binds to it
// instead of the framework class, which has no service manager behind it on this machine.
//
// State and start/stop: stubs/ScmStandIn.cs (one file per installed service in $SCM_STANDIN_DIR or
// <temp>/scm-standin, shared with 002's install and uninstall; a placeholder name stands for the
// installed service there).
using System;
using System.ServiceProcess;

namespace Configuration
{
    internal sealed class ServiceController : IDisposable
    {
        private readonly string serviceName;

        // Resolved at each use: the service may be registered after this controller was made.
        private string Name => ScmStandIn.Resolve(serviceName);

        private ServiceControllerStatus? status;

        public ServiceController(string name)
        {
            serviceName = name;
        }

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
        public int ProcessId => ScmStandIn.GetProcessId(Name);

        public void Refresh()
        {
            status = ScmStandIn.GetStatus(Name);
        }

        public void Start()
        {
            ScmStandIn.Start(Name);
            status = null;
        }

        public void Stop()
        {
            ScmStandIn.Stop(Name);
            status = null;
        }

        public void Dispose()
        {
        }
    }
}
