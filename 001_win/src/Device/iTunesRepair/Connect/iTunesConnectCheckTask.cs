/*
 * Checks whether any USB device with vendor id 0x5AC is present and whether its driver is in a
 * problem state, reporting the result through ErrorCode and ErrorText. OnWork calls Scan, which
 * collects the matching instance ids and sets DriverFailed when a device shows one of the listed
 * problem statuses. OnWork then sets NoDeviceConnected if the list is empty, and returns false
 * whenever ErrorCode is non-zero.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device.Interop;
using System.ServiceProcess;

namespace ZALRELIN.Device.iTunesRepair.Connect
{
   internal class iTunesConnectCheckTask:AsyncTask
    {
       public iTunesConnectCheckTask(SyncCompletedHandler completed, object userstate) : base(completed, userstate) { }

       protected override bool OnWork(object userstate)
        {

            Loger.WriteLine("Start Check Apple Driver........", LogLevel.Info | LogLevel.ToFile);
            ErrorText = "Success";

            // The two errors cannot both occur, because Scan sets DriverFailed only after adding
            // an id; an empty list therefore means no device matched at all.
            List<string> deviceinstanceids = Scan();
            if (deviceinstanceids == null || deviceinstanceids.Count <= 0)
            {
                ErrorCode = (int)iTunesConnectError.NoDeviceConnected;
                ErrorText = "NoDeviceConnected";
            }
            Loger.WriteLine("End Check Apple Driver, Result is: " + this.ErrorText, LogLevel.Info | LogLevel.ToFile);
            if (ErrorCode != 0)
                return false;
            return true;
        }

        private List<string> Scan()
        {
            List<string> intances = new List<string>();

            IEnumerable<IEnumDevNodeInfo> devnodes = DeviceHelper.SetupEnumClassDevs(Guid.Empty, "USB", true);
            foreach (IEnumDevNodeInfo devnode in devnodes)
            {

                string deviceinstanceid = devnode.InstanceId;
                // Invalid ids and ids already collected are skipped, so each device node is
                // checked once.
                if (DeviceHelper.IsDeviceIDValid(deviceinstanceid) && !intances.Contains(deviceinstanceid))
                {

                    int vid = 0;
                    // The vendor id is parsed as hex, so "05AC" becomes 0x5AC; if parsing fails,
                    // TryParse leaves vid at 0 and the device is ignored.
                    int.TryParse(DeviceHelper.GetVid(deviceinstanceid), System.Globalization.NumberStyles.HexNumber, null, out vid);
                    if ( vid==0x5AC)
                    {
                        intances.Add(deviceinstanceid);
                        // A matching device in any of these states sets DriverFailed. The loop
                        // keeps going, and later healthy devices never clear the error.
                        switch (devnode.Status)
                        {
                            case DevNodeStatus.CM_PROB_WILL_BE_REMOVED:
                            case DevNodeStatus.CM_PROB_DISABLED:
                            case DevNodeStatus.CM_PROB_DEVICE_NOT_THERE:
                            case DevNodeStatus.CM_PROB_FAILED_INSTALL:
                            case DevNodeStatus.CM_PROB_HELD_FOR_EJECT:
                                {
                                    ErrorCode = (int)iTunesConnectError.DriverFailed;
                                    ErrorText = "DriverFailed";
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                }
            }
            return intances;
        }
    }
}
