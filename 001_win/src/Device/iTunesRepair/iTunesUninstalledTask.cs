/*
 * Removes an iTunes install and returns the child task's result. When biTunesApp is set, it
 * removes a Store package through PowerShell Remove-AppxPackage; otherwise it uninstalls an MSI
 * through msiexec /x. The constructor string must be a package name or an MSI path accordingly.
 */
using System;
using System.IO;
using System.Security.Permissions;
using System.Management;
using ZALRELIN.Device.Interop;
using ZALRELIN.Common;
using System.Security.Principal;

namespace ZALRELIN.Device.iTunesRepair
{
    class iTunesUninstalledTask : AsyncTask
    {
        private string UninstallString;
        private bool biTunesApp;

        public iTunesUninstalledTask(string uninstallstring, bool biTunesApp, SyncCompletedHandler completed, object userstate)
            :base(completed,userstate)
        {
            UninstallString = uninstallstring;
            this.biTunesApp = biTunesApp;
        }

        protected override bool OnWork(object userworkstate)
        {
            if (biTunesApp)
            {
                return UnInstallAppDriver(UninstallString);
            }
            else
            {
                return UnInstallMsiDriver(UninstallString);
            }
        }

       

        /// <summary>
        /// /q /x runs a quiet uninstall of the package at the given path.
        /// </summary>
        private bool UnInstallMsiDriver(string msipath)
        {
            return base.ExecuteTask(DriverInstallerUtils.InstallExeDriver(IntPtr.Zero,
                                               "msiexec.exe",
                                               string.Format("/q /x  \"{0}\"",msipath)));
        }

        private bool UnInstallAppDriver(string packagename)
        {
            // The PowerShell copy under the system directory is tried first. If that run fails,
            // plain "powershell.exe" is launched so the system search path can locate it.
            bool ret = base.ExecuteTask(DriverInstallerUtils.InstallExeDriver(IntPtr.Zero,
                                             Path.Combine(Environment.SystemDirectory, "windowspowershell\\v1.0\\powershell.exe"),
                                               string.Format("Remove-AppxPackage -Package '{0}'", QuotePackageName(packagename))));
            if (!ret)
            {
                Loger.WriteLine( "run powershell.exe two", LogLevel.Both);
                return base.ExecuteTask(DriverInstallerUtils.InstallExeDriver(IntPtr.Zero,
                                                 "powershell.exe",
                                               string.Format("Remove-AppxPackage -Package '{0}'", QuotePackageName(packagename))));
            }
            return ret;
        }

        /// <summary>
        /// 转义PowerShell单引号字符串
        /// </summary>
        private static string QuotePackageName(string packagename)
        {
            // Inside a PowerShell single-quoted string a quote is written twice, so "a'b" becomes
            // "a''b" and the name stays one literal. A null name becomes an empty one.
            return (packagename ?? string.Empty).Replace("'", "''");
        }

    }
}
