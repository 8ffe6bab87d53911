/*
 * Runs the built Playground.exe under mono with scripted input, and also starts the stub scripts,
 * always with all three standard streams redirected. Run returns the exit code and printed text
 * and gives up after two minutes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Playground.Tests
{
    /// <summary>
    /// Starts the built Playground.exe under mono as a user does, types the given input and
    /// returns its exit code and what it printed.
    /// </summary>
    internal static class ProgramRun
    {
        /// <summary>
        /// Goes four levels up from the output folder, for example from
        /// repo/tests/bin/Debug/&lt;framework&gt;/ to repo.
        /// </summary>
        internal static readonly string Root =
            Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));

        internal static (int ExitCode, string Output) Run(string input, IDictionary<string, string> environment = null)
        {
            // The output folder's parent is the build configuration, such as Debug, so the
            // matching build of the exe is run.
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            var exe = Path.Combine(Root, "src", "bin", configuration, "net45", "Playground.exe");
            using var process = Start("mono", environment, exe);
            process.StandardInput.Write(input);
            // Closing stdin gives the program end of input once the scripted lines run out,
            // instead of leaving it blocked.
            process.StandardInput.Close();
            // Both streams are read at the same time, before waiting, so that neither pipe fills
            // up and stalls the child.
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEndAsync();
            if (!process.WaitForExit(120_000))
            {
                process.Kill();
                throw new TimeoutException("Playground.exe did not end: " + output.Result);
            }
            error.Wait();
            return (process.ExitCode, output.Result);
        }

        internal static Process Start(string fileName, IDictionary<string, string> environment, params string[] arguments)
        {
            var info = new ProcessStartInfo(fileName, arguments)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var pair in environment ?? new Dictionary<string, string>())
            {
                info.Environment[pair.Key] = pair.Value;
            }
            return Process.Start(info);
        }
    }
}
