namespace Tests.P001
{
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Microsoft.CSharp;
    using Xunit;

    /// <summary>
    /// Tests that use the service control manager's stand-in share its state directory (an
    /// environment variable of this process), so they run one after another.
    /// </summary>
    [CollectionDefinition("scm", DisableParallelization = true)]
    public class ScmCollection
    {
    }

    internal static class Scm
    {
        /// <summary>
        /// A fresh state directory for the stand-in, set for this process.
        /// </summary>
        public static string NewStateDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), "t001-scm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("SCM_STANDIN_DIR", dir);
            return dir;
        }

        public static void Remove(string dir)
        {
            try
            {
                Directory.Delete(dir, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Installs a service under one name and lets the other names (the service's hidden name
        /// reads as a different placeholder at each call site) point at the same state file.
        /// </summary>
        public static void Install(string dir, string binaryPath, int processId, params string[] names)
        {
            string main = Path.Combine(dir, names[0] + ".json");
            File.WriteAllText(main, "{\"BinaryPath\":" + Newtonsoft.Json.JsonConvert.ToString(binaryPath) + ",\"ProcessId\":" + processId + "}");
            for (int i = 1; i < names.Length; i++)
                using (Process ln = Process.Start(new ProcessStartInfo("ln", "-s \"" + main + "\" \"" + Path.Combine(dir, names[i] + ".json") + "\"") { UseShellExecute = false }))
                    ln.WaitForExit();
        }

        /// <summary>
        /// A minimal Windows service program (ServiceBase) that mono-service can run.
        /// </summary>
        public static string BuildTestService(string dir)
        {
            string exe = Path.Combine(dir, "TestService.exe");
            const string source = @"
using System.ServiceProcess;
public class TestService : ServiceBase {
    public TestService() { ServiceName = ""TestService""; }
    protected override void OnStart(string[] args) { }
    protected override void OnStop() { }
    public static void Main() { ServiceBase.Run(new TestService()); }
}";
            using (var provider = new CSharpCodeProvider())
            {
                var options = new CompilerParameters(new[] { "System.dll", "System.ServiceProcess.dll" }, exe) { GenerateExecutable = true };
                CompilerResults results = provider.CompileAssemblyFromSource(options, source);
                Assert.False(results.Errors.HasErrors, string.Join(Environment.NewLine, results.Output.Cast<string>()));
            }
            return exe;
        }
    }
}
