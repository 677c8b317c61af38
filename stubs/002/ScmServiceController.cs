// Stand-in for System.ServiceProcess.ServiceController as 002 uses it (Program.cs install and
// uninstall, ServiceHelper, SystemReport). Declared in the global namespace, so 002's code binds to
// it instead of the framework class, which Mono does not implement on Linux. State and start/stop:
// stubs/ScmStandIn.cs, shared with 001 (also how a hidden name finds the installed service).
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;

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

    public string ServiceName => Name;

    /// <summary>
    /// Throws InvalidOperationException when the service is not installed.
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
    /// A handle for the stand-ins of the advapi32 service calls (stubs/002/NativeService.cs).
    /// </summary>
    public SafeHandle ServiceHandle
    {
        get
        {
            ScmStandIn.Load(Name);
            return new ScmServiceHandle(Name);
        }
    }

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

    public void WaitForStatus(ServiceControllerStatus desiredStatus) => WaitForStatus(desiredStatus, TimeSpan.MaxValue);

    /// <summary>
    /// Polls every 250 ms, as the framework class does.
    /// </summary>
    public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
    {
        var sw = Stopwatch.StartNew();
        while (true)
        {
            Refresh();
            if (status == desiredStatus)
                return;
            if (sw.Elapsed >= timeout)
                throw new System.ServiceProcess.TimeoutException("Time out has expired and the operation has not been completed.");
            Thread.Sleep(250);
        }
    }

    public void Dispose()
    {
    }
}

internal sealed class ScmServiceHandle : SafeHandle
{
    public ScmServiceHandle(string name)
        : base(IntPtr.Zero, true)
    {
        Name = name;
        SetHandle(new IntPtr(1));
    }

    public string Name { get; }

    public override bool IsInvalid => false;

    protected override bool ReleaseHandle() => true;
}
