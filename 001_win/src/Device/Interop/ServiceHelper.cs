/*
 * Starts Windows services and reads their configured start type. StartService builds a
 * StartServiceTask, waits for it with WaitDone, and only then copies its TimedOut flag to the out
 * parameter, so the caller gets both the task and whether the 30-second wait ran out. GetStartType
 * reads the Start value from the service's key under HKLM instead of asking the service
 * controller.
 */
using System;
using System.ServiceProcess;
using Microsoft.Win32;

namespace ZALRELIN.Device.Interop
{
    /// <summary>Start type of a Windows service, as the Start value of its registry key.</summary>
    public enum ServiceStartType
    {
        BootStart = 0,
        SystemStart = 1,
        AutoStart = 2,
        DemandStart = 3,
        Disabled = 4
    }

    public static class ServiceHelper
    {
        private const int StartTimeoutMs = 30000;

        private class StartServiceTask : AsyncTask
        {
            private readonly string serviceName;
            public bool TimedOut;

            public StartServiceTask(string serviceName) : base(null, null)
            {
                this.serviceName = serviceName;
            }

            protected override bool OnWork(object userstate)
            {
                using (ServiceController sc = new ServiceController(serviceName))
                {
                    if (sc.Status != ServiceControllerStatus.Running)
                    {
                        // A service that is already starting is not started again, only waited
                        // for; a Running service returns true at once without a start.
                        if (sc.Status != ServiceControllerStatus.StartPending)
                            sc.Start();
                        try
                        {
                            sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(StartTimeoutMs));
                        }
                        catch (System.ServiceProcess.TimeoutException)
                        {
                            // Only a timeout is caught here; other ServiceController errors, such
                            // as an unknown service name, leave OnWork as exceptions.
                            TimedOut = true;
                            ErrorText = "Service start timed out";
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>Starts the service and waits until it runs; timeout tells whether the wait ran out.</summary>
        public static IAsyncTask StartService(string serviceName, out bool timeout)
        {
            StartServiceTask task = new StartServiceTask(serviceName);
            task.WaitDone();
            timeout = task.TimedOut;
            return task;
        }

        public static ServiceStartType GetStartType(string serviceName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName))
            {
                if (key == null)
                    throw new InvalidOperationException("Service not installed: " + serviceName);
                // A missing Start value counts as DemandStart (3), while a stored 2, for example,
                // maps to AutoStart.
                return (ServiceStartType)Convert.ToInt32(key.GetValue("Start", (int)ServiceStartType.DemandStart));
            }
        }
    }
}
