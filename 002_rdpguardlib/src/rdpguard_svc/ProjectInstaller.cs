/*
 * Registers, through RunInstaller(true), the installers that InstallHelper runs: the service
 * account is LocalSystem, the service starts automatically and depends on the services named in
 * ConfigKeys.AllNames.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace rdpguard_svc
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            Installers.AddRange(new Installer[]
            {
                new ServiceProcessInstaller
                {
                    Account = ServiceAccount.LocalSystem
                },
                new ServiceInstaller
                {
                    ServiceName = "RdpGuardService",
                    DisplayName = "RdpGuard Service",
                    Description = "Brute force protection for Windows Server",
                    ServicesDependedOn = ConfigKeys.AllNames,
                    StartType = ServiceStartMode.Automatic
                }
            });
        }
    }
}
