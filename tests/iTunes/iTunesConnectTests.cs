/*
 * Tests the USB connection check and repair against a device-node file whose path is passed
 * through the USB_DEVNODES environment variable, one line per node with an optional problem state
 * after the id. SetDevNodes rewrites that file and variable before each scenario, so each check
 * reads only the lines set just before it. Check runs the connection job to its end, and the
 * repair tests then read the file back to see what the repair changed.
 */
using System;
using System.IO;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.iTunesRepair;

namespace DrFone.Tests
{
    /// <summary>The USB connection jobs over the device-list stand-in ($USB_DEVNODES).</summary>
    public class iTunesConnectTests
    {
        /// <summary>
        /// Device id the tests treat as the Apple device, with or without a problem state appended;
        /// iTunesRepairTests reuses it.
        /// </summary>
        internal const string Apple = @"USB\VID_05AC&PID_12A8\0123456789";

        /// <summary>Writes the host's USB device nodes (id, then problem state) and returns the file.</summary>
        internal static string SetDevNodes(params string[] lines)
        {
            string file = Path.Combine(TestEnv.NewDir("usb"), "devnodes");
            File.WriteAllLines(file, lines);
            // The variable is process-wide, so the last call decides what every later check in the
            // process reads.
            Environment.SetEnvironmentVariable("USB_DEVNODES", file);
            return file;
        }

        private static IAsyncTask Check()
        {
            // Both callbacks are null, so the job's outcome is read only from the returned task's
            // ErrorCode and ErrorText after WaitDone blocks.
            IAsyncTask task = new iTunesRepairManager().CheckiTunesConnect(null, null);
            task.WaitDone();
            return task;
        }

        [Fact]
        public void CheckiTunesConnect_TellsNoDevice_WorkingDevice_AndDriverFailure()
        {
            // No Apple line at all gives code 2 and a failed wait, even though another device has
            // a problem state.
            SetDevNodes(@"USB\VID_046D&PID_C52B\5&1 FailedInstall", @"USB\ROOT_HUB30\4&2");
            IAsyncTask none = Check();
            Assert.Equal(2, none.ErrorCode);
            Assert.Equal("NoDeviceConnected", none.ErrorText);
            Assert.False(none.WaitDone());

            // A bare Apple line counts as working even while another device is in a failed state.
            SetDevNodes(@"USB\VID_046D&PID_C52B\5&1 FailedInstall", Apple);
            IAsyncTask working = Check();
            Assert.True(working.WaitDone());
            Assert.Equal(0, working.ErrorCode);

            SetDevNodes(Apple + " HeldForEject");
            IAsyncTask failed = Check();
            Assert.Equal(4, failed.ErrorCode);
            Assert.Equal("DriverFailed", failed.ErrorText);
        }

        [Fact]
        public void RepairiTunesConnect_EnablesADisabledAppleDevice()
        {
            // Before the repair the disabled Apple node gives code 4; afterwards only the Apple
            // line loses its state, and the other device stays disabled whatever its letter case.
            string file = SetDevNodes(Apple + " Disabled", @"USB\VID_046D&PID_C52B\5&1 Disabled");
            Assert.Equal(4, Check().ErrorCode);

            Assert.True(new iTunesRepairManager().RepairiTunesConnect(null, null).WaitDone());

            string[] nodes = File.ReadAllLines(file);
            Assert.Equal(Apple, nodes[0]);
            Assert.EndsWith("disabled", nodes[1].ToLowerInvariant());
            Assert.Equal(0, Check().ErrorCode);
        }

        [Fact]
        public void RepairiTunesConnect_WithoutAppleDevice_DoesNothing()
        {
            // The log is cleared first, so the empty-log assertion covers only what this repair
            // ran.
            File.Delete(TestEnv.StubLog);
            SetDevNodes(@"USB\VID_046D&PID_C52B\5&1 DeviceNotThere");
            Assert.True(new iTunesRepairManager().RepairiTunesConnect(null, null).WaitDone());
            Assert.Equal(string.Empty, TestEnv.ReadStubLog());
        }

        [Fact]
        public void StartInstallService_OffWindows_StartsNothing()
        {
            Assert.False(DriverInstallerServiceHelper.StartInstallService());
        }
    }
}
