extern alias library;
using System;
using System.IO;
using System.Linq;
using Xunit;

using RuntimeSettings = library::RuntimeSettings;
using cs = library::cs;
using l = library::l;
using SmtpSettings = library::SmtpSettings;
using SmtpConnectionType = library::SmtpConnectionType;
using ResourceStringTable = library::ResourceStringTable;
using RdpSettings = library::RdpSettings;
using ao = library::ao;
using MsSqlSettings = library::MsSqlSettings;
using MonitoringMethod = library::MonitoringMethod;
using HttpSettings = library::HttpSettings;
using SipSettings = library::SipSettings;

namespace Tests.P004
{
    public class SettingsTests
    {
        [Fact]
        public void RuntimeSettingsLoadXmlSaveEncryptedFileAndReadTypedValues()
        {
            var settings = RuntimeSettings.Create("<settings><ModeNode value=\"2\" /><AstNode value=\"7\" /></settings>");
            Assert.Equal((cs)2, settings.Mode);
            Assert.Equal(7, l.ast);

            settings.Alignment = new SmtpSettings { Enabled = true, Security = SmtpConnectionType.StartTLS };
            settings.SaveToFile();

            // The typed value comes back from its node's text.
            Assert.Equal(SmtpConnectionType.StartTLS, settings.Alignment.Security);
            string file = Directory.GetFiles(settings.DirectoryPath, "*" + ResourceStringTable.GetString(28638)).Single();
            string saved = File.ReadAllText(file);
            Assert.DoesNotContain(settings.AlignmentValueNode.Text, saved);
            Assert.Equal(settings.SerializeFields(), library::CipherDispatcher.Decrypt(saved, ResourceStringTable.GetString(28577), 4));
        }

        [Fact]
        public void EngineSettingsRoundTripWithReadableSummary()
        {
            var rdp = new RdpSettings { Enabled = true, GatewayAddress = "10.1.2.3", AllowDesktopConnections = true };
            var read = (RdpSettings)ao.c(typeof(RdpSettings), rdp.a());

            Assert.True(read.Enabled);
            Assert.Equal("10.1.2.3", read.GatewayAddress);
            Assert.Contains("Listen On: [10.1.2.3]", read.ToHumanReadableString());
            Assert.Contains("Ports: [3389]", read.ToHumanReadableString());
        }

        [Fact]
        public void LoadingResetsMethodAndEngineSpecificSummary()
        {
            var sql = new MsSqlSettings { Enabled = true, Method = MonitoringMethod.Traffic, DatabaseNames = new[] { "main" } };
            var read = (MsSqlSettings)ao.c(typeof(MsSqlSettings), sql.a());
            Assert.Equal(MonitoringMethod.Log, read.Method);
            Assert.Contains("Ports: [18456, 17832, 17836], Instances: [main]", read.ToHumanReadableString());

            // HTTP loading always turns the engine off, so it has no summary.
            var http = (HttpSettings)ao.c(typeof(HttpSettings), new HttpSettings { Enabled = true, UseHttps = true }.a());
            Assert.True(http.UseHttps);
            Assert.Null(http.ToHumanReadableString());
        }

        [Fact]
        public void UnreadableEngineTextGivesDefaults()
        {
            var read = (SipSettings)ao.c(typeof(SipSettings), "not base64");
            Assert.False(read.Enabled);
            Assert.Equal(MonitoringMethod.Traffic, read.Method);
        }
    }
}
