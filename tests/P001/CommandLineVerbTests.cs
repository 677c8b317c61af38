namespace Tests.P001
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.ServiceProcess;
    using Configuration;
    using Xunit;

    /// <summary>
    /// The three hidden verbs of the command line start, stop and restart the service through
    /// ServiceHelper and the service control manager's stand-in, and report the exit code.
    /// </summary>
    [Collection("scm")]
    public class CommandLineVerbTests
    {
        private static readonly string StartVerb = StringDecoder.Decode(32685);
        private static readonly string StopVerb = StringDecoder.Decode(32676);
        private static readonly string RestartVerb = StringDecoder.Decode(32702);

        // The service's name as ServiceHelper's start, stop and query read it.
        private static readonly string[] ServiceNames = { StringDecoder.Decode(25422), StringDecoder.Decode(25438), StringDecoder.Decode(17018) };

        [Fact]
        public void OtherArgumentsAreLeftToNormalStartup()
        {
            Assert.False(CommandLineHandler.HandleArguments(new string[0], out int code));
            Assert.Equal(0, code);
            Assert.False(CommandLineHandler.HandleArguments(new[] { "-relaunch", "1", "2", "3" }, out code));
        }

        [Fact]
        public void VerbsStartStopAndRestartTheService()
        {
            string dir = Scm.NewStateDirectory();
            Scm.Install(dir, Scm.BuildTestService(dir), 0, ServiceNames);
            try
            {
                Assert.True(CommandLineHandler.HandleArguments(new[] { StartVerb }, out int code));
                Assert.Equal(0, code);
                Assert.Equal(ServiceControllerStatus.Running, ServiceHelper.QueryServiceState().Status);
                int first = ProcessId();
                Assert.True(IsAlive(first));

                Assert.True(CommandLineHandler.HandleArguments(new[] { RestartVerb }, out code));
                Assert.Equal(0, code);
                int second = ProcessId();
                Assert.NotEqual(first, second);
                Assert.False(IsAlive(first));
                Assert.Equal(ServiceControllerStatus.Running, ServiceHelper.QueryServiceState().Status);

                Assert.True(CommandLineHandler.HandleArguments(new[] { StopVerb }, out code));
                Assert.Equal(0, code);
                Assert.False(IsAlive(second));
                Assert.Equal(ServiceControllerStatus.Stopped, ServiceHelper.QueryServiceState().Status);

                // Stopping a stopped service succeeds at once.
                Assert.True(CommandLineHandler.HandleArguments(new[] { StopVerb }, out code));
                Assert.Equal(0, code);
            }
            finally
            {
                using (var sc = new Configuration.ServiceController(ServiceNames[0]))
                    if (sc.Status != ServiceControllerStatus.Stopped)
                        sc.Stop();
                Scm.Remove(dir);
            }
        }

        [Fact]
        public void MissingServiceGivesItsWin32Error()
        {
            string dir = Scm.NewStateDirectory();
            Assert.True(CommandLineHandler.HandleArguments(new[] { StartVerb }, out int code));
            // ERROR_SERVICE_DOES_NOT_EXIST
            Assert.Equal(1060, code);
            Assert.False(ServiceHelper.QueryServiceState().Exists);
            Scm.Remove(dir);
        }

        private static int ProcessId()
        {
            using (var sc = new Configuration.ServiceController(ServiceNames[0]))
                return sc.ProcessId;
        }

        private static bool IsAlive(int pid)
        {
            if (pid <= 0)
                return false;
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
    }
}
