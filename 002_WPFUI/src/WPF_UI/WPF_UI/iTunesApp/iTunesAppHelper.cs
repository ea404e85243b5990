/*
 * Finds an installed app directory through registry App Paths entries, or on Win10 through
 * RegisteredApplications values that point into WindowsApps. It copies the DLLs, resource folders
 * and device process executable from that directory into %AppData%\TempiTunes. It then returns a
 * semicolon-separated search path made of that copy plus this executable's own folder.
 * GetiTunesAppEvnPath picks a 64-bit or a 32-bit copy routine; both store results in the shared
 * static fields appSupportPath, mobileDevicePath and itunesServicePath, which the caller receives
 * as out parameters and can pass to RunAppleMobileDeviceProcess. A copy step is skipped when its
 * marker file already exists, so later runs reuse earlier copies. Other helpers report the
 * installed version, check for device-support files under CommonProgramFiles and give the backup
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using ZALRELIN.Common;
using System.Security.Principal;
namespace ZALRELIN.iTunesApp
{
   public class iTunesAppHelper
    {
        /// <summary>
        /// Only CheckPCiTunesInstall reads these two paths, and it opens them as HKLM subkeys.
        /// </summary>
        static string itunesRegPath = @"SOFTWARE\Apple Computer, Inc.\iPod\RegisteredApps\4";
        static string itunesCoreDllPath = @"SOFTWARE\Apple Inc.\Apple Mobile Device Support\Shared";
        /// <summary>
        /// Combined with the executable's folder to form destMobileDeviceDll, but only that folder
        /// appears in the returned path string.
        /// </summary>
        const string iTunesMobileDeviceName = "WSiOSDevice.dll";

        /// <summary>
        /// Static state shared by every method here. GetiTunesAppEvnPath64/32, CopyiTunesApp and
        /// GetMobileDevicePath set these fields, and GetiTunesAppEvnPath reads them back. They stay
        /// null until one of those methods has run.
        /// </summary>
        static string appSupportPath;
        static string itunesServicePath;
        static string mobileDevicePath;
        static string itunesBackupPath;
        /// <summary>
        /// Chooses the 64-bit or 32-bit copy routine from the machine architecture reported by
        /// IsPlatformX64, not from the bitness of the process. It returns the "support;exeDir;"
        /// string, or empty on failure. If an exception escapes the chosen routine, the out
        /// parameters keep their empty-string values.
        /// </summary>
        public static string GetiTunesAppEvnPath(out string supportpath,out string mobiledevciepath,out string servicepath)
        {

            string iTunesAppEvnPath = string.Empty;
            supportpath = string.Empty;
            mobiledevciepath = string.Empty;
            servicepath = string.Empty;
            try
            {
               
                if (OSUtils.IsPlatformX64())
                {
                    // Every message uses LogerLevel.Error, because that is the only level
                    // Loger.WriteLine lets through.
                    Loger.WriteLine("iTunesApp 64", LogerLevel.Error);
                    iTunesAppEvnPath = GetiTunesAppEvnPath64();
                }
                else
                {
                    Loger.WriteLine("iTunesApp 32", LogerLevel.Error);
                    iTunesAppEvnPath = GetiTunesAppEvnPath32();
                   
                }
                // These are read after the chosen routine has run, so they hold whatever it
                // stored. On the 32-bit path itunesServicePath is set only when all copies
                // succeeded, so servicepath can be null or a value from an earlier call.
                supportpath = appSupportPath;
                mobiledevciepath = mobileDevicePath;
                servicepath = itunesServicePath;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetiTunesAppEvnPath failed: " + ex.Message, LogerLevel.Error);
            }
            Loger.WriteLine("Get iTunesApp appSupportPath Dir is: " + appSupportPath, LogerLevel.Error);
            Loger.WriteLine("Get iTunesApp mobileDevicePath Dir is: " + mobileDevicePath, LogerLevel.Error);
            Loger.WriteLine("Get iTunesApp Service Path is: " + itunesServicePath, LogerLevel.Error);
            return iTunesAppEvnPath;

        }




        /// <summary>
        /// Creates %AppData%\TempiTunes\Apple Application Support the first time and caches it as
        /// both appSupportPath and mobileDevicePath. After that, or after an earlier
        /// GetiTunesAppEvnPath call has set mobileDevicePath, it returns the cached value without
        /// touching the disk.
        /// </summary>
        public static string GetMobileDevicePath()
        {
            if (string.IsNullOrEmpty(mobileDevicePath))
            {
                string dirpath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "TempiTunes");
                if (!Directory.Exists(dirpath))
                {
                    Directory.CreateDirectory(dirpath);
                }
                appSupportPath = Path.Combine(dirpath, "Apple Application Support");
                if (!Directory.Exists(appSupportPath))
                {
                    Directory.CreateDirectory(appSupportPath);
                }
                mobileDevicePath = appSupportPath;
            }
            return mobileDevicePath;
        }

        /// <summary>
        /// The 64-bit route needs a VFS\ProgramFilesCommonX86\...\Apple Application Support folder
        /// inside the app directory; if that folder is missing, it returns empty and copies
        /// nothing. Otherwise CopyiTunesApp fills the static paths, and the result is
        /// "&lt;appSupportPath&gt;;&lt;exe folder&gt;;". Exceptions are caught here and give an
        /// empty result.
        /// </summary>
        static string GetiTunesAppEvnPath64()
        {
            string iTunesAppEvnPath = string.Empty;

            try
            {
                string itunesAppPath = GetiTunesAPPPathDir();
                Loger.WriteLine("Get iTunesApp Dir is: " + itunesAppPath, LogerLevel.Error);
                if (!string.IsNullOrEmpty(itunesAppPath))
                {
                    string supportDllPath = string.Empty;
                    string srcMobilePath = string.Empty;
                    string srcServicePath = string.Empty;

                    string destMobileDeviceDll = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), iTunesMobileDeviceName);

                    // Source layout inside the app directory: support DLLs under this VFS folder,
                    // 32-bit device DLLs under AMDS32, and the service executable under AMDS64.
                    supportDllPath = System.IO.Path.Combine(itunesAppPath, @"VFS\ProgramFilesCommonX86\Apple\Apple Application Support");
                    if (!Directory.Exists(supportDllPath))
                    {
                        supportDllPath = string.Empty;
                    }
                    else
                    {
                        srcMobilePath = System.IO.Path.Combine(itunesAppPath, "AMDS32");
                        Loger.WriteLine("srcMobile path: " + srcMobilePath, LogerLevel.Error);
                        srcServicePath = System.IO.Path.Combine(itunesAppPath, @"AMDS64\AppleMobileDeviceProcess.exe");
                        Loger.WriteLine("srcService path: " + srcServicePath, LogerLevel.Error);
                    }

                    // srcServicePath is set only when supportDllPath exists, so the two emptiness
                    // checks pass or fail together; the && short-circuit means CopyiTunesApp runs
                    // only when both are set.
                    if (!string.IsNullOrEmpty(supportDllPath) && !string.IsNullOrEmpty(srcServicePath) && CopyiTunesApp(itunesAppPath, supportDllPath, srcMobilePath, srcServicePath))
                    {
                        if (!string.IsNullOrEmpty(appSupportPath) && Directory.Exists(appSupportPath))
                        {
                            string mobileDeviceDir = System.IO.Path.GetDirectoryName(destMobileDeviceDll);
                            iTunesAppEvnPath = string.Format("{0};{1};", appSupportPath, mobileDeviceDir);
                        }
                    }


                    Loger.WriteLine("Get iTunesApp appSupportPath Dir is: " + appSupportPath, LogerLevel.Error);
                    Loger.WriteLine("Get iTunesApp mobileDevicePath Dir is: " + mobileDevicePath, LogerLevel.Error);
                    Loger.WriteLine("Get iTunesApp Service Path is: " + itunesServicePath, LogerLevel.Error);
                }
            }
            catch (Exception ex)
            {
                iTunesAppEvnPath = string.Empty;
                Loger.WriteLine("GetiTunesAppEvnPath failed: " + ex, LogerLevel.Error);
            }
            return iTunesAppEvnPath;

        }

        /// <summary>
        /// The 32-bit route always creates the TempiTunes target and sets appSupportPath and
        /// mobileDevicePath, even when no app directory is found. It then copies every source group
        /// into that single folder, skipping a group whose marker file or folder already exists.
        /// The path string and itunesServicePath are set only if every CopyiTunesAppDir call
        /// succeeded. Exceptions are not caught here and reach the catch in GetiTunesAppEvnPath.
        /// </summary>
        static string GetiTunesAppEvnPath32()
        {
            Loger.WriteLine("Start Get iTunesApp Evn Path", LogerLevel.Error);
            string iTunesAppEvnPath = string.Empty;
            // copied starts true and is ANDed with each directory copy, so one failed copy leaves
            // the whole result empty; the File.Copy loop below is not part of this flag and throws
            // instead.
            bool copied = true;
            string strMobileResourcePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "TempiTunes");
            if (!Directory.Exists(strMobileResourcePath))
            {
                Directory.CreateDirectory(strMobileResourcePath);
            }
            appSupportPath = Path.Combine(strMobileResourcePath, "Apple Application Support");
            if (!Directory.Exists(appSupportPath))
            {
                Directory.CreateDirectory(appSupportPath);
            }
            string itunesAppPath = GetiTunesAPPPathDir();
            Loger.WriteLine("Get iTunesApp Dir is: " + itunesAppPath, LogerLevel.Error);
            mobileDevicePath = appSupportPath;
            if (!string.IsNullOrEmpty(itunesAppPath) && Directory.Exists(itunesAppPath))
            {
                string destMobileDeviceDll = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), iTunesMobileDeviceName);

                string srcSystem32Path = System.IO.Path.Combine(itunesAppPath, @"VFS\SystemX86");

                // Marker files: msvcp100.dll shows that VFS\SystemX86 was already copied,
                // CoreFoundation.dll the top-level DLLs, and AppleMobileBackup_main.dll the AMDS32
                // folder.
                if (!File.Exists(System.IO.Path.Combine(appSupportPath, "msvcp100.dll")))
                {
                    copied &= CopyiTunesAppDir(srcSystem32Path, appSupportPath);
                }
                if (!File.Exists(System.IO.Path.Combine(appSupportPath, "CoreFoundation.dll")))
                {
                    string[] files = System.IO.Directory.GetFiles(itunesAppPath, "*.dll", System.IO.SearchOption.TopDirectoryOnly);
                    if (files != null && files.Length > 0)
                    {
                        foreach (string file in files)
                        {
                            string filename = System.IO.Path.GetFileName(file);
                            string newFile = System.IO.Path.Combine(appSupportPath, filename);
                            // The true argument overwrites any existing file with the same name.
                            File.Copy(file, newFile, true);
                        }
                    }
                }
                if (!File.Exists(System.IO.Path.Combine(appSupportPath, "AppleMobileBackup_main.dll")))
                {
                    string srcmobile = System.IO.Path.Combine(itunesAppPath, @"AMDS32");
                    if (Directory.Exists(srcmobile))
                    {
                        copied &= CopyiTunesAppDir(srcmobile, appSupportPath);
                    }
                    Loger.WriteLine("srcMobile path: " + srcmobile, LogerLevel.Error);
                }

                string srcCFNetworkRes = System.IO.Path.Combine(itunesAppPath, "CFNetwork.resources");
                string destCFNetworkRes = System.IO.Path.Combine(appSupportPath, "CFNetwork.resources");
                // For resource folders, the destination folder itself is the marker, and the copy
                // also requires the source folder to exist.
                if (!Directory.Exists(System.IO.Path.Combine(appSupportPath, "CFNetwork.resources")) && Directory.Exists(srcCFNetworkRes))
                {
                    copied &= CopyiTunesAppDir(srcCFNetworkRes, destCFNetworkRes);
                }
                string srcFoundationRes = System.IO.Path.Combine(itunesAppPath, "Foundation.resources");
                string destFoundationRes = System.IO.Path.Combine(appSupportPath, "Foundation.resources");
                if (!Directory.Exists(destFoundationRes) && Directory.Exists(srcFoundationRes))
                {
                    copied &= CopyiTunesAppDir(srcFoundationRes, destFoundationRes);
                }
                string srcCoreFoundationRes = System.IO.Path.Combine(itunesAppPath, "CoreFoundation.resources");
                string destCoreFoundationRes = System.IO.Path.Combine(appSupportPath, "CoreFoundation.resources");
                if (!Directory.Exists(System.IO.Path.Combine(appSupportPath, "CoreFoundation.resources")) && Directory.Exists(srcCoreFoundationRes))
                {
                    copied &= CopyiTunesAppDir(srcCoreFoundationRes, destCoreFoundationRes);
                }




                if (copied && !string.IsNullOrEmpty(appSupportPath) && Directory.Exists(appSupportPath))
                {
                    // The executable is expected in appSupportPath because AMDS32 was copied
                    // there; its presence is checked only later, by RunAppleMobileDeviceProcess
                    // through File.Exists.
                    itunesServicePath = System.IO.Path.Combine(appSupportPath, "AppleMobileDeviceProcess.exe");
                    string mobileDeviceDir = System.IO.Path.GetDirectoryName(destMobileDeviceDll);
                    iTunesAppEvnPath = string.Format("{0};{1};", appSupportPath, mobileDeviceDir);
                }
            }
            return iTunesAppEvnPath;

        }

        /// <summary>
        /// Returns the FileVersion of iTunes.exe in the located directory, or empty when the
        /// directory or file is missing or any exception occurs.
        /// </summary>
        public static string GetItunesVersion()
        {
            try
            {
                string itunesAppPath = GetiTunesAPPPathDir();
                Trace.WriteLine("<iTunes_Dir_Path> " + itunesAppPath);
                if (Directory.Exists(itunesAppPath))
                {
                    string itunesFilePath = Path.Combine(itunesAppPath, "iTunes.exe");
                    if(File.Exists(itunesFilePath))
                    {
                        string version= FileVersionInfo.GetVersionInfo(itunesFilePath).FileVersion;
                        Trace.WriteLine("<iTunes_Dir_Path> version:" + version);
                        return version;
                    }
                }
                
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Lookup order: the HKCU App Paths\iTunes.exe default value, then the same entry under
        /// HKLM, then the Win10 RegisteredApplications search. Registry.GetValue returns null for a
        /// missing key, and "as string" gives null for a non-string value, so both cases fall
        /// through to the next source. Any exception gives an empty result.
        /// </summary>
        public static string GetiTunesAPPPathDir()
        {
            string itunesPath = string.Empty;
            try
            {
                Loger.WriteLine("Start read iTunesApp Dir", LogerLevel.Error);
                // An empty value name reads the key's default value.
                string strITunesExePath = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\iTunes.exe", "", string.Empty) as string;
                Loger.WriteLine("Start read current iTunesApp Dir is: " + strITunesExePath, LogerLevel.Error);
                if (string.IsNullOrEmpty(strITunesExePath))
                {
                    strITunesExePath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\iTunes.exe", "", string.Empty) as string;
                    Loger.WriteLine("Start read machine iTunesApp Dir is: " + strITunesExePath, LogerLevel.Error);
                }
                if (!string.IsNullOrEmpty(strITunesExePath))
                {
                    itunesPath = Path.GetDirectoryName(strITunesExePath);
                }
                else
                {
                    itunesPath = GetiTunesAppPathFromRegisteredApplications();
                }
            }
            catch
            {
            }
            return itunesPath;
        }

        /// <summary>
        /// Works only on Win10, building &lt;ProgramFiles&gt;\WindowsApps\&lt;package folder&gt;.
        /// For a 32-bit process ProgramFiles is "...\Program Files (x86)"; removing "(x86)" and the
        /// trailing space gives "...\Program Files".
        /// </summary>
        private static string GetiTunesAppPathFromRegisteredApplications()
        {
            string itunesAppPath = string.Empty;
            if (Common.OSUtils.OSVersion == FriendlyOSVersion.Win10)
            {
                string dirName = GetiTunesDirName();
                if (!string.IsNullOrEmpty(dirName))
                {
                    itunesAppPath = System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles).Replace("(x86)", "").TrimEnd(' '), "WindowsApps", dirName);
                }

            }
            return itunesAppPath;
        }

        /// <summary>
        /// Searches HKLM and then HKCU Software\RegisteredApplications for a value containing
        /// "AppleInc.iTunes". It keeps the text from the last occurrence of that string up to the
        /// next backslash, for example "...\AppleInc.iTunes_X\Sub\File" gives "AppleInc.iTunes_X".
        /// If no backslash follows, the result stays empty.
        /// </summary>
        private static string GetiTunesDirName()
        {
            string itunesDirName = string.Empty;
            if (Common.OSUtils.OSVersion == FriendlyOSVersion.Win10)
            {
                string itunesdir = string.Empty;
                string registeredAppsKey = @"Software\RegisteredApplications";
                string containKey = "AppleInc.iTunes";
                using (RegistryKey progkey = Registry.LocalMachine.OpenSubKey(registeredAppsKey))
                {
                    itunesdir = GetValueFromRegKey(progkey, containKey);
                    if (progkey != null)
                        progkey.Close();
                }
                if (string.IsNullOrEmpty(itunesdir))
                {
                    using (RegistryKey progkey = Registry.CurrentUser.OpenSubKey(registeredAppsKey))
                    {
                        itunesdir = GetValueFromRegKey(progkey, containKey);
                        if (progkey != null)
                            progkey.Close();
                    }
                }
                if (!string.IsNullOrEmpty(itunesdir))
                {
                    int pos = itunesdir.LastIndexOf(containKey);
                    if (pos>=0)
                    {
                        string strLeftDir = itunesdir.Substring(pos);
                        pos = strLeftDir.IndexOf(@"\");
                        if (pos >= 0)
                        {
                            itunesDirName = strLeftDir.Substring(0,pos);
                        }
                    }
                   
                }
            }
            return itunesDirName;
        }

        /// <summary>
        /// Returns the first value whose text contains containkey, or empty. itunesdir is reset
        /// after each miss, so a last non-matching value is not returned. A null key, meaning the
        /// subkey is missing, also gives empty.
        /// </summary>
        private static string GetValueFromRegKey(RegistryKey progkey,string containkey)
        {
            string itunesdir = string.Empty;
            if (progkey != null)
            {
                string[] keynames = progkey.GetValueNames();
  
                foreach (string name in keynames)
                {
                    itunesdir = progkey.GetValue(name, string.Empty).ToString();
                    if (itunesdir.Contains(containkey))
                    {
                        break;
                    }
                    itunesdir = string.Empty;
                }
            }
            return itunesdir;
        }

        /// <summary>
        /// Starts the process only if the path exists and no process named AppleMobileDeviceProcess
        /// is already running. It also returns true when nothing had to be started, including for
        /// an empty or missing path, and returns false only when an exception is caught.
        /// </summary>
        public static bool RunAppleMobileDeviceProcess(string processpath)
        {
            Loger.WriteLine("Start Run AppleMobileDeviceProcess.exe", LogerLevel.Error);
            bool ret = false;
            try
            {
                if (!string.IsNullOrEmpty(processpath) && File.Exists(processpath)&&!IsiTunesAppServiceRunning())
                {
                    Process process = Process.Start(processpath);
                    // A positive Id means a process was created; otherwise Start is called again
                    // on the same Process object and its result is returned.
                    if (process.Id <= 0)
                    {
                        ret = process.Start();
                    }
                    else
                    {
                        ret = true;
                    }
                }
                else
                {
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                ret = false;
                Loger.WriteLine(" Run AppleMobileDeviceProcess.exe failed: " + ex, LogerLevel.Error);
            }
            return ret;
        }

        /// <summary>
        /// Process.ProcessName has no .exe extension, so the bare name is compared, ignoring case.
        /// </summary>
        private static bool IsiTunesAppServiceRunning()
        {
            Process[] processes = Process.GetProcesses();
            foreach (Process pro in processes)
            {
                if (pro.ProcessName.Equals("AppleMobileDeviceProcess", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Copies into two targets under %AppData%\TempiTunes. AppleService gets the service
        /// executable's folder, the app's top-level DLLs and VFS\SystemX64, but only when
        /// AppleService\AppleMobileDeviceProcess.exe is absent. Apple Application Support gets
        /// AMDS32, the VFS support folder and VFS\SystemX86, each gated by its marker file. The
        /// method sets the static paths as a side effect and returns false if any directory copy
        /// failed; File.Copy exceptions reach the caller's catch.
        /// </summary>
        static bool CopyiTunesApp(string itunesdir, string itunesSupport, string itunesMobile, string itunesService)
        {
            bool ret = true;
            string strMobileResourcePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "TempiTunes");
            if (!Directory.Exists(strMobileResourcePath))
            {
                Directory.CreateDirectory(strMobileResourcePath);
            }
            appSupportPath = Path.Combine(strMobileResourcePath, "Apple Application Support");
            if (!Directory.Exists(appSupportPath))
            {
                Directory.CreateDirectory(appSupportPath);
            }
            string serviceStoragePath = System.IO.Path.Combine(strMobileResourcePath, "AppleService");
            if (!Directory.Exists(serviceStoragePath))
            {
                Directory.CreateDirectory(serviceStoragePath);
            }
            // itunesServicePath is assigned before any copying, so it points to the target path
            // even if a later copy fails.
            itunesServicePath = System.IO.Path.Combine(serviceStoragePath, "AppleMobileDeviceProcess.exe");
            if (!File.Exists(itunesServicePath))
            {
                string srcServiceDir = System.IO.Path.GetDirectoryName(itunesService);
                if (Directory.Exists(srcServiceDir))
                {
                    ret &= CopyiTunesAppDir(srcServiceDir, serviceStoragePath);
                }
                string[] files = System.IO.Directory.GetFiles(itunesdir, "*.dll", System.IO.SearchOption.TopDirectoryOnly);
                if (files != null && files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        string filename = System.IO.Path.GetFileName(file);
                        string newFile = System.IO.Path.Combine(serviceStoragePath, filename);
                        File.Copy(file, newFile, true);
                    }
                }
                string srcSystem64Path = System.IO.Path.Combine(itunesdir, @"VFS\SystemX64");
                if (Directory.Exists(srcSystem64Path))
                {
                    ret &= CopyiTunesAppDir(srcSystem64Path, serviceStoragePath);
                }
            }
            mobileDevicePath = appSupportPath;
            if (!File.Exists(System.IO.Path.Combine(appSupportPath, "AppleMobileBackup_main.dll")))
            {
                ret &= CopyiTunesAppDir(itunesMobile, mobileDevicePath);
            }

            if (!File.Exists(System.IO.Path.Combine(appSupportPath, "CoreFoundation.dll")))
            {
                ret &= CopyiTunesAppDir(itunesSupport, appSupportPath);

            }

            string srcSystem32Path = System.IO.Path.Combine(itunesdir, @"VFS\SystemX86");


            if (!File.Exists(System.IO.Path.Combine(appSupportPath, "msvcp100.dll")))
            {
                ret &= CopyiTunesAppDir(srcSystem32Path, appSupportPath);
            }
            return ret;

        }


        /// <summary>
        /// Recursively copies the files and subfolders of sPath into dPath, creating folders as
        /// needed. On the first exception it logs and returns false, leaving the files copied so
        /// far in place. A missing sPath makes GetDirectories throw, which also returns false.
        /// </summary>
        static bool CopyDirectory(string sPath, string dPath)
        {
            try
            {
                string[] subDirPaths = Directory.GetDirectories(sPath);
                if (!Directory.Exists(dPath))
                {
                    Directory.CreateDirectory(dPath);
                }
                DirectoryInfo srcDir = new DirectoryInfo(sPath);
                DirectoryInfo[] directories = srcDir.GetDirectories();
                CopyFiles(srcDir, dPath);
                if (directories.Length > 0)
                {
                    foreach (DirectoryInfo s in directories)
                    {
                        string subDirPath = s.FullName;
                        // The destination subfolder is derived by replacing the source prefix in
                        // the full name, for example C:\A\Sub with sPath C:\A and dPath D:\B gives
                        // D:\B\Sub.
                        string destSubDirPath = subDirPath.Replace(sPath, dPath);
                        if (!Directory.Exists(destSubDirPath))
                        {
                            Directory.CreateDirectory(destSubDirPath);
                        }
                        CopyFiles(s, destSubDirPath);
                        CopyDirectory(subDirPath, destSubDirPath);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("CopyDirectory failed: " + ex, LogerLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Copies only the files directly inside dir, overwriting existing ones; each destination
        /// name replaces dir's full path in the file path with desPath.
        /// </summary>
        private static void CopyFiles(DirectoryInfo dir, string desPath)
        {
            string fullname = dir.FullName;
            foreach (FileInfo fi in dir.GetFiles())
            {
                string destFile = fi.FullName.Replace(fullname, desPath);
                fi.CopyTo(destFile, true);
            }
        }


        /// <summary>
        /// A missing source folder counts as success; only a failed CopyDirectory or an exception
        /// gives false.
        /// </summary>
        private static bool CopyiTunesAppDir(string srcPath, string destPath)
        {
            try
            {
                if (Directory.Exists(srcPath))
                {
                    if (!CopyDirectory(srcPath, destPath))
                        return false;
                }


            }
            catch (Exception ex)
            {
                Loger.WriteLine("CopyiTunesAppDir failed; " + ex, LogerLevel.Error);
                return false;
            }
            return true;
        }



        /// <summary>
        /// Returns true only when the RegisteredApps\4 key has a "path" value naming an existing
        /// file and the itunesCoreDllPath subkey also opens. If the first key is missing, progkey
        /// is null, GetValue throws and the catch returns false.
        /// </summary>
        static bool CheckPCiTunesInstall()
        {
            try
            {
                using (RegistryKey progkey = Registry.LocalMachine.OpenSubKey(itunesRegPath))
                {
                    string dirpath = progkey.GetValue("path", string.Empty) as string;
                    Loger.WriteLine("iTunesPath is: " + dirpath, LogerLevel.Error);
                    if (!string.IsNullOrEmpty(dirpath) && File.Exists(dirpath))
                    {

                        using (RegistryKey corePath = Registry.LocalMachine.OpenSubKey(itunesCoreDllPath))
                        {
                            Loger.WriteLine("itunesCoreDllPath is OK ", LogerLevel.Error);
                            return progkey != null && corePath != null;
                        }
                    }

                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        static bool IsPCAppleService()
        {
            Process[] processes = Process.GetProcesses();
            if (processes != null && processes.Length > 0)
            {
                foreach (Process pro in processes)
                {
                    if (pro.ProcessName.Equals("AppleMobileDeviceService", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Loger.WriteLine("AppleMobileDeviceService is Exist", LogerLevel.Error);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Uses CommonProgramFiles(x86) on 64-bit machines and CommonProgramFiles otherwise, and
        /// requires three DLLs under its Apple subfolders. If any of them is missing, it falls back
        /// to checking for a running AppleMobileDeviceService process.
        /// </summary>
        static bool CheckPCAppleMobileServiceInstall()
        {
            string commonProgramFiles = Environment.GetEnvironmentVariable("CommonProgramFiles");

            if (OSUtils.IsPlatformX64())
            {
                commonProgramFiles = Environment.GetEnvironmentVariable("CommonProgramFiles(x86)");
            }

            if (!string.IsNullOrEmpty(commonProgramFiles))
            {
                string mobileBackupDll = Path.Combine(commonProgramFiles, "Apple\\Mobile Device Support\\AppleMobileBackup_main.dll");
                string mobileDeviceDll = Path.Combine(commonProgramFiles, "Apple\\Mobile Device Support\\MobileDevice.dll");
                string coreFoundationDll = Path.Combine(commonProgramFiles, "Apple\\Apple Application Support\\CoreFoundation.dll");
                System.Diagnostics.Trace.WriteLine("AppleMobileBackup Path is: " + mobileBackupDll);
                System.Diagnostics.Trace.WriteLine("MobileDevice Path is: " + mobileDeviceDll);
                System.Diagnostics.Trace.WriteLine("CoreFoundation Path is: " + coreFoundationDll);
                if (System.IO.File.Exists(mobileBackupDll) && System.IO.File.Exists(mobileDeviceDll)
                    &&System.IO.File.Exists(coreFoundationDll))
                {
                    System.Diagnostics.Trace.WriteLine("PC iTunes MobileDevice  is Exist");
                    return true;
                }
            }
            return IsPCAppleService();
          
        }


        /// <summary>
        /// Returns true only on Win10, and only when neither the common-files DLL set nor the
        /// running service process is found.
        /// </summary>
        public static bool IsWin10iTunesApp()
        {
            System.Diagnostics.Trace.WriteLine("IsWin10iTunesApp");
            if (Common.OSUtils.OSVersion == FriendlyOSVersion.Win10 && !CheckPCAppleMobileServiceInstall())
            {
                System.Diagnostics.Trace.WriteLine("IsWin10iTunesApp OK");
                return true;
            }
            System.Diagnostics.Trace.WriteLine("IsWin10iTunesApp failed");
            return false;
        }


        /// <summary>
        /// Built on first read and cached: the parent folder of Personal (Documents) joined with
        /// Apple\MobileSync\Backup, so &lt;profile&gt;\Documents leads to
        /// &lt;profile&gt;\Apple\MobileSync\Backup.
        /// </summary>
        public static string iTunesAppBackupPath
        {
            get
            {
                if (string.IsNullOrEmpty(itunesBackupPath))
                {
                    itunesBackupPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.Personal)), "Apple\\MobileSync\\Backup");
                }
               
                return itunesBackupPath;
            }
        }

    }
}
