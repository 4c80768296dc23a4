/*
 * Checks the logger that Constants.SetUpLogger builds. The tests cover the readable log file and
 * its template, the buffered CLEF lines with their added properties, and the batch formatter. They
 * also check that OIDC client messages reach the root logger.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Flex.Desktop.Common.LogIn;
using Flex.Desktop.Common.Logging;
using IdentityModel.OidcClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Flex.Desktop.Common.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// The sink keeps the buffer files open, so they are read with shared access; each line is
        /// one event.
        /// </summary>
        private static string[] BufferedLines() => Directory.GetFiles(Constants.LogDataDir, "FlexLogBuffer*.txt")
            .SelectMany(f => TestSupport.ReadShared(f).Split('\n')).ToArray();

        [Fact]
        public void SetUpLogger_WritesTemplatedFileAndBuffersEnrichedClef()
        {
            TestSupport.EnsureLogger();
            var marker = Guid.NewGuid().ToString("N");
            // The ":l" format writes the string without quotes, so the marker appears bare in the
            // text.
            Constants.RootLogger.ForContext("SourceContext", "Job2").Information("logged {Marker:l}", marker);

            // The file shows the time, the level and the source context on one line, and the
            // message on the next.
            Assert.Matches(new Regex(@"\[\d\d:\d\d:\d\d Information\] Job2\r?\nlogged " + marker + @"\r?\n"), TestSupport.ReadShared(TestSupport.LogFile));
            // The buffer is written after the file, so the test polls for it instead of reading it
            // once.
            Assert.True(TestSupport.WaitFor(() => BufferedLines().Any(l => l.Contains(marker))));
            var clef = JObject.Parse(BufferedLines().First(l => l.Contains(marker)));
            // Each buffered event carries the client id, the library's file version as V, an empty
            // R and the machine name.
            Assert.Equal("flex.revit", (string)clef["ClientId"]);
            Assert.Equal(FileVersionInfo.GetVersionInfo(typeof(Constants).Assembly.Location).FileVersion, (string)clef["V"]);
            Assert.Equal("", (string)clef["R"]);
            Assert.Equal(Environment.MachineName, (string)clef["MachineName"]);
        }

        [Fact]
        public void ClefBatchFormatter_WritesOneEventALine()
        {
            var output = new StringWriter();
            new ClefBatchFormatter().Format(new[] { "{\"a\":1}", "{\"b\":2}" }, output);

            Assert.Equal("{\"a\":1}" + Environment.NewLine + "{\"b\":2}" + Environment.NewLine, output.ToString());
        }

        [Fact]
        public async Task FlexOidcClientOptions_SendsOidcClientLinesToRootLogger()
        {
            TestSupport.EnsureLogger();
            // Failures are counted before and after, so lines left in the shared log by earlier
            // tests do not matter.
            int Failures() => Regex.Matches(TestSupport.ReadShared(TestSupport.LogFile), "Error loading discovery document").Count;
            var before = Failures();
            var client = new OidcClient(new FlexOidcClientOptions
            {
                Authority = Constants.AuthBasepoint,
                ClientId = Constants.ClientId,
                RedirectUri = "http://localhost/flex.revit",
                Scope = "openid"
            });

            // Nothing answers at the authority, so discovery fails. Exactly one new error line
            // shows that these options send the client's logging to the root logger.
            await Assert.ThrowsAnyAsync<Exception>(() => client.PrepareLoginAsync());
            Assert.Equal(before + 1, Failures());
        }
    }
}
