/*
 * Ends running processes by handing their IDs to DriverInstallerUtils.KillProcess. It targets
 * either every process with a given name or the single process with a given ID.
 */
using System;
using System.Diagnostics;
using ZALRELIN.Device.Interop;
using ZALRELIN.Common;


namespace ZALRELIN.Device.iTunesRepair
{
    public class iTunesHelper
    {
        /// <summary>
        /// 关闭进程
        /// </summary>
        /// <param name="processname"></param>
        public static void CloseProcess(string processname)
        {
            try
            {
                Process[] processes = Process.GetProcesses();
                if (processes != null && processes.Length > 0)
                {
                    foreach (Process process in processes)
                    {
                        // Each process gets its own try block, so one process that exits or denies
                        // access mid-scan does not stop the rest.
                        try
                        {
                            if (process.ProcessName.Equals(processname, StringComparison.OrdinalIgnoreCase))
                                DriverInstallerUtils.KillProcess(process.Id);
                        }
                        catch (Exception ex)
                        {
                            Loger.WriteLine("CloseProcess failed", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine( "CloseProcess failed", ex);
            }
        }

        /// <summary>
        /// 关闭进程
        /// </summary>
        /// <param name="processid"></param>
        public static void CloseProcess(int processid)
        {
            Process[] processes = Process.GetProcesses();
            if (processes != null && processes.Length > 0)
            {
                foreach (Process process in processes)
                {
                    if (process.Id == processid)
                    {
                        DriverInstallerUtils.KillProcess(processid);
                        return;
                    }
                }
            }
            return;
        }
    }
}
