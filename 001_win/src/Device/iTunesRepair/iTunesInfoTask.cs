/*
 * Builds a sorted list of installed components and classifies the installation as desktop,
 * packaged or mixed (iTunesType). OnWork finds the install directory through GetiTunesAPPPathDir,
 * which uses IsMixiTunes to choose between the current-user and local-machine App Paths entries
 * and falls back to package registrations. On Windows 10, a packaged directory produces entries
 * built from files inside the package. The Uninstall registry trees are read when the install is
 * not packaged or is mixed, so a mixed install gets both kinds of entry. The list and itunesType
 * are reset at the start of each OnWork and read back through iTunesComponents and iTunesKind.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ZALRELIN.Common;
using Microsoft.Win32;
using System.IO;
using ZALRELIN.Device.Interop;

namespace ZALRELIN.Device.iTunesRepair
{
    internal class iTunesInfoTask : AsyncTask
    {
        /// <summary>
        /// GetiTunesAppComponets and GetPCiTunesComponents both append to this list. Duplicates are
        /// filtered through List.Contains, which relies on iTunesComponentInfo's equality.
        /// </summary>
        private List<iTunesComponentInfo> iTunesComponentsList ;
        private iTunesType itunesType;

        public iTunesInfoTask(SyncCompletedHandler completed, object userstate) : base(completed, userstate)
        {
            iTunesComponentsList = new List<iTunesComponentInfo>();
            itunesType = iTunesType.iTunesPC;
        }

        protected override bool OnWork(object userstate)
        {
            bool store = false;
            // Clears the results of any earlier run so the list reflects only this run.
            iTunesComponentsList.Clear();
            itunesType = iTunesType.iTunesPC;
            // Progress is reported at 10, 20, 50, 90 and 100, with a 100 ms Sleep after each of
            // the first four.
            base.OnProgress(10);
            Sleep(100);
            string storedir=GetiTunesAPPPathDir();
            Loger.WriteLine("iTunes install path is: "+storedir, LogLevel.Info | LogLevel.ToFile);
            base.OnProgress(20);
            Sleep(100);
            // A packaged install is recognised only on Windows 10, by the marker in the resolved
            // directory; that directory is then treated as the package root.
            if (OSUtils.OSVersion == FriendlyOSVersion.Win10 && storedir.Contains("AppleInc.iTunes"))
            {
                GetiTunesAppComponets(storedir);
                store = true;
                itunesType = iTunesType.iTunesApp;
            }
            base.OnProgress(50);
            Sleep(100);
            // Mixed replaces the earlier type when both App Paths entries exist, differ, and at
            // least one lies outside the package.
            if (IsMixiTunes())
                itunesType = iTunesType.iTunesMix;
            // Runs for desktop and mixed installs; a purely packaged install skips the Uninstall
            // trees.
            if (!store || itunesType == iTunesType.iTunesMix)
            {
                string softwarepath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                string softwaremlpath = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                // Both the native and the Wow6432Node Uninstall trees are scanned, each opened
                // with the same registry view.
                string[] keypaths={softwarepath,softwaremlpath};
                foreach (string path in keypaths)
                {
                    GetPCiTunesComponents(path);
                }
            }
            base.OnProgress(90);
            Sleep(100);
            // Sorts by DisplayName using the culture-sensitive string.CompareTo. Both builders
            // always set DisplayName to a non-null string.
            iTunesComponentsList.Sort((a, b) =>
            {
                return  a.DisplayName.CompareTo(b.DisplayName);
            });
            base.OnProgress(100);
            return base.OnWork(userstate);
        }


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
        /// Mixed means both App Paths default values are present, differ after spaces are removed,
        /// and at least one does not contain the package marker. Any other combination, a system
        /// other than Windows 10, or an exception gives false. For example, a current-user path of
        /// "...\WindowsApps\&lt;marker&gt;_x\&lt;app&gt;.exe" with a local-machine path of
        /// "C:\Program Files\&lt;app&gt;\&lt;app&gt;.exe" counts as mixed.
        /// </summary>
        private bool IsMixiTunes()
        {
            bool isMix = true;
            try
            {
                if (OSUtils.OSVersion == FriendlyOSVersion.Win10)
                {
                    string pathfromhkey_current_user = GetiTunesHKEY_CURRENT_USERPath();
                    if (!string.IsNullOrEmpty(pathfromhkey_current_user))
                        pathfromhkey_current_user = pathfromhkey_current_user.Replace(" ", "");
                    string pathfromhkey_local_machine = GetiTunesHKEY_LOCAL_MACHINE();
                    if(!string.IsNullOrEmpty(pathfromhkey_local_machine))
                        pathfromhkey_local_machine = pathfromhkey_local_machine.Replace(" ", "");
                    Loger.WriteLine("CURRENT_USER path is: " + pathfromhkey_current_user, LogLevel.Info | LogLevel.ToFile);
                    Loger.WriteLine("LOCAL_MACHINE path is: " + pathfromhkey_local_machine, LogLevel.Info | LogLevel.ToFile);
                    // The first three clauses together cover every case where at least one value
                    // is empty, so the last two clauses run only when both values are non-empty.
                    if ((string.IsNullOrEmpty(pathfromhkey_current_user) && string.IsNullOrEmpty(pathfromhkey_local_machine)) ||
                        (string.IsNullOrEmpty(pathfromhkey_current_user) && !string.IsNullOrEmpty(pathfromhkey_local_machine)) ||
                        (string.IsNullOrEmpty(pathfromhkey_local_machine) && !string.IsNullOrEmpty(pathfromhkey_current_user)) ||
                        pathfromhkey_current_user.Equals(pathfromhkey_local_machine) ||
                        (pathfromhkey_current_user.Contains("AppleInc.iTunes") && pathfromhkey_local_machine.Contains("AppleInc.iTunes")))
                    {
                        isMix = false;
                    }
                }
                else
                {
                    isMix = false;
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("IsMixiTunes failed: ", ex);
                isMix = false;
            }
            return isMix;
        }

        /// <summary>
        /// For a mixed install, prefers whichever App Paths value points into the package,
        /// current-user first. If neither does, installPath stays empty and the packaged folder
        /// from the registrations is used. For other installs, current-user wins over
        /// local-machine. A found path is reduced to its directory, and any exception gives
        /// string.Empty.
        /// </summary>
        public string GetiTunesAPPPathDir()
        {
            string ITUNES_FOLDER_HKEY = string.Empty;
            try
            {
                string pathfromhkey_current_user = GetiTunesHKEY_CURRENT_USERPath();
                string pathfromhkey_local_machine = GetiTunesHKEY_LOCAL_MACHINE();
                string installPath=string.Empty;
                if (IsMixiTunes())
                {
                    if (!string.IsNullOrEmpty(pathfromhkey_current_user) && pathfromhkey_current_user.Contains("AppleInc.iTunes"))
                    {
                        installPath = pathfromhkey_current_user;
                    }
                    else if (!string.IsNullOrEmpty(pathfromhkey_local_machine) && pathfromhkey_local_machine.Contains("AppleInc.iTunes"))
                    {
                        installPath = pathfromhkey_local_machine;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(pathfromhkey_current_user))
                    {
                        installPath = pathfromhkey_current_user;
                    }
                    if (string.IsNullOrEmpty(installPath))
                    {
                        installPath = pathfromhkey_local_machine;
                    }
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
        /// Builds &lt;Program Files&gt;\WindowsApps\&lt;package dir&gt;. Removing "(x86)" keeps a
        /// 32-bit process on the native folder, so "C:\Program Files (x86)" becomes "C:\Program
        /// Files".
        /// </summary>
        private string GetiTunesAppPathFromRegisteredApplications()
        {
            string apppath = string.Empty;
            if (OSUtils.OSVersion == FriendlyOSVersion.Win10)
            {
                string dir = GetWin10iTunesAppDirName();
                if (!string.IsNullOrEmpty(dir))
                {
                    string program = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    program = program.Replace("(x86)", "").TrimEnd(' ');
                    string windowsapps = Path.Combine(program, "WindowsApps");
                    apppath = Path.Combine(windowsapps, dir);
                }

            }
            return apppath;
        }

        /// <summary>
        /// Checks four registrations in order and stops at the first non-empty match: local-machine
        /// RegisteredApplications, current-user RegisteredApplications, current-user
        /// ActivatableClasses\Package, then local-machine PackagedCom\Package.
        /// </summary>
        private string GetWin10iTunesAppDirName()
        {
            string dir=string.Empty;
            if (OSUtils.OSVersion == FriendlyOSVersion.Win10)
            {
                string values=string.Empty;
                string regpath = @"Software\RegisteredApplications";
                string containkey = "AppleInc.iTunes";
                values=GetLocalMachineRegContainKey(regpath, containkey);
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
                    // Takes the text from the last marker occurrence up to the next backslash, so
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
        /// A missing key gives a null RegistryKey, which GetValueFromRegKey maps to string.Empty.
        /// </summary>
        private string GetLocalMachineRegContainKey(string regkey, string containkey)
        {
            string value = string.Empty;
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(regkey))
            {
                value = GetValueFromRegKey(rk, containkey);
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
        /// Searches value data case-sensitively, in GetValueNames order. value is cleared after
        /// each miss, so when nothing matches the result is string.Empty.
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

        /// <summary>
        /// Adds the main executable, the mobile device process from AMDS32 or AMDS64, and the
        /// support library. On 64-bit systems both the root CoreFoundation.dll and the copy under
        /// VFS\ProgramFilesCommonX86 are added; on 32-bit systems only the root copy is added. The
        /// package folder name, which is the last segment of rootpath, is stored on each entry.
        /// </summary>
        private void GetiTunesAppComponets(string rootpath)
        {
            Loger.WriteLine("Start get iTunesApp Componets......", LogLevel.Info | LogLevel.ToFile);
            string packagename =Path.GetFileName(rootpath);

            string iTunesFile = Path.Combine(rootpath, "iTunes.exe");
            CreateNewiTunesAppInfo(iTunesFile, packagename);

            // This stays empty on 32-bit systems, and CreateNewiTunesAppInfo skips an empty path.
            string coreFoundation32File = string.Empty;

            string amdsFile = Path.Combine(rootpath, @"AMDS32\AppleMobileDeviceProcess.exe");
            string coreFoundationFile = Path.Combine(rootpath, "CoreFoundation.dll");
            if (OSUtils.IsPlatformX64())
            {
                amdsFile = Path.Combine(rootpath, @"AMDS64\AppleMobileDeviceProcess.exe");
                // GetiTunesAppComponetName labels this root copy 64 bit by its path, and labels
                // the VFS copy below 32 bit.
                coreFoundation32File = Path.Combine(rootpath, "CoreFoundation.dll");
                coreFoundationFile = Path.Combine(rootpath, @"VFS\ProgramFilesCommonX86\Apple\Apple Application Support\CoreFoundation.dll");
            }
            CreateNewiTunesAppInfo(amdsFile, packagename);
            CreateNewiTunesAppInfo(coreFoundationFile, packagename);
            CreateNewiTunesAppInfo(coreFoundation32File, packagename);
            Loger.WriteLine("End get iTunesApp Componets......", LogLevel.Info | LogLevel.ToFile);
        }

        /// <summary>
        /// Each packaged entry stores the package folder name in UninstallString and the file's
        /// FileVersion as its version. FileVersionInfo.GetVersionInfo throws FileNotFoundException
        /// for a missing file and nothing here catches it, so every non-empty path passed in must
        /// exist.
        /// </summary>
        private void CreateNewiTunesAppInfo(string filepath, string packagename)
        {
            if (string.IsNullOrEmpty(filepath))
                return;

            Loger.WriteLine("iTunes App info : " + filepath, LogLevel.Info | LogLevel.ToFile);
            iTunesComponentInfo info=new iTunesComponentInfo();
            info.Type=iTunesType.iTunesApp;
            info.UninstallString = packagename;
            info.DisplayName=GetiTunesAppComponetName(filepath);
            info.InstallLocation=Path.GetDirectoryName(filepath);
            info.URLInfoAbout = "http://www.apple.com/cn/";
            info.HelpLink = "http://www.apple.com.cn/support/";
            info.DisplayVersion = FileVersionInfo.GetVersionInfo(filepath).FileVersion;
            if (!iTunesComponentsList.Contains(info))
            {
                iTunesComponentsList.Add(info);
            }
        }

        /// <summary>
        /// Labels a file by its path suffix, ignoring case. The mobile device process is checked
        /// first. On 64-bit systems the VFS copy is checked before the root copy, because the VFS
        /// path also ends with CoreFoundation.dll and would otherwise get the 64-bit label. Any
        /// other file keeps its bare name, so &lt;name&gt;.exe gives "&lt;name&gt;".
        /// </summary>
        private string GetiTunesAppComponetName(string filepath)
        {
            string displayname = Path.GetFileNameWithoutExtension(filepath);
            if (filepath.EndsWith(@"AppleMobileDeviceProcess.exe", StringComparison.OrdinalIgnoreCase))
            {
                displayname = "Apple Mobile Device Support";
            }
            else if (OSUtils.IsPlatformX64())
            {
                if (filepath.EndsWith(@"VFS\ProgramFilesCommonX86\Apple\Apple Application Support\CoreFoundation.dll", StringComparison.OrdinalIgnoreCase))
                {
                    displayname = "Apple Application Support (32 bit)";
                }
                else if (filepath.EndsWith(@"CoreFoundation.dll", StringComparison.OrdinalIgnoreCase))
                {
                    displayname = "Apple Application Support (64 bit)";
                }
            }
            else if (filepath.EndsWith(@"CoreFoundation.dll", StringComparison.OrdinalIgnoreCase))
            {
                displayname = "Apple Application Support";
            }
            return displayname;
        }

        /// <summary>
        /// Opens an Uninstall tree under HKLM, using the 64-bit view on 64-bit systems and the
        /// default view otherwise. It records each subkey whose HelpLink or URLInfoAbout passes
        /// IsiTunesComponetnts.
        /// </summary>
        private void GetPCiTunesComponents(string regkey)
        {
            Loger.WriteLine("Start get PC iTunes Componets......", LogLevel.Info | LogLevel.ToFile);
            RegistryView view=RegistryView.Default;
            if (OSUtils.IsPlatformX64())
            {
                view = RegistryView.Registry64;
            }
            using (RegistryKey rk = RegistryHelper.OpenSubKey(Registry.LocalMachine, regkey,false,view ))
            {
                if (rk != null)
                {
                    string[] versionKeyNames = rk.GetSubKeyNames();
                    foreach (string subkey in versionKeyNames)
                    {
                        try
                        {
                            using RegistryKey curKey = rk.OpenSubKey(subkey);
                            // A missing value reads as string.Empty through the GetValue default,
                            // so every field set below is non-null.
                            string helplink = curKey.GetValue("HelpLink", string.Empty).ToString();
                            string urlaboutinfo = curKey.GetValue("URLInfoAbout", string.Empty).ToString();
                            if (IsiTunesComponetnts(helplink, urlaboutinfo))
                            {
                                iTunesComponentInfo itunesComponentInfo =new iTunesComponentInfo();
                                itunesComponentInfo.URLInfoAbout = urlaboutinfo;
                                itunesComponentInfo.HelpLink = helplink;
                                itunesComponentInfo.DisplayName = curKey.GetValue("DisplayName", string.Empty).ToString();
                                itunesComponentInfo.DisplayVersion = curKey.GetValue("DisplayVersion", string.Empty).ToString();
                                itunesComponentInfo.InstallDate = curKey.GetValue("InstallDate", string.Empty).ToString();
                                itunesComponentInfo.InstallLocation = curKey.GetValue("InstallLocation", string.Empty).ToString();
                                itunesComponentInfo.UninstallString = curKey.GetValue("UninstallString", string.Empty).ToString();
                                itunesComponentInfo.Type = iTunesType.iTunesPC;
                                if (!iTunesComponentsList.Contains(itunesComponentInfo))
                                {
                                    Loger.WriteLine(string.Format("PC iTunes {0}, path is :{1}", itunesComponentInfo.DisplayName, itunesComponentInfo.InstallLocation), LogLevel.Detail | LogLevel.ToFile);
                                    iTunesComponentsList.Add(itunesComponentInfo);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Loger.WriteLine(string.Format("OpenSubKey {0} failed", subkey), ex);
                        }
                    }
                    rk.Close();
                }
            }
            Loger.WriteLine("End get PC iTunes Componets......", LogLevel.Info | LogLevel.ToFile);
        }

        private bool IsiTunesComponetnts(string helplink, string aboutinfo)
        {
            bool fromapple = false;
            // Lower-cases both strings and looks for the fixed host prefix anywhere in either one,
            // so scheme, letter case and path do not affect the match; a match in either argument
            // is enough.
            if (helplink.ToLower().Contains("www.apple.") || aboutinfo.ToLower().Contains("www.apple."))
            {
                fromapple = true;
            }
            return fromapple;
        }

        /// <summary>
        /// ToArray returns a copy, so callers cannot change the task's list.
        /// </summary>
        public iTunesComponentInfo[] iTunesComponents 
        {
            get
            {
                return iTunesComponentsList.ToArray();
            }
        }
        /// <summary>
        /// iTunesPC unless OnWork found a packaged install (iTunesApp) or a mixed one (iTunesMix).
        /// </summary>
        public iTunesType iTunesKind 
        { 
            get
            {
                return itunesType;
            }
        }
    }
}
