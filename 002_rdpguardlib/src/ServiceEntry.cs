using System.Linq;
using System.ServiceProcess;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

/// <summary>
/// The Windows service: starting it starts the block monitor (BlockMonitorService, with its engines,
/// caches and firewall rules), the pipe command server and the notification hooks.
/// </summary>
internal sealed class ProtectionService : ServiceBase
{
    public ProtectionService()
    {
        // The name the installer registers the service under.
        ServiceName = new rdpguard_svc.ProjectInstaller().Installers.OfType<ServiceInstaller>().First().ServiceName;
        CanStop = true;
        CanShutdown = true;
    }

    protected override void OnStart(string[] args)
    {
        BlockMonitorService.Instance.Start2();
        CommandRouter.Initialize();
        SubscriptionHooks.Initialize();
    }
}
