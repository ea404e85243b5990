/*
 * Installs an MSI package silently by running msiexec.exe as a child task through
 * DriverInstallerUtils.InstallExeDriver.
 */
using System;
using ZALRELIN.Device.Interop;
using ZALRELIN.Common;
using System.IO;

namespace ZALRELIN.Device.iTunesRepair
{
    class iTunesInstalledMsiTask : AsyncTask
    {
        private string iTunesFilePath;
        public iTunesInstalledMsiTask(string iTunesFilePath, SyncCompletedHandler completed, object userstate)
            :base(completed, userstate)
        {
            this.iTunesFilePath = iTunesFilePath;
        }

        protected override bool OnWork(object userworkstate)
        {
            // The file check short-circuits, so a missing path returns false without launching
            // msiexec. Otherwise the result of the quiet /qn /i install is returned.
            return File.Exists(iTunesFilePath) && base.ExecuteTask(DriverInstallerUtils.InstallExeDriver(IntPtr.Zero,
                                               "msiexec.exe",
                                              string.Format("/qn /i  \"{0}\"", iTunesFilePath)));
        }

        /// <summary>
        /// 安装Msi驱动
        /// </summary>
        /// <param name="msiPath"></param>
        /// <returns></returns>
        private bool InstallMsiDriver(string msiPath)
        {
            //https://msdn.microsoft.com/en-us/library/aa367988(VS.85).aspx

            string paramStr = " /qn  /fa ";//强制更新
            // First tries /qn /fa, which reinstalls all files of the package. If that fails, it
            // retries as a quiet /q /i install.
            IAsyncTask taskinstall = DriverInstallerUtils.InstallExeDriver(IntPtr.Zero,
                                                   "msiexec.exe",
                                                   string.Format("{0} \"{1}\"",paramStr, msiPath));
            bool bret = base.ExecuteTask(taskinstall);
            if (!bret)
            {
                taskinstall = DriverInstallerUtils.InstallExeDriver(IntPtr.Zero,
                                                   "msiexec.exe",
                                                   string.Format("/q /i  \"{0}\"", msiPath));
                bret = base.ExecuteTask(taskinstall);
            }
            return bret;
         }

       
    }
}
