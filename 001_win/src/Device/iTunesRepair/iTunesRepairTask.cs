/*
 * Repairs an iTunes installation by downloading the iTunes installer, unpacking it with 7-Zip, and
 * reinstalling the bundled MSI components that the iTunesError flags mark as broken. The
 * constructors set those flags. Init reads the installed version and location, counts the steps,
 * and fixes the download and unpack paths under the app data folder. OnWork closes iTunes, then
 * either only uninstalls a mixed install or runs StartRepair, which chains download, unpack, an
 * optional Store app removal and RepairiTunes. bRepair carries the running result, and each stage
 * runs only while it is still true and cancellation has not been requested.
 */
using System;
using System.Linq;
using System.IO;
using ZALRELIN.Tasks.Download;
using ZALRELIN.Common;
using System.Diagnostics;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Interop;

namespace ZALRELIN.Device.iTunesRepair
{
    class iTunesRepairTask : AsyncTask
    {
        private string iTunesVersion; //iTunes版本

        private string iTunesFilePath; //下载的iTunes路径

        private string iTunesPathDir; //下载的iTunes文件路径

        private string DownFileName; //下载的iTunes文件名

        private string UnZipFolder; //解压iTunes文件路径

        /// <summary>
        /// Kept in a field so that Cancel can stop and dispose a download that is running.
        /// </summary>
        private iTunesDownloadTask downloadTask;  //iTunes下载任务
        
        private string InstalledDir; //已经安装的iTunes路径
        
        private iTunesErrorCode iTunesError; //iTunes错误
        
        /// <summary>
        /// Number of component stages that share the progress weight in RepairiTunes. GetRepairStep
        /// recomputes it whenever the flags change.
        /// </summary>
        private int nStep; //需要修复的步骤

        /// <summary>
        /// When true, OnWork always resets all flags and reinstalls everything, however iTunes is
        /// currently installed.
        /// </summary>
        private bool bFullInstalled;  //需要强制重新下载安装

        /// <summary>
        /// Set when the installed folder path contains "AppleInc.iTunes". Such an install is
        /// removed with Remove-AppxPackage before the desktop components are installed.
        /// </summary>
        private bool IsiTunesApp;    //判断是否是Windows Store版本的应用

        private bool bRepair;   //修复状态

        /// <summary>
        /// Init runs after the flags are stored, so its GetRepairStep counts the given error code.
        /// </summary>
        public iTunesRepairTask(iTunesErrorCode errorcode, SyncCompletedHandler  completed, object userstated)
            : base(completed,userstated)
        {
            iTunesError = errorcode;
            Init();
        }

        /// <summary>
        /// ResetiTunesError must run before Init so the step count reflects the full flag set. With
        /// false, the flags keep their default value.
        /// </summary>
        public iTunesRepairTask(bool bfullinstall, SyncCompletedHandler  completed, object userstated)
            : base(completed,userstated)
        {
            bFullInstalled = bfullinstall;
            if (bFullInstalled)
            {
                ResetiTunesError();
            }
            Init();
        }

        /// <summary>
        /// Init reads the installed version first, and InitRepairDrivers may then clear it.
        /// GetRepairStep runs again because Init counted steps before the kind set any flags.
        /// </summary>
        public iTunesRepairTask(iTunesRepairKind kind, SyncCompletedHandler completed, object userstated)
            : base(completed, userstated)
        {
            Init();
            InitRepairDrivers(kind);
            GetRepairStep();
        }

        public override void Cancel()
        {
            // The download is the long-running child, so it is stopped and released here before
            // the base cancel.
            if (downloadTask != null)
            {
                downloadTask.Cancel();
                downloadTask.Dispose();
                downloadTask = null;
            }
            base.Cancel();
        }
        protected override bool OnWork(object userworkstate)
        {
            Loger.WriteLine("Start repair iTunes.......", LogLevel.Both);

            // Starts true so that the first stage's bRepair gate lets it run.
            bRepair = true;
            // iTunes is closed first so its files are not held open while components are
            // reinstalled.
            iTunesHelper.CloseProcess("iTunes");

            if (!bFullInstalled)
            {
                if (IsiTunesApp)
                    ResetInstalliTunes();
                else
                    RepairiTunesPart();
            }
            else
                ResetInstalliTunes();

            Loger.WriteLine("End repair iTunes.......", LogLevel.Both);
            return bRepair;
        }

        /// <summary>
        /// 强制只修复驱动，减少资源消耗
        /// </summary>
        /// <param name="kind"></param>
        private void InitRepairDrivers(iTunesRepairKind kind)
        {
            // The Newest kinds clear the version, so iTunesDownloadTask falls back to its public
            // latest-installer link. The Current kinds keep the installed version for the plist
            // lookup. The Drivers kinds set only the support and device flags, while the iTunes
            // kinds also set the main program, Bonjour and software update flags.
            if (kind == iTunesRepairKind.NewestDrivers)
            {
                //下载最新版iTunes
                iTunesVersion = string.Empty;
                ResetiTunesDriversError();
            }
            else if (kind == iTunesRepairKind.NewestiTunes)
            {
                iTunesVersion = string.Empty;
                ResetiTunesError();
            }
            else if (kind == iTunesRepairKind.CurrentDrivers)
            {
                //下载当前制定版本的iTunes
                ResetiTunesDriversError();
            }
            else if (kind == iTunesRepairKind.CurrentiTunes)
            {
                ResetiTunesError();
            }
        }
        /// <summary>
        /// The installer name depends on OS bitness, and the same name is used to save the download
        /// and to build iTunesFilePath.
        /// </summary>
        private void Init()
        {
            GetDownloadiTunesVersion();

            GetRepairStep();

            if (OSUtils.IsPlatformX64())
                DownFileName = "iTunes64Setup.exe";
            else
                DownFileName = "iTunesSetup.exe";

            // Download and unpack both live under an iTunesRepair folder in the per-user app data
            // path, which is created here if missing.
            iTunesPathDir = Path.Combine(BaseConfig.MyAppDataPath, "iTunesRepair");


            if (!Directory.Exists(iTunesPathDir))
            {
                Directory.CreateDirectory(iTunesPathDir);
            }

            iTunesFilePath = Path.Combine(iTunesPathDir, DownFileName);

            UnZipFolder = Path.Combine(iTunesPathDir, "iTunes");
        }

        /// <summary>
        /// Apple驱动出问题，需要修复
        /// </summary>
        private void ResetiTunesDriversError()
        {
            // The 64-bit Application Support flag is added only on 64-bit Windows, so 32-bit
            // systems never try to install that component.
            iTunesError = iTunesErrorCode.AppleMobileDeviceSupportError |
                iTunesErrorCode.AppleApplicationSupport32Error;

            if (OSUtils.IsPlatformX64())
                iTunesError |= iTunesErrorCode.AppleApplicationSupport64Error;
        }
        private void ResetiTunesError()
        {
             iTunesError = iTunesErrorCode.iTunesError |
                 iTunesErrorCode.AppleMobileDeviceSupportError |
                 iTunesErrorCode.BonjourError |
                 iTunesErrorCode.AppleApplicationSupport32Error |
                 iTunesErrorCode.AppleSoftwareUpdateError;
             if (OSUtils.IsPlatformX64())
                 iTunesError |= iTunesErrorCode.AppleApplicationSupport64Error;

        }

        private void GetDownloadiTunesVersion()
        {
            iTunesVersion = string.Empty;
            iTunesInfoTask infoTask = new iTunesInfoTask(null, null);
            // The installed path comes from iTunesInfoTask. An empty result leaves IsiTunesApp
            // false and iTunesVersion empty.
            InstalledDir = infoTask.GetiTunesAPPPathDir();
            if (!string.IsNullOrEmpty(InstalledDir) && InstalledDir.Contains("AppleInc.iTunes"))
            {
                IsiTunesApp = true;
            }

            if (!string.IsNullOrEmpty(InstalledDir) && Directory.Exists(InstalledDir))
            {

                string iTunesPath = Path.Combine(InstalledDir,
                    "iTunes.exe");
                if (File.Exists(iTunesPath))
                {
                    // The FileVersion of iTunes.exe becomes the version that iTunesDownloadTask
                    // matches against iTunesVersion.plist.
                    iTunesVersion = FileVersionInfo.GetVersionInfo(iTunesPath).FileVersion;
                }
            }
        }

        /// <summary>
        /// Counts one step for each flag present. The main-program flag also forces in every
        /// component flag, so those are counted too: passing only iTunesError on 64-bit Windows
        /// yields at least six steps.
        /// </summary>
        private void GetRepairStep()
        {
            nStep = 0;
            if ((iTunesError & iTunesErrorCode.iTunesMixed) == iTunesErrorCode.iTunesMixed)   //系统里面iTuens版本太多，随机出问题 重装前先卸载
            {
                nStep++;
            }

            if ((iTunesError & iTunesErrorCode.iTunesError) == iTunesErrorCode.iTunesError)    //主程序不存在或者 子规则掉失
            {
                nStep++;
                iTunesError |= iTunesErrorCode.iTunesError | iTunesErrorCode.AppleMobileDeviceSupportError | iTunesErrorCode.BonjourError | iTunesErrorCode.AppleApplicationSupport32Error |
                       iTunesErrorCode.AppleSoftwareUpdateError;
                if (OSUtils.IsPlatformX64())
                    iTunesError |= iTunesErrorCode.AppleApplicationSupport64Error;
            }

            if ((iTunesError & iTunesErrorCode.AppleApplicationSupport32Error) == iTunesErrorCode.AppleApplicationSupport32Error) //坏掉失
            {
                nStep++;
            }

            if ((iTunesError & iTunesErrorCode.AppleApplicationSupport64Error) == iTunesErrorCode.AppleApplicationSupport64Error) //坏掉失
            {
                nStep++;
            }

            if ((iTunesError & iTunesErrorCode.AppleMobileDeviceSupportError) == iTunesErrorCode.AppleMobileDeviceSupportError)  //ApplemobileSuport 被修复
            {
                nStep++;
            }

            if ((iTunesError & iTunesErrorCode.BonjourError) == iTunesErrorCode.BonjourError)  //bonjour 被修复 bonjour被修复了
            {
                nStep++;
            }

            if ((iTunesError & iTunesErrorCode.AppleSoftwareUpdateError) == iTunesErrorCode.AppleSoftwareUpdateError)   //Applesoftware没有成功 也修复
            {
                nStep++;
            }
        }

        /// <summary>
        /// 修复部分iTunes问题
        /// </summary>
        private void RepairiTunesPart()
        {
            Loger.WriteLine("Start repair iTunes Components.......", LogLevel.Both);
            // Only an error code equal to iTunesMixed alone takes this path, which uninstalls the
            // installed iTunes without downloading anything. Any other combination goes through
            // the full download and reinstall.
            if (iTunesErrorCode.iTunesMixed == iTunesError)
            {
                bRepair = RepairiTunesMix(1, "iTunesMixed");
            }
            else   //重装iTunes 的过程(部分修复)
            {
                StartRepair();
            }

        }

        /// <summary>
        /// 修复全部iTunes问趣
        /// </summary>
        private void ResetInstalliTunes()
        {
            Loger.WriteLine("Start repair full iTunes.......", LogLevel.Both);
            // The flags are forced to the full set and the steps recounted, so a Store app install
            // or a forced reinstall replaces every component.
            ResetiTunesError();
            GetRepairStep();

            StartRepair();
        }

        private void StartRepair()
        {
            // Two extra steps cover download and unpack. The progress weights are 0.5 for
            // download, 0.2 for unpack and 0.3 shared by the components; with six component steps,
            // StepCount is 8 and each component gets 0.05.
            base.StepCount = nStep + 2;

            //下载iTunes
            if (bRepair = DowniTunes(iTunesVersion, 0.5) && base.CanContinue)
            {
                base.IncStep();
                //解压iTunes
                if (bRepair = UnZipiTunes(iTunesFilePath, 0.2) && base.CanContinue)
                {
                    base.IncStep();

                    //先卸载iTunes App版本
                    if (IsiTunesApp)
                    {
                        Loger.WriteLine("Start uninstall iTunes app", LogLevel.Both);
                        // Weight 0 keeps the Store app removal out of the progress total, but its
                        // result decides whether the component installs run.
                        bRepair = RepairiTunesMix(0, "Uninstalled iTunesApp");
                        Loger.WriteLine("End uninstall iTunes app", LogLevel.Both);
                    }

                    // RepairiTunes returns nothing and leaves its outcome in bRepair.
                    RepairiTunes(0.3);

                }
            }
        }
     
        /// <summary>
        /// Uninstalls the current iTunes through iTunesUninstalledTask with the app flag set, so
        /// removal goes through PowerShell. The last folder name of InstalledDir is passed as the
        /// package name. With no known install folder nothing runs and false is returned.
        /// </summary>
        private bool RepairiTunesMix(double stepWeight, string stepname)
        {
            if (!string.IsNullOrEmpty(InstalledDir))
            {
                iTunesUninstalledTask uninstallTask = new iTunesUninstalledTask(Path.GetFileName(InstalledDir),
                                                                        true,
                                                                        null,
                                                                        null);
                return base.ExecuteTask(uninstallTask, stepname, iTunesErrorCode.iTunesMixed, stepWeight);
            }
            return false;
        }

        /// <summary>
        /// 根据错误码 修复iTunes相应的组件
        /// </summary>
        /// <param name="stepWeight"></param>
        private void RepairiTunes(double stepWeight)
        {
            // Splits the component share evenly; for example, 0.3 over six steps gives 0.05 per
            // component.
            double itemStepWeight = stepWeight / nStep;
            if (bRepair && base.CanContinue && ((iTunesError & iTunesErrorCode.iTunesMixed) == iTunesErrorCode.iTunesMixed))
            {
                bRepair = RepairiTunesMix(itemStepWeight, "iTunesMixed");
            }

            string setupadminexe = Path.Combine(UnZipFolder, "SetupAdmin.exe");
            // SetupAdmin.exe is run when the unpacked installer contains it, and its result does
            // not affect bRepair.
            if (File.Exists(setupadminexe))
            {
                /*安装iTunes Setup Admi*/
                base.ExecuteTask(DriverInstallerUtils.InstallExeDriver(IntPtr.Zero,
                                               setupadminexe,
                                              "/quiet /passive /norestart"));
            }

            // Components are installed in a fixed order: 32-bit then 64-bit Application Support,
            // device support, Bonjour, software update, and the main iTunes package last. The
            // first failure or a cancel skips every later component.
            if (bRepair && base.CanContinue && (iTunesError & iTunesErrorCode.AppleApplicationSupport32Error) == iTunesErrorCode.AppleApplicationSupport32Error)   //修复AppleApplicationSupport32
            {
                bRepair = RepariiTunesComonet(iTunesErrorCode.AppleApplicationSupport32Error, "AppleApplicationSupport32", itemStepWeight);
            }

            if (bRepair && base.CanContinue && (iTunesError & iTunesErrorCode.AppleApplicationSupport64Error) == iTunesErrorCode.AppleApplicationSupport64Error)   //修复AppleApplicationSupport64
            {
                bRepair = RepariiTunesComonet(iTunesErrorCode.AppleApplicationSupport64Error, "AppleApplicationSupport64", itemStepWeight);
            }

            if (bRepair && base.CanContinue && (iTunesError & iTunesErrorCode.AppleMobileDeviceSupportError) == iTunesErrorCode.AppleMobileDeviceSupportError)  //修复AppleMobileDeviceSupport
            {
                bRepair = RepariiTunesComonet(iTunesErrorCode.AppleMobileDeviceSupportError, "AppleMobileDeviceSupport", itemStepWeight);
            }

            if (bRepair && base.CanContinue && (iTunesError & iTunesErrorCode.BonjourError) == iTunesErrorCode.BonjourError)  //修复Bonjour
            {
                bRepair = RepariiTunesComonet(iTunesErrorCode.BonjourError, "Bonjour", itemStepWeight);
            }

            if (bRepair && base.CanContinue && (iTunesError & iTunesErrorCode.AppleSoftwareUpdateError) == iTunesErrorCode.AppleSoftwareUpdateError)  //修复Apple软件  软件更新
            {
                bRepair = RepariiTunesComonet(iTunesErrorCode.AppleSoftwareUpdateError, "AppleSoftwareUpdate", itemStepWeight);
            }

            if (bRepair && base.CanContinue && (iTunesError & iTunesErrorCode.iTunesError) == iTunesErrorCode.iTunesError)  //修复iTunses 主程序
            {
                bRepair = RepariiTunesComonet(iTunesErrorCode.iTunesError,"iTunes",itemStepWeight);
            }

        }
       
       private bool RepariiTunesComonet(iTunesErrorCode errorcode,string stepname,double stepWeight)
        {
            // When no matching MSI exists in the unpacked folder, the component counts as failed.
            string packagepath = GetiTunesComponet(errorcode);
            if (!string.IsNullOrEmpty(packagepath))
            {
                base.Sleep(1000);
                return InstallPackage(packagepath,
                        errorcode,
                        stepname, stepWeight);
            }
            return false;
        }

        private bool InstallPackage(string packagepath, iTunesErrorCode errorcode, string stepname ,double stepWeight)
        { 
                // /norestart keeps msiexec from rebooting the machine mid-repair even if a package
                // asks for it.
                IAsyncTask msitask = DriverInstallerUtils.InstallExeDriver(IntPtr.Zero,
                                               "msiexec.exe",
                                              string.Format("/qn /i  \"{0}\" /norestart", packagepath));
                bool ret = base.ExecuteTask(msitask, stepname, errorcode, stepWeight);
                int result = IAsyncTaskHelper.WaitResultErrorCode(msitask, 1000);
                // Exit code 3010 from msiexec is accepted as success even when the task itself
                // reported failure.
                if (result == 3010)
                {
                    ret = true;
                }
                Loger.WriteLine(  string.Format("Repair {0},  result is: {1}",
                    stepname,
                    ret.ToString()), LogLevel.Both);
                return ret;

        }

        private string GetiTunesComponet(iTunesErrorCode errorcode)
        {
            return FindiTunesComponet(GetFindiTunesComponetName(errorcode));
        }

        /// <summary>
        /// Flags are checked in priority order, so a combined code maps to the first matching name;
        /// the callers each pass one named flag. The 32-bit search name keeps ".msi", so
        /// "AppleApplicationSupport64.msi" does not match it while "AppleApplicationSupport.msi"
        /// does.
        /// </summary>
        private string GetFindiTunesComponetName(iTunesErrorCode errorcode)
        {
            string findname = string.Empty;

            if ((errorcode & iTunesErrorCode.iTunesError) == iTunesErrorCode.iTunesError)
            {
                findname = "iTunes";
            }
            else if ((errorcode & iTunesErrorCode.AppleMobileDeviceSupportError) == iTunesErrorCode.AppleMobileDeviceSupportError)
            {
                findname = "AppleMobileDeviceSupport";
            }
            else if ((errorcode & iTunesErrorCode.AppleApplicationSupport32Error) == iTunesErrorCode.AppleApplicationSupport32Error)
            {
                findname = "AppleApplicationSupport.msi";
            }
            else if ((errorcode & iTunesErrorCode.AppleApplicationSupport64Error) == iTunesErrorCode.AppleApplicationSupport64Error)
            {
                findname = "AppleApplicationSupport64";
            }
            else if ((errorcode & iTunesErrorCode.AppleSoftwareUpdateError) == iTunesErrorCode.AppleSoftwareUpdateError)
            {
                findname = "AppleSoftwareUpdate";
            }
            else if ((errorcode & iTunesErrorCode.BonjourError) == iTunesErrorCode.BonjourError)
            {
                findname = "Bonjour";
            }

            return findname;
        }

        /// <summary>
        /// 下载iTunes
        /// </summary>
        /// <param name="itunesversion"></param>
        /// <param name="dweight"></param>
        /// <returns></returns>
        private bool DowniTunes( string itunesversion,double dweight )
        {
            // A new download task replaces the field on each call, so Cancel always reaches the
            // current download.
            downloadTask = new iTunesDownloadTask(iTunesPathDir, DownFileName ,itunesversion, null, null);
            bool ret = base.ExecuteTask(downloadTask, "DownloadiTunes", TaskStep.DownloadiTunes, DownFileName, dweight);
            if (ret)
            {
                Loger.WriteLine("Download success", LogLevel.Both);
                return true;
            }
                   
            // Sets this task's own error fields so its caller sees a download failure.
            ErrorCode = (int)RepairiTunesErrorCode.DownloadedFailed;
            ErrorText = "DowniTunes failed";
            Loger.WriteLine( ErrorText  , LogLevel.Info); 
            return false;
        }

        /// <summary>
        /// 指定路径解压iTunes
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="dweight"></param>
        /// <returns></returns>
        private bool UnZipiTunes(string filepath,double dweight)
        {
            bool ret = false;
            try
            {
                  
                try
                {
                    // The old contents are removed so leftover files from a previous package
                    // cannot be picked up by FindiTunesComponet.
                    if (Directory.Exists(UnZipFolder))
                    {
                        Directory.Delete(UnZipFolder, true);
                    }
                }
                catch ( Exception ex)
                {        
                    Loger.WriteLine("Create new decompressed dir, because Delete old decompressed dir failed: " + UnZipFolder, ex);
   
                    // When the old folder cannot be deleted, the field itself changes, so later
                    // SetupAdmin.exe and MSI lookups read from the "_tmp" folder. A second failure
                    // on the same instance appends the suffix again, giving "iTunes_tmp_tmp".
                    UnZipFolder += "_tmp";
                    if (Directory.Exists(UnZipFolder))
                    {
                        Directory.Delete(UnZipFolder, true);
                    }
                    if (!Directory.Exists(UnZipFolder))
                    {
                        Directory.CreateDirectory(UnZipFolder);
                    }
                }
                 iTunesUn7ZipTask unTask = new iTunesUn7ZipTask(filepath,
                     UnZipFolder, null, null);
                // A decompression failure sets DecompressFailed on this task.
                ret = base.ExecuteTask(unTask,"DecompressiTunes",TaskStep.DecompressiTunes, dweight);
                if (!ret)
                {
                    ErrorCode = (int)RepairiTunesErrorCode.DecompressFailed;
                }

            }
            catch (Exception ex)
            {
                Loger.WriteLine("UnZipiTunes failed: " , ex);
                ret = false;
                ErrorCode = (int)RepairiTunesErrorCode.DecompressFailed;
            }
            return ret;
        }

        private string FindiTunesComponet(string findname)
        {
            string ret = string.Empty;

            // Searches the whole unpacked tree and returns the first MSI whose file name contains
            // findname, or an empty string when none does.
            string[] files = Directory.GetFiles(UnZipFolder, "*.msi", SearchOption.AllDirectories);

            if (files != null && files.Length > 0)
            {
                foreach (string path in files)
                {
                    if (Path.GetFileName(path).Contains(findname))
                    {
                        ret = path;
                        break;
                    }
                }
            }
            return ret;
        }

    }
}
