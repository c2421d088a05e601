/*
 * Checks, by running the example host as a child process, that the subassembly class builds its
 * proxy library from the template on first use and passes each host call to it. It also checks
 * that the library is rebuilt when the template is newer and loaded as it is otherwise. The
 * constructor and Dispose give each test a fresh temp folder of copies, so no test sees another's
 * library. RunHost runs the host there and returns its exit code, stdout and stderr.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Subassembly.Tests
{
    /// <summary>
    /// The class's static constructor runs once a process, so each test runs the example host as a
    /// child process on copies of the host, the subassembly and the template in a folder of its own.
    /// </summary>
    public class SubassemblyTests : IDisposable
    {
        /// <summary>
        /// Each expected output line is a method name, a space, then this text.
        /// </summary>
        private const string Values = "CH_DE_Graben_verbaut_variabel_V2020 ca9c63c34fee488dad6f9ef4f648986a 13.0.613.0";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public SubassemblyTests()
        {
            Directory.CreateDirectory(_dir);
            foreach (var file in new[] { "Host.exe", "Subassembly.dll", "ProxyDllTemplate.tpl" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_dir, file));
        }

        private string Library => Path.Combine(_dir, "ca9c63c34fee488dad6f9ef4f648986a_Proxy.dll");

        private string Template => Path.Combine(_dir, "ProxyDllTemplate.tpl");

        public void Dispose() => Directory.Delete(_dir, true);

        private (int ExitCode, string Output, string Error) RunHost()
        {
            // The working folder makes the host's relative paths resolve to the copies in _dir.
            var start = new ProcessStartInfo("mono", "Host.exe Subassembly.dll Subassembly.CH_DE_Graben_verbaut_variabel_V2020")
            {
                WorkingDirectory = _dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(start))
            {
                // Stdout is read asynchronously while stderr is read to its end, so neither pipe
                // can fill up and stall the child.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output.Result, error);
            }
        }

        [Fact]
        public void FirstUseBuildsTheLibraryAndPassesEachCallToIt()
        {
            var run = RunHost();

            Assert.Equal(0, run.ExitCode);
            // The last element is "" because the output ends with a newline.
            Assert.Equal(
                new[] { "Draw " + Values, "GetLogicalNames " + Values, "GetInputParameters " + Values, "GetOutputParameters " + Values, "" },
                run.Output.Split('\n'));
            Assert.True(File.Exists(Library));
        }

        [Fact]
        public void LibraryNewerThanTemplateIsKeptAndOlderIsRebuilt()
        {
            RunHost();
            var built = File.ReadAllBytes(Library);
            // Any library built from the edited template prints "Redraw" where the old one prints
            // "Draw".
            File.WriteAllText(Template, File.ReadAllText(Template).Replace("\"Draw ", "\"Redraw "));

            // If the template is older than the library, the library is kept byte for byte despite
            // the edit.
            File.SetLastWriteTime(Template, File.GetLastWriteTime(Library).AddMinutes(-1));
            Assert.StartsWith("Draw " + Values, RunHost().Output);
            Assert.Equal(built, File.ReadAllBytes(Library));

            File.SetLastWriteTime(Template, File.GetLastWriteTime(Library).AddMinutes(1));
            Assert.StartsWith("Redraw " + Values, RunHost().Output);
        }

        [Fact]
        public void TemplateThatDoesNotCompileFailsAndLeavesNoLibrary()
        {
            RunHost();
            File.WriteAllText(Template, "class {");
            // Making the template newer forces a rebuild from the broken source.
            File.SetLastWriteTime(Template, File.GetLastWriteTime(Library).AddMinutes(1));

            var run = RunHost();

            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains("Failed to compile assembly from source!", run.Error);
            Assert.False(File.Exists(Library));
        }

        [Fact]
        public void LibraryWithoutTemplateIsLoadedAsItIs()
        {
            var first = RunHost();
            // Without a template, the library from the first run must serve every call unchanged.
            File.Delete(Template);

            var run = RunHost();

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(first.Output, run.Output);
        }
    }
}
