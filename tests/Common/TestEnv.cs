using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrFone.Tests
{
    /// <summary>
    /// One temp folder per test run: Mono's registry (HKLM under MONO_REGISTRY_PATH), application data,
    /// the stand-ins' log and stubs/bin on PATH. Removed when the run ends. Mono reads HOME (HKCU, the
    /// user's folders) once at start, so the test command also starts the runner with HOME in a temp folder.
    /// </summary>
    internal static class TestEnv
    {
        /// <summary>
        /// A GUID in the folder name keeps separate runs from sharing a root.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "drfone-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string StubLog = Path.Combine(Root, "stub.log");
        public static readonly string RepoDir = FindRepo();

        static TestEnv()
        {
            Directory.CreateDirectory(Path.Combine(Root, "home"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Root, "home"));
            // Cleared so the application data folder is taken from HOME, set above.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Environment.SetEnvironmentVariable("CommonProgramFiles(x86)", Path.Combine(Root, "Common Files (x86)"));
            Environment.SetEnvironmentVariable("STUB_LOG", StubLog);
            // stubs/bin comes first, so its programs are found before any of the same name on the
            // system.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(RepoDir, "stubs", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            EventHandler cleanup = (s, e) => { try { Directory.Delete(Root, true); } catch (IOException) { } };
            // Registered on both events; the second delete finds no folder and throws
            // DirectoryNotFoundException, an IOException, which cleanup ignores.
            AppDomain.CurrentDomain.DomainUnload += cleanup;
            AppDomain.CurrentDomain.ProcessExit += cleanup;
        }

        /// <summary>Sets the environment up; call before anything reads the registry or the user's folders.</summary>
        public static void Ensure()
        {
        }

        private static string FindRepo()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up to the folder holding DrFone.sln, or null if none has it. TrimEnd matters:
            // GetDirectoryName of "a/b/" is "a/b", so without it the first step would not move.
            while (dir != null && !File.Exists(Path.Combine(dir, "DrFone.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        /// <summary>A new empty folder under the run's temp folder.</summary>
        public static string NewDir(string name)
        {
            string dir = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Removes a registry tree (HKLM or HKCU) so a test starts clean.</summary>
        public static void ClearKey(RegistryKey root, string path)
        {
            // false: a missing tree is not an error.
            root.DeleteSubKeyTree(path, false);
        }

        public static string ReadStubLog()
        {
            return File.Exists(StubLog) ? File.ReadAllText(StubLog) : string.Empty;
        }
    }
}
