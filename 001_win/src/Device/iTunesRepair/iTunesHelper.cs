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
                Process[] pp = Process.GetProcesses();
                if (pp != null && pp.Length > 0)
                {
                    foreach (Process process in pp)
                    {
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
            Process[] pp = Process.GetProcesses();
            if (pp != null && pp.Length > 0)
            {
                foreach (Process process in pp)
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
