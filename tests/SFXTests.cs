/*
 * Builds a self-extracting archive by passing metadata and the content folder to Packer.Pack along
 * with the built SFX.exe stub. Each archive then runs under mono as its own process, and the tests
 * assert its exit code and read its standard error. xUnit makes a new instance for each test, so
 * each test gets a fresh work directory, created in the constructor and removed in Dispose. The
 * cases cover a full extract-and-run, a trailing offset that points past the end, and metadata of
 * a foreign type.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using ZenleZo;

namespace SFX.Tests {

    /// <summary>
    /// Carries the same command fields as the real metadata but has a different full name, so the
    /// stub's binder should refuse it before any command runs.
    /// </summary>
    [Serializable]
    public class OtherMetaData {
        public string PostExtractCommand;
        public string[] PostExtractCommandArgs;
    }

    /// <summary>
    /// Each test packs an archive from the built stub and runs it under mono as its own process.
    /// </summary>
    public class SFXTests : IDisposable {

        /// <summary>
        /// "N" formats the GUID as 32 hex digits with no hyphens, giving each test instance its own
        /// directory.
        /// </summary>
        private readonly string workDir = Path.Combine(Path.GetTempPath(), "sfx-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The test expects the built SFX.exe stub to be copied next to the test assembly.
        /// </summary>
        private readonly string stubPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SFX.exe");

        public SFXTests() {
            // CreateDirectory also makes the missing parent directories, so this one call creates
            // both content and content/sub.
            Directory.CreateDirectory(Path.Combine(workDir, "content", "sub"));
        }

        public void Dispose() {
            Directory.Delete(workDir, true);
        }

        [Fact]
        public void ExtractsRunsTheCommandInTheFolderAndDeletesIt() {
            var record = Path.Combine(workDir, "record.txt");
            WriteContent("a.txt", "alpha\n");
            WriteContent(Path.Combine("sub", "b.txt"), "beta\n");
            // The script records the working directory, then both files' contents, then each
            // argument in brackets on its own line.
            WriteContent("record.sh", "out='" + record + "'\npwd > \"$out\"\ncat a.txt sub/b.txt >> \"$out\"\nfor a in \"$@\"; do echo \"[$a]\" >> \"$out\"; done\n");

            var stderr = PackAndRun(new SelfExtractingArchiveMetaData {
                DialogTitle = "Setup",
                DialogText = "Extracting {setup}",
                PostExtractCommand = "/bin/sh",
                PostExtractCommandArgs = new[] { "record.sh", "one two", "three" }
            }, 0);

            var lines = File.ReadAllLines(record);
            // The first line is the folder the command ran in. It must lie under the temp path and
            // be gone afterwards. "[one two]" shows that an argument containing a space arrives as
            // a single argument.
            Assert.StartsWith(Path.GetTempPath(), lines[0]);
            Assert.Equal(new[] { "alpha", "beta", "[one two]", "[three]" }, lines.Skip(1));
            Assert.False(Directory.Exists(lines[0]));
            Assert.Contains("line 1 Extracting {setup} 100 %", stderr);
        }

        [Fact]
        public void RefusesAFileWhoseOffsetPointsPastItsEnd() {
            var exePath = Path.Combine(workDir, "plain.exe");
            File.Copy(stubPath, exePath);
            using(var stream = File.Open(exePath, FileMode.Append)) {
                // Appending long.MaxValue as the final 8 bytes makes the trailing metadata offset
                // point far past the end of the file.
                stream.Write(BitConverter.GetBytes(long.MaxValue), 0, sizeof(long));
            }

            Assert.Contains(exePath + " is not a self extracting archive", Run(exePath, 1));
        }

        [Fact]
        public void RefusesMetaDataOfAnotherTypeAndRunsNothing() {
            var marker = Path.Combine(workDir, "ran");

            var stderr = PackAndRun(new OtherMetaData {
                PostExtractCommand = "/bin/sh",
                PostExtractCommandArgs = new[] { "-c", "touch '" + marker + "'" }
            }, 1);

            Assert.Contains(typeof(OtherMetaData).FullName + " is not allowed", stderr);
            // An exit code of 1 with no marker file shows that the rejection came before the
            // command could run.
            Assert.False(File.Exists(marker));
        }

        private void WriteContent(string relativePath, string text) {
            File.WriteAllText(Path.Combine(workDir, "content", relativePath), text);
        }

        private string PackAndRun(object metaData, int expectedExitCode) {
            var exePath = Path.Combine(workDir, "packed.exe");
            Packer.Program.Pack(stubPath, exePath, metaData, Path.Combine(workDir, "content"));
            return Run(exePath, expectedExitCode);
        }

        private static string Run(string exePath, int expectedExitCode) {
            var startInfo = new ProcessStartInfo("mono", "\"" + exePath + "\"") {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using(var process = Process.Start(startInfo)) {
                // Standard error is read to its end before WaitForExit, so a full pipe cannot
                // block the child while the parent waits. On failure, the assertion shows the
                // captured output.
                var stderr = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(expectedExitCode == process.ExitCode, stderr);
                return stderr;
            }
        }
    }
}
