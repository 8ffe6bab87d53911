/*
 * Runs the program's registry check and set options against a Mono registry kept in a temporary
 * directory passed through MONO_REGISTRY_PATH. xUnit builds a new instance for each test, so each
 * test gets its own empty directory, which Dispose deletes. Count tallies regex matches in the
 * printed output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Playground.Tests
{
    /// <summary>
    /// Each test runs the program on its own empty Mono registry.
    /// </summary>
    public class RegistryTests : IDisposable
    {
        private readonly Dictionary<string, string> _registry = new Dictionary<string, string>
        {
            ["MONO_REGISTRY_PATH"] = Directory.CreateTempSubdirectory().FullName,
        };

        public void Dispose() => Directory.Delete(_registry["MONO_REGISTRY_PATH"], true);

        private static int Count(string output, string pattern) => Regex.Matches(output, pattern).Count;

        [Fact]
        public void CheckOnEmptyRegistryReportsEveryValueMissing()
        {
            var (exitCode, output) = ProgramRun.Run("3\n\n5\n", _registry);

            // Expects 16 missing-value lines in total across the four value names.
            Assert.Equal(16, Count(output, @": (SchUseStrongCrypto|SystemDefaultTlsVersions|DisabledByDefault|Enabled) key missing"));
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void SetThenCheckShowsEveryValueAsWanted()
        {
            // The stub first writes into the same registry directory and must exit 0. Without it,
            // option 4 fails, as the last test shows.
            using (var stub = ProgramRun.Start(Path.Combine(ProgramRun.Root, "stubs", "windows-registry.sh"), _registry))
            {
                stub.WaitForExit();
                Assert.Equal(0, stub.ExitCode);
            }

            var (exitCode, output) = ProgramRun.Run("4\n\n3\n\n5\n", _registry);

            Assert.Equal(16, Count(output, "Registry set successful"));
            // The 16 successful sets show up afterwards as four found lines for each of the four
            // values.
            Assert.Equal(4, Count(output, @"Framework\\v[0-9.]+: SchUseStrongCrypto key found, set to 1"));
            Assert.Equal(4, Count(output, @"Framework\\v[0-9.]+: SystemDefaultTlsVersions key found, set to 1"));
            Assert.Equal(4, Count(output, @"\\(Client|Server): DisabledByDefault key found, set to 0"));
            Assert.Equal(4, Count(output, @"\\(Client|Server): Enabled key found, set to 1"));
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void SetWithoutFrameworkKeysFailsAndEndsTheProgram()
        {
            var (exitCode, output) = ProgramRun.Run("4\n\n5\n", _registry);

            Assert.Contains("Setting failed. Do you have Run as Administrator priveleges?", output);
            Assert.DoesNotContain("Registry set successful", output);
            Assert.NotEqual(0, exitCode);
        }
    }
}
