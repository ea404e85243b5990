/*
 * Tests the iTunes repair and lookup code against installs laid out in temp folders and in the
 * file-backed Mono registry that TestEnv points to. AddComponent and InstalliTunes write uninstall
 * entries and App Paths whose locations hold placeholder files or copies of the tested assembly.
 * ResetRegistry clears those trees first, so a test sees only the entries it wrote. The tests then
 * run the component check to completion through its callbacks, call the private store-app reader
 * through reflection, and query iTunesAppHelper and OSUtils directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Xunit;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.iTunesRepair;
using ZALRELIN.iTunesApp;

namespace DrFone.Tests
{
    /// <summary>
    /// The tests share one registry, and the assembly-wide setting that turns off test
    /// parallelization keeps them from running at the same time.
    /// </summary>
    public class iTunesCheckTests
    {
        internal const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        internal const string AppPaths = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\iTunes.exe";

        /// <summary>
        /// Writes an Apple uninstall entry whose InstallLocation holds the given files.
        /// </summary>
        internal static string AddComponent(string name, string location, params string[] files)
        {
            // Each listed file is written with the text x so that it exists under InstallLocation.
            Directory.CreateDirectory(location);
            foreach (string f in files)
                File.WriteAllText(Path.Combine(location, f), "x");
            // Every call adds a new GUID subkey, so repeated names make separate entries.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Uninstall + @"\{" + Guid.NewGuid() + "}"))
            {
                key.SetValue("DisplayName", name);
                key.SetValue("HelpLink", "http://www.apple.com/support/");
                key.SetValue("InstallLocation", location);
            }
            return location;
        }

        /// <summary>An iTunes install: App Paths in HKCU, iTunes.exe (a real PE with a file version) and its uninstall entry.</summary>
        internal static string InstalliTunes(string root)
        {
            string dir = Path.Combine(root, "iTunes");
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(dir, "iTunes.exe");
            // A copy of the tested assembly gives a real PE with a file version for the version
            // lookup.
            File.Copy(typeof(iTunesRepairManager).Assembly.Location, exe, true);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AppPaths))
                key.SetValue("", exe);
            // The uninstall entry for iTunes lists the folder only, with no files.
            AddComponent("iTunes", dir);
            return exe;
        }

        internal static void ResetRegistry()
        {
            // Ensure runs first so that the registry path is set before Registry is touched.
            TestEnv.Ensure();
            // With false, DeleteSubKeyTree does not throw when the tree is missing, so this works
            // on a fresh registry.
            TestEnv.ClearKey(Registry.LocalMachine, Uninstall);
            TestEnv.ClearKey(Registry.CurrentUser, AppPaths);
        }

        [Fact]
        public void CheckiTunes_ReportsEveryComponent_AndTheOneWhoseFilesAreMissing()
        {
            string root = TestEnv.NewDir("check");
            ResetRegistry();
            InstalliTunes(root);
            // Outside Windows, backslashes are not separators and this path is not rooted, so it
            // becomes a single folder under root named with the whole string.
            string pf = Path.Combine(root, @"C:\Program Files\Common Files\Apple");
            AddComponent("Apple Mobile Device Support", Path.Combine(pf, "Mobile Device Support"), "MobileDevice.dll");
            AddComponent("Apple Software Update", Path.Combine(pf, "Apple Software Update"), "SoftwareUpdate.exe");
            // The Bonjour folder gets no files; it is the case expected to fail.
            AddComponent("Bonjour", Path.Combine(root, "Bonjour"));
            // The 32-bit entry sits under the CommonProgramFiles(x86) folder that TestEnv set.
            AddComponent("Apple Application Support (32-bit)", Path.Combine(Environment.GetEnvironmentVariable("CommonProgramFiles(x86)"), "Apple", "Apple Application Support"), "CoreFoundation.dll");
            AddComponent("Apple Application Support (64-bit)", Path.Combine(pf, "Apple Application Support"), "CoreFoundation.dll");

            var steps = new List<iTunesCheckStep>();
            var results = new Dictionary<iTunesCheckStep, iTunesErrorCode>();
            int completedCount = 0;
            SyncCompletedEventArgs done = null;
            // Each step change records the next step, each result is stored under its step, and
            // completion keeps its arguments and counts the calls.
            IAsyncTask task = new iTunesRepairManager().CheckiTunes(
                (old, next) => steps.Add(next),
                (step, name, e) => results[step] = e,
                (s, e) => { done = e; Interlocked.Increment(ref completedCount); }, "state");

            Assert.True(task.WaitDone());
            // A short pause so that a late second completion call would still be counted.
            Thread.Sleep(100);
            Assert.Equal(1, completedCount);
            Assert.True(done.IsSuccessCompleted);
            Assert.Equal("state", done.UserState);
            Assert.Equal(new[] { iTunesCheckStep.iTunes, iTunesCheckStep.AppleMobileDeviceSupport, iTunesCheckStep.AppleSoftwareUpdate,
                iTunesCheckStep.Bonjour, iTunesCheckStep.AppleApplicationSupport32, iTunesCheckStep.AppleApplicationSupport64 }, steps.ToArray());
            Assert.Equal(iTunesErrorCode.BonjourError, results[iTunesCheckStep.Bonjour]);
            // Removed so the check below covers every other step.
            results.Remove(iTunesCheckStep.Bonjour);
            Assert.All(results.Values, e => Assert.Equal(iTunesErrorCode.Success, e));
        }

        [Fact]
        public void StoreAppComponents_AreUninstalledByTheWholePackageName()
        {
            // The store-app branch runs on Windows 10 only (OSVersion is Unknown here), so its reader is called directly.
            string package = "AppleInc.iTunes_12.10.1.4_x64__nzyj5cx40ttqa", dir = Path.Combine(TestEnv.NewDir("store"), package);
            // The folder is named with the whole package name, which each component's
            // UninstallString must equal.
            Directory.CreateDirectory(dir);
            // Each copy is a real PE; on Unix the names with backslashes are plain file names
            // inside dir.
            foreach (string f in new[] { "iTunes.exe", @"AMDS64\AppleMobileDeviceProcess.exe", "CoreFoundation.dll", @"VFS\ProgramFilesCommonX86\Apple\Apple Application Support\CoreFoundation.dll" })
                File.Copy(typeof(iTunesRepairManager).Assembly.Location, Path.Combine(dir, f));
            iTunesInfoTask info = new iTunesInfoTask(null, null);
            typeof(iTunesInfoTask).GetMethod("GetiTunesAppComponets", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(info, new object[] { dir });
            Assert.Equal(4, info.iTunesComponents.Length);
            Assert.All(info.iTunesComponents, c => Assert.Equal(package, c.UninstallString));
        }

        [Fact]
        public void iTunesAppHelper_FindsTheInstall_AndItsVersion()
        {
            ResetRegistry();
            // With no App Paths or uninstall entry, the version comes back empty.
            Assert.Equal(string.Empty, iTunesAppHelper.GetItunesVersion());
            string exe = InstalliTunes(TestEnv.NewDir("app"));

            Assert.Equal(Path.GetDirectoryName(exe), iTunesAppHelper.GetiTunesAPPPathDir());
            Assert.Equal(FileVersionInfo.GetVersionInfo(exe).FileVersion, iTunesAppHelper.GetItunesVersion());
            // Expected path: the parent of the Personal folder plus the relative part, joined with
            // backslashes as given.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.Personal)), "Apple\\MobileSync\\Backup"),
                iTunesAppHelper.iTunesAppBackupPath);
            // For an exe that does not exist, the method is expected to return true.
            Assert.True(iTunesAppHelper.RunAppleMobileDeviceProcess(Path.Combine(TestEnv.Root, "missing", "AppleMobileDeviceProcess.exe")));
        }

        [Fact]
        public void OSUtils_AnswersThroughTheKernel32StandIn()
        {
            Assert.True(OSUtils.IsPlatformX64());
            Assert.Equal(FriendlyOSVersion.Unknown, OSUtils.OSVersion);
            Assert.Equal(WindowsProductType.NTWorkStation, OSUtils.WindowsProductType);
            // Read only to show the property does not throw; its value is not checked.
            bool admin = OSUtils.IsAdminUser;
        }
    }
}
