extern alias commands;

using System;
using System.IO;
using System.Linq;
using Tests.P002;
using Xunit;
using CommandLine = commands::CommandLine;

namespace Tests.P003
{
    /// <summary>
    /// Runs the console commands the way 002's Program.cs does: CommandLine.TryParseArgs first,
    /// with the exit code it hands back. Group and command words are the placeholders of the
    /// string table stand-in ("s" + number).
    /// </summary>
    public class CommandLineTests
    {
        private static readonly object ConsoleLock = new object();

        private static (bool handled, int code, string output) Run(params string[] args)
        {
            lock (ConsoleLock)
            {
                TextWriter oldOut = Console.Out, oldError = Console.Error;
                var output = new StringWriter();
                Console.SetOut(output);
                Console.SetError(output);
                try
                {
                    bool handled = CommandLine.TryParseArgs(args, out int code);
                    return (handled, code, output.ToString());
                }
                finally
                {
                    Console.SetOut(oldOut);
                    Console.SetError(oldError);
                }
            }
        }

        [Fact]
        public void ServiceVerbsAndServiceModeAreLeftToTheService()
        {
            Assert.False(Run().handled);
            Assert.False(Run("s30251").handled);
        }

        [Fact]
        public void GroupWithoutCommandListsItsCommands()
        {
            var result = Run("s21065");

            Assert.True(result.handled);
            Assert.Equal(0, result.code);
            // One line per command of the primary list group: list, add, clear, purge, remove,
            // import, export.
            Assert.Equal(new[] { "s12495", "s12826", "clear", "purge", "s13848", "s1149", "s12402" },
                result.output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Trim().Substring("s21065 ".Length)));
        }

        [Fact]
        public void UnknownCommandIsAnError()
        {
            var result = Run("s21390", "nosuch");

            Assert.True(result.handled);
            Assert.Equal(1, result.code);
            Assert.Contains("nosuch", result.output);
        }

        [Fact]
        public void MissingArgumentPrintsUsage()
        {
            // Adding to the primary list needs the address.
            var result = Run("s21065", "s12826");

            Assert.Equal(1, result.code);
            Assert.Contains("s21065 s12826", result.output);
        }

        [Fact]
        public void BadNumberIsRefusedBeforeTheServiceIsAsked()
        {
            // "print the last N log lines" with N not a positive number.
            var result = Run("s21390", "s21549", "-5");

            Assert.Equal(1, result.code);
            Assert.Contains("s21698", result.output);
        }

        internal static (bool handled, int code, string output) RunCommand(params string[] args) => Run(args);
    }

    /// <summary>
    /// The commands against the service's pipe command server, started in this process as the
    /// P002 tests start it (the hubs find its pipe name in the loaded service assembly).
    /// </summary>
    [Collection("P002")]
    public partial class ServiceCommandTests
    {
        private static readonly Type Hub = typeof(CommandLine).Assembly.GetType("EventHub");

        public ServiceCommandTests()
        {
            TestEnvironment.StartService();
        }

        private static (bool handled, int code, string output) Run(params string[] args) => CommandLineTests.RunCommand(args);

        [Fact]
        public void UnreachableServiceIsAnError()
        {
            var pipeName = Hub.GetField("PipeName");
            var name = pipeName.GetValue(null);
            Hub.GetMethod("Close").Invoke(null, null);
            pipeName.SetValue(null, "no-such-pipe-" + Guid.NewGuid().ToString("N"));
            try
            {
                var result = Run("s21390", "s21549", "5");

                Assert.True(result.handled);
                Assert.Equal(1, result.code);
            }
            finally
            {
                pipeName.SetValue(null, name);
            }
        }

        [Fact]
        public void LicenceActivationIsRefused()
        {
            // The service reports no licence in force (16), so the key goes to the licence server,
            // which refuses it; as written, a refusal leaves the exit code at 0.
            var assembly = typeof(CommandLine).Assembly;
            var messages = assembly.GetType("Messages");
            var result = Run("main", "reload", "ANY-KEY");

            Assert.Equal(0, result.code);
            Assert.DoesNotContain((string)messages.GetField("CommandSucceeded").GetValue(null), result.output);
            Assert.Contains((string)messages.GetMethod("Describe").Invoke(null, new[] { Enum.Parse(assembly.GetType("KeyState"), "REFUSED") }), result.output);
        }

        [Fact]
        public void PrimaryListEntryAddedIsListed()
        {
            Assert.Equal(0, Run("s21065", "s12826", "203.0.113.21").code);
            Assert.True(TestEnvironment.WaitFor(() => PolicyStore.Instance.Contains(IpAddressRange.Parse("203.0.113.21"))));

            // One row per entry; the row's address text is a hidden format string (a placeholder here).
            var list = Run("s21065", "s12495");
            Assert.Equal(0, list.code);
            Assert.Equal(PolicyStore.Instance.CreateSnapshot().Entries.Length, list.output.Split(new[] { "s12562" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void SecondaryListEntryAddedIsBlockedAndRemoved()
        {
            Assert.Equal(0, Run("s21133", "s12826", "198.51.100.33").code);
            Assert.True(TestEnvironment.WaitFor(() => TestEnvironment.IsBlocked("198.51.100.33")));
            Assert.Equal(SyncStore.Instance.a().Length, Run("s21133", "s12495").output.Split(new[] { "s12562" }, StringSplitOptions.None).Length - 1);

            // Removing every entry takes the blocks away again.
            Assert.Equal(0, Run("s21133", "s13848", "s14029").code);
            Assert.True(TestEnvironment.WaitFor(() => !TestEnvironment.IsBlocked("198.51.100.33")));
            Assert.Empty(SyncStore.Instance.a());
        }
    }
}
