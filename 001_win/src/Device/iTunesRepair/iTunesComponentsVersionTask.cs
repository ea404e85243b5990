/*
 * Reads the installed versions of the desktop (non-packaged) component set, from registry values
 * and from file version resources, and exposes them through read-only properties once OnWork has
 * run. CheckVersion first finds the install directory from the App Paths entries or, on Windows
 * 10, from package registrations. If no directory is found, or the directory is a packaged
 * install, nothing is read and every property stays null. Otherwise GetPCiTunes fills each field,
 * with each getter trying a primary location and then a Wow6432Node or file-based fallback. OnWork
 * returns true in every case, so a missing component shows up only as a null or empty property.
 */
using System;
using System.Diagnostics;
using System.IO;
using ZALRELIN.Common;
using Microsoft.Win32;
using System.ServiceProcess;
using ZALRELIN.Device.Interop;

namespace ZALRELIN.Device.iTunesRepair
{
    internal class iTunesComponentsVersionTask : AsyncTask
    {
        /// <summary>
        /// GetiTunesVersion takes the Path value under this key as an executable and prefers that
        /// file's version over the Version value under iTunesReg.
        /// </summary>
        const string iTunesPathReg = @"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Computer, Inc.\iPod\RegisteredApps\4";
        const string iTunesReg = @"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Computer, Inc.\iTunes";
        const string iTunesUpdateReg = @"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Apple Software Update";
        const string iTunesUpdateReg32 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Apple Inc.\Apple Software Update";
        const string MobileDeviceSupportReg = @"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Apple Mobile Device Support";
        const string MobileDeviceSupportReg32 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Apple Inc.\Apple Mobile Device Support";
        const string AppleApplicationSupportReg = @"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Apple Application Support";
        const string AppleApplicationSupportReg32 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Apple Inc.\Apple Application Support";
        const string BonjourReg = @"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Bonjour";
        const string BonjourReg32 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Apple Inc.\Bonjour";
        const string verKey = "Version";
        const string pathKey = "InstallDir";
        const string installKey = "InstallFolder";
        const string installpathKey = "Path";

        /// <summary>
        /// Each field stays null until GetPCiTunes runs. A failed registry lookup leaves null,
        /// while a failed file-version lookup gives string.Empty, so callers should test with
        /// string.IsNullOrEmpty.
        /// </summary>
        private string itunesVersion;
        private string appleSoftwareUpdateVersion;
        private string appleMobileDeviceSupportVersion;
        private string appleApplicationSupportVersion32;
        private string appleApplicationSupportVersion64;
        private string bonjourVersion;

        public string iTunesVersion { get { return itunesVersion; } }
        public string AppleSoftwareUpdateVersion { get { return appleSoftwareUpdateVersion; } }
        public string AppleMobileDeviceSupportVersion { get { return appleMobileDeviceSupportVersion; } }
        public string BonjourVersion { get { return bonjourVersion; } }

        public string AppleApplicationSupportVersion32 { get { return appleApplicationSupportVersion32; } }
        public string AppleApplicationSupportVersion64 { get { return appleApplicationSupportVersion64; } }

        public iTunesComponentsVersionTask(SyncCompletedHandler completed, object userstate) : base(completed, userstate)
        { }

        protected override bool OnWork(object userworkstate)
        {
            CheckVersion();
            return true;
        }

        private void CheckVersion()
        {
            bool store = false;
            // This packaged path is only written to the log; the decision below uses storedir
            // instead.
            string iTunesApp=GetiTunesAppPathFromRegisteredApplications();
            Loger.WriteLine("iTunesApp Path is: "+iTunesApp, LogLevel.Info | LogLevel.ToFile);
            string storedir=GetiTunesAPPPathDir();
            // An empty directory means no install was found, and then no version is read at all.
            if (!string.IsNullOrEmpty(storedir))
            {
                // On Windows 10, a directory that contains the package marker counts as a packaged
                // install, and its versions are not read from these registry locations.
                if (OSUtils.OSVersion == FriendlyOSVersion.Win10 && storedir.Contains("AppleInc.iTunes"))
                {
                    store = true;
                }
                if(!store)
                    GetPCiTunes();
           
            }
            
        }

        private void GetPCiTunes()
        {
            itunesVersion = GetiTunesVersion();
            bonjourVersion = GetBonjourVersion();
            appleSoftwareUpdateVersion = GetAppleSoftwareUpdateVersion();
            appleMobileDeviceSupportVersion = GetAppleMobileDeviceSupportVersion();
            GetAppleApplicationSupportVersion();
        }

        /// <summary>
        /// Registry.GetValue with an empty value name reads the key's default value. It returns
        /// null if the key is missing, and string.Empty if the key exists without a default value.
        /// </summary>
        private string GetiTunesHKEY_CURRENT_USERPath()
        {

            string ITUNES_PATH_REGKEY_CU = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\iTunes.exe";
            return Registry.GetValue(ITUNES_PATH_REGKEY_CU, "", string.Empty) as string;
        }

        private string GetiTunesHKEY_LOCAL_MACHINE()
        {
            string ITUNES_PATH_REGKEY_LM = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\iTunes.exe";
            return Registry.GetValue(ITUNES_PATH_REGKEY_LM, "", string.Empty) as string;
        }

        /// <summary>
        /// The directory is resolved in this order: the current-user App Paths entry, then the
        /// local-machine one, each reduced to its directory. Only if both are empty does it fall
        /// back to the packaged folder under WindowsApps, which is already a directory. Any
        /// exception is swallowed and gives string.Empty.
        /// </summary>
        private string GetiTunesAPPPathDir()
        {
            string ITUNES_FOLDER_HKEY = string.Empty;
            try
            {
                Loger.WriteLine("Start read iTunesApp Dir", LogLevel.Debug | LogLevel.ToFile);
                string installPath = GetiTunesHKEY_CURRENT_USERPath();
                Loger.WriteLine("Start read current iTunesApp Dir is: " + installPath, LogLevel.Debug | LogLevel.ToFile);
                if (string.IsNullOrEmpty(installPath))
                {
                    installPath = GetiTunesHKEY_LOCAL_MACHINE();
                    Loger.WriteLine("Start read machine iTunesApp Dir is: " + installPath, LogLevel.Debug | LogLevel.ToFile);
                }
                if (!string.IsNullOrEmpty(installPath))
                {
                    ITUNES_FOLDER_HKEY = Path.GetDirectoryName(installPath);
                }
                else
                {
                    ITUNES_FOLDER_HKEY = GetiTunesAppPathFromRegisteredApplications();
                }
            }
            catch 
            { }
            return ITUNES_FOLDER_HKEY;
        }

        /// <summary>
        /// Builds &lt;Program Files&gt;\WindowsApps\&lt;package dir&gt; on Windows 10; the result
        /// is empty on other systems or when no package registration is found.
        /// </summary>
        private string GetiTunesAppPathFromRegisteredApplications()
        {
            string apppath = string.Empty;
            if (OSUtils.OSVersion == FriendlyOSVersion.Win10)
            {
                string dir = GetWin10iTunesAppDirName();
                if (!string.IsNullOrEmpty(dir))
                {
                    string program =Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    // Removing "(x86)" and trimming the space lets a 32-bit process reach the
                    // native folder: "C:\Program Files (x86)" becomes "C:\Program Files".
                    program = program.Replace("(x86)", "").TrimEnd(' ');
                    string windowsapps = Path.Combine(program, "WindowsApps");
                    apppath = Path.Combine(windowsapps, dir);
                }

            }
            return apppath;
        }

        /// <summary>
        /// Searches four registrations in order and stops at the first one that returns a value
        /// containing the marker: local-machine RegisteredApplications, current-user
        /// RegisteredApplications, current-user ActivatableClasses\Package, then local-machine
        /// PackagedCom\Package.
        /// </summary>
        private string GetWin10iTunesAppDirName()
        {
            string dir = string.Empty;
            if (OSUtils.OSVersion == FriendlyOSVersion.Win10)
            {
                string values = string.Empty;
                string regpath = @"Software\RegisteredApplications";
                string containkey = "AppleInc.iTunes";
                values = GetLocalMachineRegContainKey(regpath, containkey);
                if (string.IsNullOrEmpty(values))
                {
                    values = GetCurrentUserRegContainKey(regpath, containkey); ;
                }
                if (string.IsNullOrEmpty(values))
                {
                    values = GetCurrentUserRegContainKey(@"Software\Classes\ActivatableClasses\Package", containkey);
                    Loger.WriteLine(@"HKEY_CURRENT_USER\Software\Classes\ActivatableClasses\Package :" + values, LogLevel.Info | LogLevel.ToFile);
                }
                if (string.IsNullOrEmpty(values))
                {
                    values = GetLocalMachineRegContainKey(@"SOFTWARE\Classes\PackagedCom\Package", containkey);
                    Loger.WriteLine(@"HKEY_LOCAL_MACHINE\SOFTWARE\Classes\PackagedCom\Package  :" + values, LogLevel.Info | LogLevel.ToFile);

                }

                if (!string.IsNullOrEmpty(values))
                {
                    // Cuts the package folder name out of the value, from the last marker
                    // occurrence up to the next backslash. For example,
                    // "Software\Classes\<marker>_1.0_x64\Capabilities" gives "<marker>_1.0_x64".
                    // If no backslash follows the marker, dir stays empty.
                    int indice = values.LastIndexOf(containkey);
                    if (indice >= 0)
                    {
                        string itunesdir = values.Substring(indice);
                        indice = itunesdir.IndexOf(@"\");
                        if (indice >= 0)
                        {
                            dir = itunesdir.Substring(0, indice);
                        }
                    }
                }
            }
            return dir;
        }

        /// <summary>
        /// A missing key makes OpenSubKey return null, which GetValueFromRegKey turns into
        /// string.Empty; the using block disposes the key in either case.
        /// </summary>
        private string GetLocalMachineRegContainKey(string regkey, string containkey)
        {
            string value=string.Empty;
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(regkey))
            {
                value=GetValueFromRegKey(rk, containkey);
                if (rk != null)
                    rk.Close();
            }
            return value;
        }

        private string GetCurrentUserRegContainKey(string regkey, string containkey)
        {
            string value = string.Empty;
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(regkey))
            {
                value = GetValueFromRegKey(rk, containkey);
                if (rk != null)
                    rk.Close();
            }
            return value;
        }

        /// <summary>
        /// Returns the data of the first value, in GetValueNames order, whose text contains
        /// containkey (case-sensitive match). value is reset after each miss, so when nothing
        /// matches the result is string.Empty rather than the last value read.
        /// </summary>
        private string GetValueFromRegKey(RegistryKey progkey, string containkey)
        {
            string value = string.Empty;
            if (progkey != null)
            {
                string[] names = progkey.GetValueNames();
                foreach (string name in names)
                {
                    value = progkey.GetValue(name, string.Empty).ToString();
                    if (value.Contains(containkey))
                        break;
                    value = string.Empty;
                }
            }
            return value;
        }

        private string GetiTunesVersion()
        {
            string version = string.Empty; ;
            // If the key is absent this is null, GetProgramVersion then finds no file and returns
            // empty, and the registry Version value is used instead.
            string iTunesDir = Registry.GetValue(iTunesPathReg, installpathKey, null) as string;
            version = GetProgramVersion(iTunesDir);

            if (string.IsNullOrEmpty(version))
                version = Registry.GetValue(iTunesReg, verKey, null) as string;
            return version;
        }

        private string GetBonjourVersion()
        {
            // Tries the plain SOFTWARE path first and the Wow6432Node path second; the first
            // non-empty Version wins. The mobile device support lookup below follows the same
            // pattern.
            string version = Registry.GetValue(BonjourReg, verKey, null) as string;
            if (string.IsNullOrEmpty(version))
                version = Registry.GetValue(BonjourReg32, verKey, null) as string;
            return version;
        }

        private string GetAppleSoftwareUpdateVersion()
        {
            // InstallFolder is read from the plain path and then from the Wow6432Node path; if
            // neither exists, no file lookup is attempted.
            string installdir = Registry.GetValue(iTunesUpdateReg, installKey, null) as string;
            if (string.IsNullOrEmpty(installdir))
                installdir = Registry.GetValue(iTunesUpdateReg32, installKey, null) as string;
            if (string.IsNullOrEmpty(installdir))
                return string.Empty;
            string updatepath = Path.Combine(installdir, "SoftwareUpdate.exe");

            return GetProgramVersion(updatepath);
        }

        private string GetAppleMobileDeviceSupportVersion()
        {
            string version = Registry.GetValue(MobileDeviceSupportReg, verKey, null) as string;
            if (string.IsNullOrEmpty(version))
                version = Registry.GetValue(MobileDeviceSupportReg32, verKey, null) as string;
            return version;
        }

        private void GetAppleApplicationSupportVersion()
        {
            // On 64-bit systems the plain path fills the 64-bit field and Wow6432Node fills the
            // 32-bit field. On 32-bit systems the plain path fills the 32-bit field and the 64-bit
            // field stays null.
            if (OSUtils.IsPlatformX64())
            {
                appleApplicationSupportVersion64 = Registry.GetValue(AppleApplicationSupportReg, verKey, null) as string;
                appleApplicationSupportVersion32 = Registry.GetValue(AppleApplicationSupportReg32, verKey, null) as string;
            }
            else
                appleApplicationSupportVersion32 = Registry.GetValue(AppleApplicationSupportReg, verKey, null) as string;

        }

        private string GetProgramVersion(string programpath)
        {
            string version = string.Empty;

            if (File.Exists(programpath))
            {
                try
                {
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(programpath);
                    Version v = new Version(
                        info.ProductMajorPart,
                        info.ProductMinorPart,
                        info.ProductBuildPart,
                        info.ProductPrivatePart);
                    version = v.ToString();
                }
                catch { }
            }
            return version;

        }
    }
}
