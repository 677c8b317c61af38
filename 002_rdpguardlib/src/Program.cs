/*
 * Acts as the entry point for hosting, installing and removing the protection service, chosen by
 * the command-line arguments. Main first lets CommandLine.TryParseArgs handle the arguments and
 * set the exit code, and only falls through to RunCommand when it declines. RunCommand hosts
 * ProtectionService, runs Install, or stops and uninstalls the service and deletes matching files.
 * Every failure is logged and sets exit code 1, with timeout messages also printed to the console.
 */
using System;
using System.IO;
using System.ServiceProcess;

internal static class ServiceLauncher
{
    private static void Main(string[] args)
    {
        // When TryParseArgs handles the arguments, its code becomes the process exit code and no
        // command runs.
        if (CommandLine.TryParseArgs(args, out var code))
        {
            Environment.ExitCode = code;
            return;
        }

        RunCommand(args);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void RunCommand(string[] args)
    {
        var args_uniquified = args;

        try
        {
            // Started by the service control manager (non-interactive, no arguments), the process
            // hosts the service, and ServiceBase.Run blocks until it stops.
            if (!Environment.UserInteractive && args_uniquified.Length == 0)
            {
                ServiceBase.Run(new ProtectionService());

                return;
            }

            // An interactive launch with no arguments does nothing.
            if (args_uniquified.Length < 1)
            {
                return;
            }

            // The first argument is compared with string table entries, and any unmatched value
            // falls through without action.
            if (StringTable.bj(30251) == args_uniquified[0])
            {
                Install();
            }
            else if (StringTable.bj(32522) == args_uniquified[0])
            {
                var oc = new ServiceController(StringTable.bj(32615));

                // These shutdown steps are best-effort, with failures swallowed so that removal
                // still proceeds.
                try
                {
                    NotificationHub.g(false);
                    Journal.j_.p();
                }
                catch
                {
                }
                try
                { new CleanupTask().Run(); }
                catch
                {
                }

                // A running service is stopped, waiting with no time limit, before the uninstall
                // below.
                if (ServiceControllerStatus.Running == oc.Status)
                {
                    oc.Stop();
                    oc.WaitForStatus(ServiceControllerStatus.Stopped);
                }

                var o = System.Reflection.Assembly.GetExecutingAssembly().Location;

                System.Configuration.Install.ManagedInstallerClass.InstallHelper(new[] { StringTable.bj(32663), o });

                // Files in the executable's directory matching a string table pattern are deleted
                // after uninstalling.
                var files = System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(o), StringTable.bj(32658));

                EnumerableExtensions.ForEach<string>(files, a => System.IO.File.Delete(a));
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.a(ex);
            // Only timeouts, thrown directly or as the inner exception of an AggregateException,
            // are printed, but every failure is logged and exits with code 1.
            if (ex is ServiceTimeoutException tkex)
            {
                Console.WriteLine(tkex.Message);
            }
            else if (ex is AggregateException agex)
            {
                if (agex.InnerException is ServiceTimeoutException iex)
                {
                    Console.WriteLine(iex.Message + StringTable.bj(32701));
                }
            }
            Environment.ExitCode = 1;
        }
    }

    /// <summary>
    /// Registers the service when ServiceHelper.f returns null, and otherwise stops the existing
    /// one, then points it at this executable.
    /// </summary>
    private static void Install()
    {
        string oldPath = null;
        string backupExecutablePath = null;

        SecureFileOps.EnsureDirectory();

        Bootstrap.Run();

        backupExecutablePath = System.Reflection.Assembly.GetExecutingAssembly().Location;

        oldPath = ServiceHelper.f();

        var serviceController = new ServiceController(StringTable.bj(31919));

        try
        {
            if (oldPath == null)
            {
                System.Configuration.Install.ManagedInstallerClass.InstallHelper(new[] { backupExecutablePath });
            }
            else
            {
                StopService(serviceController);
            }

            ServiceHelper.SetServicePath(ServiceHelper.GetQuotedFullPath(backupExecutablePath));
            ServiceHelper.a(serviceController);
            ServiceHelper.VerifyServiceProcess(backupExecutablePath);
        }
        catch (Exception ex)
        {
            try
            {
                // Rollback runs only when a previous path existed and has since changed. If
                // rollback also fails, both exceptions are wrapped, and otherwise the original is
                // rethrown.
                if (oldPath != null && ServiceHelper.f() != oldPath)
                {
                    StopService(serviceController);
                    ServiceHelper.SetServicePath(oldPath);
                }
            }
            catch (Exception ex2)
            {
                throw new AggregateException(StringTable.bj(31942), new Exception[]
                {
                    ex,
                    ex2
                });
            }

            throw;
        }
        finally
        {
            if (serviceController != null)
            {
                serviceController.Dispose();
            }
        }
    }

    private static void StopService(ServiceController sc)
    {
        ServiceHelper.WaitForServiceStart(sc);
        if (sc.Status == ServiceControllerStatus.Stopped)
        {
            return;
        }
        // Stop is skipped when a stop is already pending, and waiting is capped at 30 seconds,
        // beyond which WaitForStatus throws a timeout.
        if (sc.Status != ServiceControllerStatus.StopPending)
        {
            sc.Stop();
        }

        sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
    }
}
