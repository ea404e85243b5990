/*
 * Each test gets a fresh registry, an iTunes copy in a temp folder, an empty msiexec log and an
 * HttpListener on a free loopback port that serves the fixture package at /package and plain text
 * at /garbage. WritePlist points the version list at one of those paths, Run starts a job with a
 * counting completion handler and waits for it, and InstalledMsis reads back which MSIs the log
 * shows were installed and in what order. Dispose closes the listener and deletes the version
 * list.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Interop;
using ZALRELIN.Device.iTunesRepair;

namespace DrFone.Tests
{
    /// <summary>
    /// The repair jobs, with iTunes installed in a temp folder, the setup package (a plain .7z of MSIs)
    /// served by a local listener, iTunesVersion.plist pointing at it, and msiexec.exe the logging stand-in.
    /// </summary>
    public class iTunesRepairTests : IDisposable
    {
        private readonly HttpListener server = new HttpListener();
        private readonly string baseUrl, version;
        /// <summary>
        /// Lives in the application folder, so Dispose deletes it to keep it from reaching the next
        /// test.
        /// </summary>
        private readonly string plist = Path.Combine(BaseConfig.AppPath, "iTunesVersion.plist");

        public iTunesRepairTests()
        {
            iTunesCheckTests.ResetRegistry();
            // The file version of the installed copy goes into the plist, so the listed version
            // matches the installed one.
            version = FileVersionInfo.GetVersionInfo(iTunesCheckTests.InstalliTunes(TestEnv.NewDir("repair"))).FileVersion;
            File.Delete(TestEnv.StubLog);
            // Binding port 0 lets the OS pick a free port; the probe is stopped so HttpListener
            // can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            baseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            server.Prefixes.Add(baseUrl);
            server.Start();
            // Background thread, so a listener still blocked in GetContext does not keep the test
            // process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            byte[] package = File.ReadAllBytes(Path.Combine(TestEnv.RepoDir, "tests", "iTunes", "Fixtures", "iTunesPackage.7z"));
            while (server.IsListening)
            {
                HttpListenerContext c;
                // Closing the listener in Dispose makes GetContext throw one of these, and
                // returning ends the thread.
                try { c = server.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                // Any other path gets no body and a 404, as WritePlist("missing") relies on.
                byte[] body = c.Request.Url.AbsolutePath == "/package" ? package
                    : c.Request.Url.AbsolutePath == "/garbage" ? System.Text.Encoding.ASCII.GetBytes("this is not an archive") : null;
                c.Response.StatusCode = body == null ? 404 : 200;
                if (body != null)
                    c.Response.OutputStream.Write(body, 0, body.Length);
                c.Response.Close();
            }
        }

        public void Dispose()
        {
            server.Close();
            File.Delete(plist);
        }

        private void WritePlist(string path)
        {
            // The 64-bit and 32-bit URLs are the same, so the package is fetched from this
            // listener on either architecture.
            File.WriteAllText(plist, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>iTunes</key><dict>"
                + "<key>Version</key><string>" + version + "</string><key>64BitUrl</key><string>" + baseUrl + path + "</string>"
                + "<key>32BitUrl</key><string>" + baseUrl + path + "</string></dict></dict></plist>");
        }

        /// <summary>Runs a job to its end; checks that completed fired once and agrees with the task.</summary>
        private static IAsyncTask Run(Func<SyncCompletedHandler, IAsyncTask> start)
        {
            int count = 0;
            SyncCompletedEventArgs args = null;
            // Interlocked, because the handler may run on another thread than the test.
            IAsyncTask task = start((s, e) => { args = e; Interlocked.Increment(ref count); });
            bool ok = task.WaitDone();
            // The pause gives a late or second completion call time to arrive before the count is
            // checked.
            Thread.Sleep(100);
            Assert.Equal(1, count);
            Assert.Equal(ok, args.IsSuccessCompleted);
            return task;
        }

        private static string[] InstalledMsis()
        {
            // Multiline makes ^ and $ match each log line; the result keeps the log's order, with
            // folders stripped from the MSI paths.
            return Regex.Matches(TestEnv.ReadStubLog(), @"^msiexec\.exe \[/qn\] \[/i\] \[(.+)\] \[/norestart\]$", RegexOptions.Multiline)
                .Cast<Match>().Select(m => Path.GetFileName(m.Groups[1].Value)).ToArray();
        }

        [Fact]
        public void RepairiTunes_ClosesiTunes_DownloadsExtractsAndInstallsTheBrokenComponent()
        {
            // A copy of sleep named iTunes runs for 60 seconds, so the repair must end it for
            // WaitForExit to succeed within 5 seconds.
            string fake = Path.Combine(TestEnv.NewDir("proc"), "iTunes");
            File.Copy("/bin/sleep", fake);
            Process.Start("chmod", "+x \"" + fake + "\"").WaitForExit();
            Process running = Process.Start(fake, "60");
            WritePlist("package");

            IAsyncTask task = Run(done => new iTunesRepairManager().RepairiTunes(iTunesErrorCode.AppleMobileDeviceSupportError, done, null));

            Assert.True(task.WaitDone());
            Assert.True(running.WaitForExit(5000));
            Assert.Equal(new[] { "AppleMobileDeviceSupport64.msi" }, InstalledMsis());
            // Only the broken component is installed, yet Bonjour64.msi is on disk, so the whole
            // package was extracted.
            Assert.True(File.Exists(Path.Combine(BaseConfig.MyAppDataPath, "iTunesRepair", "iTunes", "Bonjour64.msi")));

            Process other = Process.Start("sleep", "60");
            iTunesHelper.CloseProcess(other.Id);
            Assert.True(other.WaitForExit(5000));
        }

        [Fact]
        public void RepairiTunes_MixedVersions_UninstallsBeforeReinstalling()
        {
            WritePlist("package");
            Assert.True(Run(done => new iTunesRepairManager().RepairiTunes(iTunesErrorCode.iTunesMixed | iTunesErrorCode.iTunesError, done, null)).WaitDone());
            string log = TestEnv.ReadStubLog();
            // The range starts at 0, so a missing Remove-AppxPackage (IndexOf -1) fails, as does
            // one logged after the first msiexec call.
            Assert.InRange(log.IndexOf("Remove-AppxPackage"), 0, log.IndexOf("msiexec.exe"));
            Assert.Equal(6, InstalledMsis().Length);
        }

        [Fact]
        public void Repair_ReadsTheVersionListOpenedElsewhere()
        {
            WritePlist("package");
            // The plist stays open with FileShare.Read while the repair runs, so the repair has to
            // read it with sharing that allows this.
            using (new FileStream(plist, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.True(Run(done => new iTunesRepairManager().RepairiTunes(iTunesErrorCode.BonjourError, done, null)).WaitDone());
            Assert.Equal(new[] { "Bonjour64.msi" }, InstalledMsis());
        }

        [Fact]
        public void InstallerTask_FailsWithANonZeroErrorCode()
        {
            // Nobody started it: the wait runs it; still running when the wait ends; cannot be started.
            Assert.Equal(3, IAsyncTaskHelper.WaitResultErrorCode(DriverInstallerUtils.InstallExeDriver(IntPtr.Zero, "sh", "-c \"exit 3\""), 5000));
            // The 100 ms wait ends before sleep 2 exits, so the result is non-zero.
            Assert.NotEqual(0, IAsyncTaskHelper.WaitResultErrorCode(DriverInstallerUtils.InstallExeDriver(IntPtr.Zero, "sleep", "2"), 100));
            IAsyncTask missing = DriverInstallerUtils.InstallExeDriver(IntPtr.Zero, Path.Combine(TestEnv.Root, "missing.exe"), "");
            Assert.False(missing.WaitDone());
            Assert.NotEqual(0, missing.ErrorCode);
        }

        [Fact]
        public void AdvancedRepairiTunes_InstallsEveryComponent()
        {
            WritePlist("package");
            IAsyncTask task = Run(done => new iTunesRepairManager().AdvancedRepairiTunes(done, null));
            Assert.True(task.WaitDone());
            // Assert.Equal compares arrays in order, so this also fixes the install order.
            Assert.Equal(new[] { "AppleApplicationSupport.msi", "AppleApplicationSupport64.msi", "AppleMobileDeviceSupport64.msi",
                "Bonjour64.msi", "AppleSoftwareUpdate.msi", "iTunes64.msi" }, InstalledMsis());
        }

        [Fact]
        public void RepairDrivers_InstallsTheDriverPackages_InCountedSteps()
        {
            WritePlist("package");
            IAsyncTask task = Run(done => new iTunesRepairManager().RepairDrivers(iTunesRepairKind.CurrentDrivers, done, null));
            Assert.True(task.WaitDone());
            Assert.Equal(new[] { "AppleApplicationSupport.msi", "AppleApplicationSupport64.msi", "AppleMobileDeviceSupport64.msi" }, InstalledMsis());
            // Five counted steps, three of which line up with the three MSIs logged, and progress
            // ends at 100.
            Assert.Equal(3 + 2, ((AsyncTask)task).StepCount);
            Assert.Equal(100, ((AsyncTask)task).Progress);
        }

        [Fact]
        public void RepairiTunesConnect_ReinstallsiTunes_ForAnAppleDeviceInAProblemState()
        {
            WritePlist("package");
            // A DeviceNotThere state leads to a full reinstall of six MSIs, while a Disabled node
            // is only re-enabled.
            iTunesConnectTests.SetDevNodes(iTunesConnectTests.Apple + " DeviceNotThere");
            Assert.True(new iTunesRepairManager().RepairiTunesConnect(null, null).WaitDone());
            Assert.Equal(6, InstalledMsis().Length);
        }

        [Fact]
        public void Repair_FailsWithTheDownloadOrExtractionErrorCode()
        {
            WritePlist("missing");
            IAsyncTask notFound = Run(done => new iTunesRepairManager().RepairiTunes(iTunesErrorCode.BonjourError, done, null));
            // The listener answers 404 for this path, which the job reports as -2.
            Assert.Equal(-2, notFound.ErrorCode);

            // Newest* kinds take the https fallback URL, which nothing answers here.
            IAsyncTask newest = Run(done => new iTunesRepairManager().RepairDrivers(iTunesRepairKind.NewestDrivers, done, null));
            Assert.Equal(-2, newest.ErrorCode);

            WritePlist("garbage");
            IAsyncTask notArchive = Run(done => new iTunesRepairManager().RepairiTunes(iTunesErrorCode.BonjourError, done, null));
            // A 200 response whose body is not an archive fails with -3 instead.
            Assert.Equal(-3, notArchive.ErrorCode);
            Assert.False(notArchive.WaitDone());
            // The log is not cleared between the three jobs, so this shows none of them installed
            // anything.
            Assert.Empty(InstalledMsis());
        }
    }
}
