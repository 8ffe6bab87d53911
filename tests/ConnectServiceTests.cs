using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Playground.Tests
{
    /// <summary>
    /// Starts stubs/connect-service.sh for the tests of options 1 and 2, waits until port 443
    /// answers and stops it by its process afterwards.
    /// </summary>
    public sealed class ConnectService : IDisposable
    {
        private readonly Process _server =
            ProgramRun.Start(Path.Combine(ProgramRun.Root, "stubs", "connect-service.sh"), null);

        public ConnectService()
        {
            // Attempts 0 to 59 are caught and followed by a 500 ms sleep, so the port gets 61
            // tries over about 30 seconds before the failure on attempt 60 propagates.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    using var client = new TcpClient("127.0.0.1", 443);
                    return;
                }
                catch (SocketException) when (attempt < 60)
                {
                    Thread.Sleep(500);
                }
            }
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree, including anything the shell script started.
            _server.Kill(true);
            _server.WaitForExit();
            _server.Dispose();
        }
    }

    public class ConnectServiceTests : IClassFixture<ConnectService>
    {
        private static readonly string[] Urls =
        {
            "https://na.connect.service.example",
            "https://ca.connect.service.example",
            "https://alt.connect.service.example",
        };

        /// <summary>
        /// What the program printed under each "URL: " line, keyed by that URL.
        /// </summary>
        private static Dictionary<string, string> ByUrl(string output)
        {
            // Text before the first marker is dropped, and each key is its part's text up to the
            // first newline. A URL printed twice makes ToDictionary throw.
            return output.Split("URL: ").Skip(1)
                .ToDictionary(part => part.Substring(0, part.IndexOf('\n')), part => part);
        }

        [Fact]
        public void ExplicitProtocolsReportEachProtocolForEachUrl()
        {
            var (exitCode, output) = ProgramRun.Run("1\n\n5\n");

            var sections = ByUrl(output);
            // Keys are compared element by element, so exactly these three URLs must appear, in
            // this order.
            Assert.Equal(Urls, sections.Keys);
            foreach (var section in sections.Values)
            {
                // Only the prefix is checked for TLS 1.0 and 1.1, so either outcome passes.
                Assert.Contains("TLS 1.0: connection ", section);
                Assert.Contains("TLS 1.1: connection ", section);
                Assert.Contains("TLS 1.2: connection successful.", section);
            }
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void DefaultProtocolConnectsToEachUrl()
        {
            var (exitCode, output) = ProgramRun.Run("2\n\n5\n");

            var sections = ByUrl(output);
            Assert.Equal(Urls, sections.Keys);
            Assert.All(sections.Values, section => Assert.Contains("Connection successful.", section));
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void UntrustedCertificateReportsEachDistinctExceptionMessage()
        {
            var home = Directory.CreateTempSubdirectory().FullName;
            var (exitCode, output) = ProgramRun.Run("2\n\n5\n", new Dictionary<string, string> { ["HOME"] = home });

            var sections = ByUrl(output);
            Assert.Equal(Urls, sections.Keys);
            foreach (var section in sections.Values)
            {
                Assert.Contains("Connection failed.", section);
                // Distinct keeps first occurrences in order, so it equals the list only when no
                // message repeats.
                var messages = section.Split('\n').Where(line => line.StartsWith("   >>> ")).ToList();
                Assert.True(messages.Count > 1, section);
                Assert.Equal(messages.Distinct(), messages);
            }
            Assert.Equal(0, exitCode);
            Directory.Delete(home, true);
        }
    }
}
