/*
 * Runs the example host under mono in a child process against a copied subassembly DLL, then
 * checks the proxy DLL that shows up beside it and the text each call prints. Every test gets two
 * fresh temporary directories: one holds Host.exe and the template, the other holds the DLL and
 * receives the proxy. The constructor fills them and Dispose deletes them. Most tests call Run
 * twice and change the template or a file time between the runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    // Each test starts the example host in a child process, as the subassembly's static constructor runs once a process.
    public class SubassemblyTests : IDisposable
    {
        /// <summary>
        /// One expected line per method the host invokes, in its call order; {0} takes the text
        /// each call should print after its name.
        /// </summary>
        private const string Calls = "GetLogicalNames {0}\nGetInputParameters {0}\nGetOutputParameters {0}\nDraw {0}\n";
        private const string Filled = "a4b663e22cd14d01b5e4f213ed68d33e 13.0.613.0";
        /// <summary>
        /// A fresh Guid gives each test instance its own directories, so no proxy from an earlier
        /// test can be found.
        /// </summary>
        private readonly string _hostDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly string _dllDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public SubassemblyTests()
        {
            foreach (string file in new[] { "Host.exe", "ProxyDllTemplate.tpl" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_hostDir, file));
            }
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LW4_RSt_O12_Tafel_4.dll"), Path.Combine(_dllDir, "LW4_RSt_O12_Tafel_4.dll"));
        }

        private string Template => Path.Combine(_hostDir, "ProxyDllTemplate.tpl");

        private string Proxy => Path.Combine(_dllDir, "a4b663e22cd14d01b5e4f213ed68d33e_Proxy.dll");

        private (int ExitCode, string Output) Run()
        {
            // The three arguments become Host.exe's path, then args[0] (DLL path) and args[1]
            // (type name).
            string arguments = $"\"{_hostDir}/Host.exe\" \"{_dllDir}/LW4_RSt_O12_Tafel_4.dll\" Subassembly.RStO12_Tafel_4_Zeile_2_V2019_1";
            ProcessStartInfo start = new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                // Reading stderr asynchronously while stdout is read avoids a deadlock when the
                // child fills one pipe.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Both streams are joined, so Contains finds messages from either; an exception
                // escaping Main gives a non-zero exit code.
                return (process.ExitCode, output + error.Result);
            }
        }

        [Fact]
        public void FirstRunCompilesTheProxyAndEveryCallReachesIt()
        {
            var run = Run();
            Assert.Equal(0, run.ExitCode);
            Assert.True(File.Exists(Proxy));
            Assert.Contains(string.Format(Calls, Filled), run.Output);
        }

        [Fact]
        public void ProxyNewerThanTheTemplateIsReused()
        {
            Run();
            // The broken template is dated a day before the proxy, so the run can pass only by
            // loading the existing proxy.
            File.WriteAllText(Template, "not C#");
            File.SetLastWriteTime(Template, File.GetLastWriteTime(Proxy).AddDays(-1));
            var run = Run();
            Assert.Equal(0, run.ExitCode);
            Assert.Contains(string.Format(Calls, Filled), run.Output);
        }

        [Fact]
        public void ProxyIsUsedWhenTheTemplateIsAbsent()
        {
            Run();
            File.Delete(Template);
            var run = Run();
            Assert.Equal(0, run.ExitCode);
            Assert.Contains(string.Format(Calls, Filled), run.Output);
        }

        [Fact]
        public void TemplateNewerThanTheProxyIsCompiledAgain()
        {
            Run();
            // Appending text after the placeholder and backdating the proxy means the expected "
            // changed" suffix appears only if the template is compiled again.
            File.WriteAllText(Template, File.ReadAllText(Template).Replace("%Version_Proxy%", "%Version_Proxy% changed"));
            File.SetLastWriteTime(Proxy, File.GetLastWriteTime(Template).AddDays(-1));
            var run = Run();
            Assert.Equal(0, run.ExitCode);
            Assert.Contains(string.Format(Calls, Filled + " changed"), run.Output);
        }

        [Fact]
        public void TemplateThatDoesNotCompileFailsTheLoad()
        {
            // With no earlier run there is no proxy, so the broken template must be compiled.
            File.WriteAllText(Template, "not C#");
            var run = Run();
            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains("Failed to compile assembly from source!", run.Output);
        }

        public void Dispose()
        {
            // A recursive delete also removes any proxy the run produced.
            Directory.Delete(_hostDir, true);
            Directory.Delete(_dllDir, true);
        }
    }
}
