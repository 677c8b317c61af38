extern alias commands;

using System;
using System.IO;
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

        [Theory]
        [InlineData("s24829")] // profiles
        [InlineData("s21065")] // primary address list
        [InlineData("s21133")] // secondary address list
        [InlineData("s21390")] // service log and the program's settings
        [InlineData("main")] // GeoIP exception list and licence activation
        [InlineData("s29113")] // protection settings groups
        [InlineData("s29961")]
        [InlineData("s30257")]
        [InlineData("s29807")]
        [InlineData("s30733")]
        [InlineData("s29815")]
        [InlineData("s29525")]
        [InlineData("s24592")] // connection test
        public void GroupWithoutCommandListsItsCommands(string group)
        {
            var result = Run(group);

            Assert.True(result.handled);
            Assert.Equal(0, result.code);
            Assert.Contains(group + " ", result.output);
        }

        [Fact]
        public void ProfileTextGroupIsReachedThroughTheProfileGroup()
        {
            var result = Run("s24829", "s26200");

            Assert.True(result.handled);
            Assert.Contains("s26230 ", result.output);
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

        [Fact]
        public void UnreachableServiceIsAnError()
        {
            var result = Run("s21390", "s21549", "5");

            Assert.True(result.handled);
            Assert.Equal(1, result.code);
        }

        [Fact(Skip = "needs the running service (002)")]
        public void GeoIpExceptionAddedIsListed()
        {
            Assert.Equal(0, Run("main", "s19837", "s12826", "192.0.2.10").code);
            Assert.Contains("192.0.2.10", Run("main", "s19837", "list").output);
        }

        [Fact(Skip = "needs the running service (002)")]
        public void LicenceActivationIsRefused()
        {
            Assert.Contains("not accepted", Run("main", "reload", "ANY-KEY").output);
        }
    }
}
