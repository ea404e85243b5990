/*
 * Starts the check and repair tasks behind IiTunesRepairManage and starts a driver installer
 * service. Each manager method creates its task, calls Start and returns the running task, so
 * results arrive through the completed handler. The three repair entry points share
 * iTunesRepairTask and differ only in the constructor argument they pass.
 * DriverInstallerServiceHelper starts the service only when CheckService finds that it exists and
 * is neither Disabled nor DemandStart.
 */
using System;
using System.ServiceProcess;
using ZALRELIN.Common;
using ZALRELIN.Device.Interop;

namespace ZALRELIN.Device.iTunesRepair
{
  public  class iTunesRepairManager:IiTunesRepairManage
    {

      public IAsyncTask CheckiTunes(StepHandler setstep, CheckStepHandler checkstep, SyncCompletedHandler completed, object userstate)
      {
          iTunesCheckTask ictask = new iTunesCheckTask(setstep,checkstep,completed,userstate);
          ictask.Start();
          return ictask;
      }

      public IAsyncTask RepairiTunes(iTunesErrorCode errorcode, SyncCompletedHandler completed, object userstate)
      {
          iTunesRepairTask irepairtask = new iTunesRepairTask(errorcode,completed,userstate);
          irepairtask.Start();
          return irepairtask;
      }

      public IAsyncTask AdvancedRepairiTunes(SyncCompletedHandler completed, object userstate)
      {
          iTunesRepairTask irepairtask = new iTunesRepairTask(true, completed, userstate);
          irepairtask.Start();
          return irepairtask;
      }

      public IAsyncTask CheckiTunesConnect(SyncCompletedHandler completed, object userstate)
      {
          Connect.iTunesConnectCheckTask task = new Connect.iTunesConnectCheckTask(completed, userstate);
          task.Start();
          return task;
      }

      public IAsyncTask RepairiTunesConnect(SyncCompletedHandler completed, object userstate)
      {
          Connect.iTunesConnectRepairTask task = new Connect.iTunesConnectRepairTask(completed, userstate);
          task.Start();
          return task;
      }

      public IAsyncTask RepairDrivers(iTunesRepairKind kind, SyncCompletedHandler completed, object userstate)
      {
          iTunesRepairTask irepairtask = new iTunesRepairTask(kind, completed, userstate);
          irepairtask.Start();
          return irepairtask;

      }
    }
    public class DriverInstallerServiceHelper
    {
        private static string DriverInstallerServiceName = "WsDrvInst";
        /// <summary>
        /// Returns the timeout flag that ServiceHelper.StartService sets, after WaitDone has been
        /// called on its result. The flag is false when CheckService rejects the service or when
        /// any exception occurs.
        /// </summary>
        public static bool StartInstallService()
        {
            bool timeout = false;
            try
            {
               if( CheckService(DriverInstallerServiceName))
                  ServiceHelper.StartService(DriverInstallerServiceName, out  timeout).WaitDone();
            }
            catch (Exception ex)
            {
                timeout = false;
                Loger.WriteLine("Start Service DriverInstall failed: ", ex);
            }
            return timeout;
        }

        /// <summary>
        /// Returns true only on Windows, when the start type is neither Disabled nor DemandStart
        /// and reading ServiceController.Status succeeds. Status throws InvalidOperationException
        /// for a service that does not exist, and the empty catch turns that, like any other error,
        /// into false.
        /// </summary>
        private static bool CheckService(string serviceName)
        {
            if (OSUtils.IsWindows)
            {
                try
                {
                    ServiceStartType type = ServiceHelper.GetStartType(serviceName);
                    if (type != ServiceStartType.Disabled && type != ServiceStartType.DemandStart)
                    {
                        using ServiceController sc = new ServiceController(serviceName);
                        ServiceControllerStatus status = sc.Status;
                        return true;

                    }
                }
                catch (Exception)
                {
                }
            }
            return false;

        }
    }
}
