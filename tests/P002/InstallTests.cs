using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.P002
{
    /// <summary>
    /// Install and uninstall as the program's start joins them (ServiceLauncher.Main with the hidden
    /// verbs), checked in the service control manager's stand-in. The program runs as its own process
    /// with a private environment: the service it starts would otherwise share its named pipe and files
    /// with the service the other P002 tests run in this process.
    /// </summary>
    [Collection("P002")]
    public class InstallTests
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "p002-install-" + Guid.NewGuid().ToString("N"));

        private string StateDirectory => Path.Combine(root, "scm");

        // The program beside the tests (the runner may load a shadow copy without its references).
        private static string Program => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(typeof(ServiceLauncher).Assembly.Location));

        private string Run(string verb, int expectedExitCode)
        {
            var info = new ProcessStartInfo("mono", "\"" + Program + "\" " + verb) { UseShellExecute = false, RedirectStandardError = true };
            info.EnvironmentVariables.Clear();
            info.EnvironmentVariables["PATH"] = Environment.GetEnvironmentVariable("PATH");
            info.EnvironmentVariables["TMPDIR"] = Directory.CreateDirectory(Path.Combine(root, "tmp")).FullName;
            info.EnvironmentVariables["SERVICE_HOME"] = Path.Combine(root, "home");
            info.EnvironmentVariables["SCM_STANDIN_DIR"] = StateDirectory;
            info.EnvironmentVariables["EVENTLOG_STANDIN_DIR"] = Path.Combine(root, "eventlog");
            info.EnvironmentVariables["FIREWALL_STANDIN_FILE"] = Path.Combine(root, "firewall.json");
            using (Process process = Process.Start(info))
            {
                string errors = process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(120000));
                Assert.True(expectedExitCode == process.ExitCode, errors);
                return errors;
            }
        }

        private static bool IsAlive(int pid)
        {
            try
            {
                using (Process p = Process.GetProcessById(pid))
                    return !p.HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        [Fact]
        public void InstallRegistersAndStartsTheServiceAndUninstallStopsAndRemovesIt()
        {
            int pid = 0;
            try
            {
                Run(StringTable.bj(30251), 0);
                var state = JObject.Parse(File.ReadAllText(Assert.Single(Directory.GetFiles(StateDirectory, "*.json"))));
                Assert.Contains(Program, (string)state["BinaryPath"]);
                Assert.Equal("Automatic", (string)state["StartType"]);
                pid = (int)state["ProcessId"];
                Thread.Sleep(3000);
                Assert.True(IsAlive(pid));

                // Installing again stops the service, points it at the program again and restarts it.
                Run(StringTable.bj(30251), 0);
                Assert.False(IsAlive(pid));
                pid = (int)JObject.Parse(File.ReadAllText(Assert.Single(Directory.GetFiles(StateDirectory, "*.json"))))["ProcessId"];
                Assert.True(IsAlive(pid));

                Run(StringTable.bj(32522), 0);
                Assert.Empty(Directory.GetFiles(StateDirectory, "*.json"));
                Assert.False(IsAlive(pid));
            }
            finally
            {
                if (pid > 0 && IsAlive(pid))
                    Process.GetProcessById(pid).Kill();
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void WithoutLicenceFailedLogonsAreNotBlocked()
        {
            // The installed service in its own process: protection follows its licence state, which
            // the licence server's stand-in never grants, and nothing here turns it on.
            var firewall = Path.Combine(root, "firewall.json");
            try
            {
                Run(StringTable.bj(30251), 0);
                Thread.Sleep(3000);
                for (var i = 0; i < 4; i++)
                    TestEnvironment.WriteEvent(TestEnvironment.SecurityLog, TestEnvironment.LogonEvent(4625, "192.0.2.97", DateTime.Now), Path.Combine(root, "eventlog"));
                // A blacklist entry needs no licence: it reaches the service's firewall file, the
                // failed logons do not.
                Run("s21133 s12826 192.0.2.96", 0);
                Assert.True(TestEnvironment.WaitFor(() => File.Exists(firewall) && File.ReadAllText(firewall).Contains("192.0.2.96")));
                Thread.Sleep(2000);
                Assert.DoesNotContain("192.0.2.97", File.ReadAllText(firewall));
            }
            finally
            {
                Run(StringTable.bj(32522), 0);
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void UninstallWithoutInstallFailsAndLeavesNoState()
        {
            try
            {
                // The service control manager reports the service as not installed.
                Assert.Contains(typeof(InvalidOperationException).FullName, Run(StringTable.bj(32522), 1));
                Assert.False(Directory.Exists(StateDirectory) && Directory.GetFiles(StateDirectory, "*.json").Length > 0);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
