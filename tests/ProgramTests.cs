/*
 * Tests that run the built tool as a separate dotnet process on files in a fresh temporary folder,
 * the way a user would. Each test writes an input package.json, calls Run with the paths, and then
 * checks the files and the printed output. Dispose removes the folder afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FFX_ver_inc.Tests
{
    /// <summary>
    /// Запускаем собранную тулзу так же, как пользователь: dotnet FFX_ver_inc.dll и аргументы,
    /// на файлах во временной папке.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty folder.
        /// MissingArgumentsAreNamedAndNothingIsWritten relies on this when it checks that the
        /// folder is empty.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("ffx_ver_inc").FullName;
        private string PackageJson => Path.Combine(dir, "package.json");
        private string VersionJs => Path.Combine(dir, "version.js");

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static string Run(params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            // The tool's dll is expected next to the test assembly. ArgumentList passes each path
            // as one argument, even if it contains spaces.
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "FFX_ver_inc.dll"));
            foreach (string a in args) psi.ArgumentList.Add(a);
            using Process p = Process.Start(psi);
            // Stdout is read to the end before WaitForExit, so a full pipe cannot block the child.
            // Stderr is not redirected and is never checked.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        [Fact]
        public void RaisesLastNumberInBothFiles()
        {
            // The last part is raised as a number: 1.2.9 becomes 1.2.10, not 1.2.91. The other
            // keys must keep their values.
            File.WriteAllText(PackageJson, "{ \"name\": \"ext\", \"version\": \"1.2.9\", \"private\": true }");

            Run(PackageJson, VersionJs);

            JObject jo = JObject.Parse(File.ReadAllText(PackageJson));
            Assert.Equal("1.2.10", (string)jo["version"]);
            Assert.Equal("ext", (string)jo["name"]);
            Assert.True((bool)jo["private"]);
            Assert.Equal("function getVersion() { return \"1.2.10\"; }", File.ReadAllText(VersionJs));
        }

        [Fact]
        public void MissingArgumentsAreNamedAndNothingIsWritten()
        {
            Assert.Equal("Path to package.json not given", Run().Trim());
            Assert.Empty(Directory.GetFileSystemEntries(dir));

            File.WriteAllText(PackageJson, "{ \"version\": \"1.2.9\" }");
            Assert.Equal("Path to version.js not given", Run(PackageJson).Trim());
            Assert.Equal("{ \"version\": \"1.2.9\" }", File.ReadAllText(PackageJson));
            Assert.False(File.Exists(VersionJs));
        }

        [Fact]
        public void BadVersionOrMissingPackageJsonReportsAndLeavesFiles()
        {
            // "1.2" has only two parts. The test expects this to be reported and the file left
            // byte-for-byte unchanged.
            File.WriteAllText(PackageJson, "{ \"version\": \"1.2\" }");
            Assert.StartsWith("Problems! See below:", Run(PackageJson, VersionJs));
            Assert.Equal("{ \"version\": \"1.2\" }", File.ReadAllText(PackageJson));

            string absent = Path.Combine(dir, "absent.json");
            Assert.StartsWith("Problems! See below:", Run(absent, VersionJs));
            Assert.False(File.Exists(absent));
            Assert.False(File.Exists(VersionJs));
        }

        [Fact]
        public void UnwritableVersionJsReportsButKeepsRaisedVersion()
        {
            File.WriteAllText(PackageJson, "{ \"version\": \"1.2.9\" }");

            // The folder does not exist, so writing version.js fails. The test still expects
            // package.json to hold the raised version.
            string output = Run(PackageJson, Path.Combine(dir, "no_such_dir", "version.js"));

            Assert.StartsWith("Problems! See below:", output);
            Assert.Equal("1.2.10", (string)JObject.Parse(File.ReadAllText(PackageJson))["version"]);
        }
    }
}
