/*
 * Immutable snapshot of whether a service exists and what its status is. Every Is* property also
 * requires Exists. So a missing service, which QueryServiceState stores with status Stopped,
 * reports IsStopped false, just like IsRunning and IsStartPending.
 */
using System.ServiceProcess;

namespace Configuration
{
    internal readonly struct ServiceStatusInfo
    {
        private readonly bool _exists;
        private readonly ServiceControllerStatus _status;

        public ServiceStatusInfo(bool exists, ServiceControllerStatus status)
        {
            _exists = exists;
            _status = status;
        }

        public bool Exists
        {
            get
            {
                return _exists;
            }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                return _status;
            }
        }

        public bool IsRunning
        {
            get
            {
                return Exists && Status == ServiceControllerStatus.Running;
            }
        }

        public bool IsStopped
        {
            get
            {
                return Exists && Status == ServiceControllerStatus.Stopped;
            }
        }

        public bool IsStartPending
        {
            get
            {
                return Exists && Status == ServiceControllerStatus.StartPending;
            }
        }
    }
}
