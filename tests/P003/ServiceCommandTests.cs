extern alias commands;

using System;
using System.IO;
using System.Reflection;
using Xunit;
using CommandLine = commands::CommandLine;

namespace Tests.P003
{
    public partial class ServiceCommandTests
    {
        [Fact]
        public void ConnectionTestPrintsTheServiceReportAndTheRequestIsRefused()
        {
            // 211: the service answers with its system report. 213: the support server is never
            // reached, so the request ends refused.
            var report = Run("s24592", "s24596");
            Assert.Equal(0, report.code);
            Assert.Contains("<h3>", report.output);

            var request = Run("s24592", "s24696", "id", "category", "title");
            Assert.Equal(1, request.code);
            // The command's own refusal text (215 answered false), not a lost or failed request.
            Assert.Contains((string)typeof(CommandLine).Assembly.GetType("ResourceStrings").GetMethod("Lookup").Invoke(null, new object[] { 24664 }), request.output);
        }

        [Fact]
        public void ProgramSettingSetIsSavedToItsFile()
        {
            var config = typeof(CommandLine).Assembly.GetType("AppConfig");
            // The program's settings file in the user's folder (its name is a hidden string); it is put back after.
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "s27702s27755");
            string saved = File.Exists(file) ? File.ReadAllText(file) : null;
            var instance = config.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
            string other = Run("s21390", "level", "get").output.Trim() == "Level4" ? "Level5" : "Level4";
            try
            {
                Assert.Equal(0, Run("s21390", "level", "set", other).code);

                // Read back from the file, not from memory.
                config.GetMethod("Reload").Invoke(instance, null);
                Assert.Equal(other, Run("s21390", "level", "get").output.Trim());
            }
            finally
            {
                if (saved == null)
                    File.Delete(file);
                else
                {
                    File.WriteAllText(file, saved);
                    config.GetMethod("Reload").Invoke(instance, null);
                }
            }
        }
    }
}
