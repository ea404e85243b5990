/*
 * Wraps driver installation steps as IAsyncTask objects: InstallExeDriver and
 * ChangeDeviceNodeState only build a task around their arguments, and the work happens later in
 * OnWork. ProcessTask starts a program without a shell or window, blocks until it exits and treats
 * a non-zero exit code as failure. DevNodeStateTask asks DeviceHelper to enable or disable a
 * device node and reports a refusal as error code -1. KillProcess does its work directly, without
 * a task.
 */
using System;
using System.Diagnostics;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Interop
{
    /// <summary>
    /// Runs driver installers and changes device node states.
    /// </summary>
    public static class DriverInstallerUtils
    {
        /// <summary>
        /// Only EnableDevice is defined, and DevNodeStateTask treats any other value as a request
        /// to disable the node.
        /// </summary>
        public enum StateChangeCode
        {
            EnableDevice = 1
        }

        private class ProcessTask : AsyncTask
        {
            private readonly string exe, args;

            public ProcessTask(string exe, string args) : base(null, null)
            {
                this.exe = exe;
                this.args = args;
            }

            protected override bool OnWork(object userstate)
            {
                Loger.WriteLine("Run " + exe + " " + args, LogLevel.Info | LogLevel.ToFile);
                ProcessStartInfo info = new ProcessStartInfo(exe, args);
                // CreateNoWindow only takes effect with shell execution off, and with it off the
                // exe is started as a file whose exit code can be read.
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit();
                    // Exit code 0 is success; an exit code of 3, for example, gives ErrorText
                    // ending in "exit code 3" and OnWork returns false.
                    ErrorCode = process.ExitCode;
                }
                ErrorText = exe + " exit code " + ErrorCode;
                return ErrorCode == 0;
            }
        }

        private class DevNodeStateTask : AsyncTask
        {
            private readonly string instanceId;
            private readonly StateChangeCode code;

            public DevNodeStateTask(string instanceId, StateChangeCode code) : base(null, null)
            {
                this.instanceId = instanceId;
                this.code = code;
            }

            protected override bool OnWork(object userstate)
            {
                if (DeviceHelper.SetDevNodeEnabled(instanceId, code == StateChangeCode.EnableDevice))
                    return true;
                ErrorCode = -1;
                ErrorText = "No device node " + instanceId;
                return false;
            }
        }

        /// <summary>Runs a program and waits for it; the task's error code is its exit code, success when 0.</summary>
        public static IAsyncTask InstallExeDriver(IntPtr hwndOwner, string exe, string args)
        {
            return new ProcessTask(exe, args);
        }

        public static IAsyncTask ChangeDeviceNodeState(string instanceId, StateChangeCode code)
        {
            return new DevNodeStateTask(instanceId, code);
        }

        public static void KillProcess(int processId)
        {
            using (Process process = Process.GetProcessById(processId))
            {
                process.Kill();
                // Waits at most 5 seconds for the process to end, then disposes it whether or not
                // it has ended.
                process.WaitForExit(5000);
            }
        }
    }
}
