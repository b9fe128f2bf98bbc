/*
 * Runs the XliffConsole executable under mono as a child process and checks its exit code, what it
 * prints and the file it writes. Run starts the process from the test output folder, or from a
 * given working folder, and returns the exit code along with everything written to standard
 * output. The first test builds an XLIFF 2.0 file in a fresh temp folder and inspects the
 * job_*.xlf result.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Welvemex.TranslationManager.Tests
{
    public class XliffConsoleTests
    {
        private static int Run(string args, out string output, string folder = null)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "XliffConsole.exe") + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = folder ?? System.AppDomain.CurrentDomain.BaseDirectory
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                // Standard output is read to its end before waiting for exit, so a full pipe
                // buffer cannot stall the child while the test waits.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void FillsMissingTargetsAndKeepsPresentOnes()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var file = Path.Combine(folder, "job.xlf");
            System.IO.File.WriteAllText(file,
                "<xliff xmlns='urn:oasis:names:tc:xliff:document:2.0' version='2.0' srcLang='en-US' trgLang='fr-FR'><file id='f1'>" +
                "<unit id='u1'><segment><source>Hello</source></segment></unit>" +
                "<unit id='u2'><segment><source>World</source><target>Monde</target></segment></unit></file></xliff>");

            Assert.Equal(0, Run(file, out var output));
            Assert.Contains("Complete", output);

            // Single also asserts that the console wrote exactly one job_ file beside the input.
            var written = Directory.GetFiles(folder, "job_*.xlf").Single();
            var targets = System.Xml.Linq.XDocument.Load(written).Descendants().Where(x => x.Name.LocalName == "target").Select(x => x.Value);
            // u1 had no target and gets its source "Hello", while u2 keeps its own "Monde"; both
            // come back in document order.
            Assert.Equal(new[] { "Hello", "Monde" }, targets);

            // A bare file name: the result is written beside it, in the working folder.
            System.IO.File.Delete(written);
            Assert.Equal(0, Run("job.xlf", out output, folder));
            Assert.Single(Directory.GetFiles(folder, "job_*.xlf"));
        }

        [Fact]
        public void NoArgumentPrintsUsage()
        {
            // An empty argument string makes the console exit with 1 and print its usage text.
            Assert.Equal(1, Run("", out var output));
            Assert.Contains("Usage:", output);
        }
    }
}
