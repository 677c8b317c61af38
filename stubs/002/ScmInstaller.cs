// Stand-in for ManagedInstallerClass.InstallHelper (System.Configuration.Install): Mono's throws
// NotImplementedException, and its ServiceInstaller registers nothing on Linux. Declared
// under the framework's name, so Program.cs binds to it (CS0436). Like installutil it loads the
// assembly, creates its [RunInstaller(true)] installers and, for each ServiceInstaller in them,
// registers the service in the service control manager's stand-in (stubs/ScmStandIn.cs) from the
// installer's own properties, with the quoted assembly path as binary path; uninstalling stops the
// service if it runs and removes it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace System.Configuration.Install
{
    internal static class ManagedInstallerClass
    {
        /// <summary>
        /// args: options, then the assembly path. "/u" or "/uninstall" uninstalls. The program's own
        /// option is a hidden string (a placeholder here) that it passes only when it uninstalls, so
        /// an option the stand-in cannot read counts as the uninstall switch.
        /// </summary>
        public static void InstallHelper(string[] args)
        {
            string path = args.Last();
            bool uninstall = args.Take(args.Length - 1).Any(a =>
                !a.StartsWith("/LogFile", StringComparison.OrdinalIgnoreCase) && !a.StartsWith("/LogToConsole", StringComparison.OrdinalIgnoreCase) &&
                !a.StartsWith("/ShowCallStack", StringComparison.OrdinalIgnoreCase) && !a.StartsWith("/InstallStateDir", StringComparison.OrdinalIgnoreCase));
            Assembly assembly = Assembly.LoadFrom(path);
            foreach (var (service, account) in ScmInstaller.Services(assembly))
            {
                if (uninstall)
                {
                    if (ScmStandIn.GetStatus(service.ServiceName) != ServiceControllerStatus.Stopped)
                    {
                        using (var controller = new ServiceController(service.ServiceName))
                        {
                            if (controller.Status == ServiceControllerStatus.Running)
                                controller.Stop();
                            controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                        }
                    }
                    ScmStandIn.Delete(service.ServiceName);
                    continue;
                }
                if (ScmStandIn.Exists(service.ServiceName))
                    throw new InvalidOperationException("The installation failed.", new Win32Exception(1073));
                ScmStandIn.Save(service.ServiceName, new ScmStandIn.State
                {
                    BinaryPath = "\"" + Path.GetFullPath(path) + "\"",
                    DisplayName = service.DisplayName,
                    Description = service.Description,
                    StartType = service.StartType.ToString(),
                    Account = account?.Account.ToString(),
                    ServicesDependedOn = service.ServicesDependedOn,
                    RegisteredBy = assembly.Location
                });
            }
        }
    }
}

internal static class ScmInstaller
{
    /// <summary>
    /// Each ServiceInstaller of the assembly's [RunInstaller(true)] installers, with the
    /// ServiceProcessInstaller beside it.
    /// </summary>
    public static IEnumerable<(ServiceInstaller, ServiceProcessInstaller)> Services(Assembly assembly)
    {
        foreach (Type type in assembly.GetTypes().Where(t => typeof(System.Configuration.Install.Installer).IsAssignableFrom(t) && !t.IsAbstract &&
                                                          t.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller == true))
        {
            var installer = (System.Configuration.Install.Installer)Activator.CreateInstance(type);
            var all = Flatten(installer).ToList();
            ServiceProcessInstaller account = all.OfType<ServiceProcessInstaller>().FirstOrDefault();
            foreach (ServiceInstaller service in all.OfType<ServiceInstaller>())
                yield return (service, account);
        }
    }

    private static IEnumerable<System.Configuration.Install.Installer> Flatten(System.Configuration.Install.Installer installer)
    {
        yield return installer;
        foreach (System.Configuration.Install.Installer child in installer.Installers)
            foreach (var inner in Flatten(child))
                yield return inner;
    }
}
