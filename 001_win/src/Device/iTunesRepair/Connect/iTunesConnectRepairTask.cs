/*
 * Looks for USB device nodes whose vendor ID parses to 1452 and repairs them. A disabled node is
 * re-enabled. A node that is being removed, missing, failed to install or is held for eject
 * triggers a full iTunes reinstall through iTunesRepairTask. OnWork just runs RepairAppleDriver,
 * whose boolean becomes the task result. At most one reinstall runs, because the first one ends
 * the device scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZALRELIN.Common;
using ZALRELIN.Device.iTunesRepair;
using ZALRELIN.Device.Interop;
using ZALRELIN.Tasks.Download;


namespace ZALRELIN.Device.iTunesRepair.Connect
{  
   /// <summary>
    /// 修复iTunes连接异常
    /// </summary>
    class iTunesConnectRepairTask : AsyncTask
    {

        public iTunesConnectRepairTask(SyncCompletedHandler completed, object userstate)
           : base(completed,userstate)
        {   
        }

        protected override bool OnWork(object userstate)
        {
            return RepairAppleDriver();
        }

        #region 重置iTunes驱动
        /// <summary>
        /// ret starts true, so when no matching node needs work the repair counts as successful.
        /// Otherwise it holds the outcome of the last enable or reinstall attempted.
        /// </summary>
        private bool RepairAppleDriver()
        {
            Loger.WriteLine( "Start Repair Apple Driver........", LogLevel.Both);
            bool ret = true;
            bool bDetectionHasDevice = false;

            List<string> instanceIds = new List<string>();
            IEnumerable<IEnumDevNodeInfo> devnodes = DeviceHelper.SetupEnumClassDevs(Guid.Empty, "USB", true);
            foreach (IEnumDevNodeInfo info in devnodes)
            {
                // Set after any reinstall, so one full reinstall covers all remaining devices and
                // the scan stops.
                if (bDetectionHasDevice)
                {
                    break;
                }
                string instanceId = info.InstanceId;
                if (DeviceHelper.IsDeviceIDValid(instanceId))
                {
                    // The same instance ID can appear more than once in the enumeration, and only
                    // its first occurrence is acted on.
                    if (instanceIds.Contains(instanceId))
                        continue;

                    //检查VID 1452
                    int vid = 0;
                    // The vendor ID string is parsed as hexadecimal, so "05AC" gives 1452. If
                    // parsing fails, vid stays 0 and the node is ignored.
                    int.TryParse(DeviceHelper.GetVid(instanceId), System.Globalization.NumberStyles.HexNumber, null, out vid);
                    if (vid == 1452)
                    {
                        instanceIds.Add(instanceId);
                        //Status
                        DevNodeStatus statu = info.Status;
                        switch (statu)
                        {
                            case DevNodeStatus.Disabled:
                                {
                                    Loger.WriteLine(  "Start Driver...." + instanceId, LogLevel.Info);
                                    // Re-enabling the node is tried first, and the code falls back
                                    // to reinstalling the drivers only when enabling fails.
                                    ret = base.ExecuteTask(DriverInstallerUtils.ChangeDeviceNodeState(instanceId,
                                           DriverInstallerUtils.StateChangeCode.EnableDevice));

                                    if (!ret)
                                    {
                                        Loger.WriteLine(  "Start Driver again....", LogLevel.Info);
                                        ret = ResetiTunesDriver();
                                        bDetectionHasDevice = true;
                                    }  
                                }
                                break;
                            case DevNodeStatus.WillBeRemoved:
                            case DevNodeStatus.DeviceNotThere:
                            case DevNodeStatus.FailedInstall:
                            case DevNodeStatus.HeldForEject:
                                {
                                    ret = ResetiTunesDriver();
                                    bDetectionHasDevice = true;
                                }
                                break;
                            // Any other state, such as a running node, needs no repair and leaves
                            // ret unchanged.
                            default:
                                break;

                        }
                       
                    }
                }
            }
            Loger.WriteLine("End Repair Apple Driver", LogLevel.Both);
            return ret;
        }

        /// <summary>
        /// 修复iTunes完全是为了能够触发安装驱动
        /// </summary>
        /// <returns></returns>
        private bool ResetiTunesDriver()
        {
            Loger.WriteLine("Repair and install itunes driver", LogLevel.Both);
            // Passing true asks iTunesRepairTask to set every component error flag and reinstall
            // the whole downloaded package, drivers included. The current userState is handed on.
            iTunesRepairTask itunesrepairTask = new iTunesRepairTask(true, null,userState);
            // Runs the nested task inline with a weight of 1, so it covers this task's entire
            // progress range.
            return base.ExecuteTask(itunesrepairTask, string.Empty, null, 1d);
        }
        #endregion
    }
}
