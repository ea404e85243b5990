/*
 * Checks an installed iTunes set-up on Windows one component at a time and reports each result
 * through callbacks supplied by the caller. OnWork first runs an iTunesInfoTask to collect the
 * installed components and the install kind. It then walks a fixed sequence of steps. Each step
 * goes through CheckComponet, which announces the step through SetNextStep, scans the collected
 * list with the App or PC rule, and sends a display name and error code through ReportStep. The
 * install kind decides which rule applies and whether the Apple Software Update and Bonjour steps
 * run. The 64-bit support step runs only on a 64-bit platform.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.IO;
using System.Diagnostics;

using ZALRELIN.Common;

namespace ZALRELIN.Device.iTunesRepair
{
    /// <summary>
    /// Background task that turns the component list into per-step results. Progress is counted
    /// with IncStep against StepCount, and results go out only through the two callbacks.
    /// </summary>
    class iTunesCheckTask : AsyncTask
    {
        /// <summary>
        /// Components found by the inventory task for the current run. CheckComponet searches it
        /// linearly and stops at the first item that satisfies the step's rule.
        /// </summary>
        private List<iTunesComponentInfo> iTunesComponentsList;
        /// <summary>
        /// Install kind reported by the inventory task. Until a run succeeds it keeps its default
        /// of iTunesPC (0), or the kind left over from an earlier run.
        /// </summary>
        private iTunesType itunesType;
        private CheckStepHandler CheckHandle;
        private StepHandler SetStep;
        /// <summary>
        /// Last step announced to SetStep. It is set to None only here and in the constructor, so
        /// each callback can pass the previous step together with the next one.
        /// </summary>
        private iTunesCheckStep CurrentStep = iTunesCheckStep.None;

        public iTunesCheckTask(StepHandler setstep, CheckStepHandler checkstep, SyncCompletedHandler completed, object userstate)
            : base(completed,userstate)
        {
            CheckHandle = checkstep;
            SetStep = setstep;
            CurrentStep = iTunesCheckStep.None;
            iTunesComponentsList = new List<iTunesComponentInfo>();
        }

        protected override bool OnWork(object userstate)
        {
            Loger.WriteLine("Start check iTunes.......", LogLevel.Debug);

            // The list outlives a single run, so it is emptied first; otherwise a repeated run
            // would append the same components again.
            iTunesComponentsList.Clear();

            // This provisional count uses the kind known before inventory and is recomputed once
            // the real kind is known.
            if (itunesType != iTunesType.iTunesApp)
            {
                this.StepCount = 7; 
            }
            else
            {
                this.StepCount = 5; 
            }

            iTunesInfoTask infoTask = new iTunesInfoTask(null, null);
            // If the inventory task fails or returns no components, the list stays empty and every
            // step below reports its error code with a default name.
            if (ExecuteTask(infoTask, 0.3))
            {
                if (infoTask.iTunesComponents != null)
                {
                    itunesType = infoTask.iTunesKind;
                    iTunesComponentsList.AddRange(infoTask.iTunesComponents);
                }
            }
            // Seven matches the IncStep calls on a 64-bit non-App install; for example, an App
            // install on 64-bit makes five calls because the Software Update and Bonjour steps are
            // skipped.
            this.StepCount = itunesType != iTunesType.iTunesApp ? 7 : 5;

            //checkiTunes
            IncStep();
            CheckComponet(iTunesCheckStep.iTunes);

            IncStep();
            CheckComponet(iTunesCheckStep.AppleMobileDeviceSupport);

            IncStep();
            // A Store-app install has no separate Software Update or Bonjour entries to check, so
            // those two steps, and their IncStep calls, are left out.
            if (itunesType != iTunesType.iTunesApp)
            {
                CheckComponet(iTunesCheckStep.AppleSoftwareUpdate);
                IncStep();
                CheckComponet(iTunesCheckStep.Bonjour);
                IncStep();
            }
            CheckComponet(iTunesCheckStep.AppleApplicationSupport32);

            IncStep();
            if (OSUtils.IsPlatformX64())
            {
                ReportStepProgress(90);
                CheckComponet(iTunesCheckStep.AppleApplicationSupport64);
                IncStep();
            }

            Loger.WriteLine("End check iTunes.......", LogLevel.Debug);
            return true;
        }

        /// <summary>
        /// Resolves one step to a name and an error code. Only the first matching component counts.
        /// A found component normally gives Success, except iTunes on a mixed install, which gives
        /// iTunesMixed even though it was found.
        /// </summary>
        private void CheckComponet(iTunesCheckStep step)
        {
            SetNextStep(step);
            // Pauses briefly between steps, so each announced step stays visible before its result
            // arrives.
            this.Sleep(500);
            bool find = false;
            iTunesErrorCode recode = iTunesErrorCode.Success;
            string checkname = string.Empty;
            foreach (iTunesComponentInfo item in iTunesComponentsList)
            {
                if (step == iTunesCheckStep.iTunes) //检查iTunes
                {
                    if (item.DisplayName.Equals("iTunes", StringComparison.OrdinalIgnoreCase))
                    {
                        if (File.Exists(Path.Combine(item.InstallLocation, "iTunes.exe")))
                        {
                            if (itunesType == iTunesType.iTunesMix)
                            {
                                recode = iTunesErrorCode.iTunesMixed;
                            }
                            find = true;
                            checkname = item.DisplayName;
                            break;
                        }
                    }
                }
                else
                {
                    // App-specific rules apply only when the overall install is not mixed. On a
                    // mixed install every item, including App ones, is tested with the PC rules.
                    if (item.Type == iTunesType.iTunesApp && itunesType != iTunesType.iTunesMix) //检查App类型的
                    {
                        if (CheckAppComponet(item, step))
                        {
                            find = true;
                            checkname = item.DisplayName;
                            break;
                        }
                    }
                    else  // 检查pc类型的
                    {
                        if (CheckPCComponet(item, step))
                        {
                            find = true;
                            checkname = item.DisplayName;
                            break;
                        }
                    }
                }
            }
            Loger.WriteLine(string.Format("Check step is: {0}, find is : {1}", step.ToString(), find.ToString()), LogLevel.Debug);
            // checkname is set only when a match is found, so on this path it is always empty and
            // the fixed fallback name below is what gets reported.
            if (!find) //没有找到
            {
                switch (step)
                {
                    case iTunesCheckStep.iTunes:
                        if (string.IsNullOrEmpty(checkname))
                        {
                            checkname = "iTunes";
                        }
                        recode = iTunesErrorCode.iTunesError;
                        break;
                    case iTunesCheckStep.AppleSoftwareUpdate:
                        if (string.IsNullOrEmpty(checkname))
                        {
                            checkname = "Apple Software Update";
                        }
                        recode = iTunesErrorCode.AppleSoftwareUpdateError;
                        break;
                    case iTunesCheckStep.AppleMobileDeviceSupport:
                        if (string.IsNullOrEmpty(checkname))
                        {
                            checkname = "Apple Mobile Device Support";
                        }
                        recode = iTunesErrorCode.AppleMobileDeviceSupportError;
                        break;
                    case iTunesCheckStep.Bonjour:
                        if (string.IsNullOrEmpty(checkname))
                        {
                            checkname = "Bonjour";
                        }
                        recode = iTunesErrorCode.BonjourError;
                        break;
                    case iTunesCheckStep.AppleApplicationSupport32:
                        if (string.IsNullOrEmpty(checkname))
                        {
                            checkname = "Apple Application Support";
                            // On a 64-bit system the fallback name is qualified as 32-bit, so it
                            // can be told apart from the separate 64-bit step.
                            if (OSUtils.IsPlatformX64())
                            {
                                checkname = "Apple Application Support (32 bit)";
                            }
                        }
                        recode = iTunesErrorCode.AppleApplicationSupport32Error;
                        break;
                    case iTunesCheckStep.AppleApplicationSupport64:
                        if (string.IsNullOrEmpty(checkname))
                        {
                            checkname = "Apple Application Support (64 bit)";
                        }
                        recode = iTunesErrorCode.AppleApplicationSupport64Error;
                        break;
                }
            }
            ReportStep(step, checkname, recode);
        }

        /// <summary>
        /// Store-app layout: files are looked up relative to the package InstallLocation. Any step
        /// not listed here, such as Bonjour or Software Update, yields false.
        /// </summary>
        private bool CheckAppComponet(iTunesComponentInfo item, iTunesCheckStep step)
        {
            bool result = false;
            if (step == iTunesCheckStep.AppleMobileDeviceSupport)
            {
                // Both platform branches test for the same file, so the result does not depend on
                // the platform here.
                if (OSUtils.IsPlatformX64())
                {
                    if (File.Exists(Path.Combine(item.InstallLocation, "AppleMobileDeviceProcess.exe")))
                        result = true;
                }
                else
                {
                    if (File.Exists(Path.Combine(item.InstallLocation, "AppleMobileDeviceProcess.exe")))
                        result = true;
                }
            }
            else if (step == iTunesCheckStep.AppleApplicationSupport32)
            {
                if (OSUtils.IsPlatformX64())
                {
                    // On 64-bit the 32-bit support library sits in the package's virtual file
                    // system folder for 32-bit common files, not at the package root.
                    if (File.Exists(Path.Combine(item.InstallLocation, @"VFS\ProgramFilesCommonX86\Apple\Apple Application Support\CoreFoundation.dll")))
                        result = true;
                }
                else
                {
                    if (File.Exists(Path.Combine(item.InstallLocation, "CoreFoundation.dll")))
                        result = true;
                }
            }
            else if (step == iTunesCheckStep.AppleApplicationSupport64)
            {
                if (File.Exists(Path.Combine(item.InstallLocation, "CoreFoundation.dll")))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Classic-installer layout: an item matches when its InstallLocation contains a
        /// case-sensitive folder fragment and the step's marker file exists there.
        /// </summary>
        private bool CheckPCComponet(iTunesComponentInfo item, iTunesCheckStep step)
        {
            bool result = false;
            if (step == iTunesCheckStep.AppleSoftwareUpdate)
            {
                if (item.InstallLocation.Contains("Apple Software Update"))
                {
                    if (File.Exists(Path.Combine(item.InstallLocation, "SoftwareUpdate.exe")))
                        result = true;
                }
            }
            else if (step == iTunesCheckStep.AppleMobileDeviceSupport)
            {
                if (item.InstallLocation.Contains("Mobile Device Support"))
                {
                    if (File.Exists(Path.Combine(item.InstallLocation, "MobileDevice.dll")))
                        result = true;
                }
            }
            else if (step == iTunesCheckStep.AppleApplicationSupport32)
            {
                if (item.InstallLocation.Contains("Apple Application Support"))
                {
                    bool i32 = true;
                    if (OSUtils.IsPlatformX64())
                    {
                        // On 64-bit, only a location under the 32-bit common files folder counts
                        // as the 32-bit support install.
                        string  vfspath = Environment.GetEnvironmentVariable("CommonProgramFiles(x86)");
                        if (!item.InstallLocation.Contains(vfspath))
                        {
                            i32 = false;
                        }
                    }
                    if (i32 && File.Exists(Path.Combine(item.InstallLocation, "CoreFoundation.dll")))
                        result = true;
                }
            }
            else if (step == iTunesCheckStep.AppleApplicationSupport64)
            {
                if (item.InstallLocation.Contains("Apple Application Support"))
                {
                    bool outside64 = true;
                    if (OSUtils.IsPlatformX64())
                    {
                        // Only a location under the native 64-bit common files folder counts. For
                        // example, C:\Program Files (x86)\Common Files\Apple\... does not contain
                        // this fragment because of " (x86)", so it is rejected here. On a 32-bit
                        // OS outside64 stays true, and nothing matches.
                        if (item.InstallLocation.Contains(@"\Program Files\Common Files\"))
                        {
                            outside64 = false;
                        }
                    }
                    if (!outside64 && File.Exists(Path.Combine(item.InstallLocation, "CoreFoundation.dll")))
                        result = true;
                }
            }
            else if (step == iTunesCheckStep.Bonjour)
            {
                if (item.InstallLocation.Contains("Bonjour"))
                {
                    if (File.Exists(Path.Combine(item.InstallLocation, "mDNSResponder.exe")))
                        result = true;
                }
            }
            return result;
        }
      
        /// <summary>
        /// With no handler attached, the result is neither logged nor delivered.
        /// </summary>
        private void ReportStep(iTunesCheckStep step, string name, iTunesErrorCode e)
        {
            if (CheckHandle != null)
            {
                Loger.WriteLine(string.Format("Check name: {0}, Result is : {1}", name, e.ToString()), LogLevel.Debug);
                CheckHandle(step, name, e);
            }
        }

        /// <summary>
        /// The handler gets the previous step and the new one, then CurrentStep advances. For
        /// example, the first call of a new task passes (None, iTunes).
        /// </summary>
        private void SetNextStep(iTunesCheckStep step)
        {
            if (SetStep != null)
            {
                SetStep(CurrentStep, step);
            }
            CurrentStep = step;
        }


        /// <summary>
        /// 获取安装在当前用户下的iTunes
        /// </summary>
        /// <returns></returns>
        private string GetiTunesHKEY_CURRENT_USERPath()
        {
            string keypath = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\iTunes.exe";
            // Reads the default value of the per-user App Paths key. The result is null if the key
            // is missing or the value is not a string.
            return Microsoft.Win32.Registry.GetValue(keypath, "", string.Empty) as string;
        }

        /// <summary>
        /// 获取安装在本地机器上的iTunes
        /// </summary>
        /// <returns></returns>
        private string GetiTunesHKEY_LOCAL_MACHINE()
        {
            string keypath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\iTunes.exe";
            return Microsoft.Win32.Registry.GetValue(keypath, "", string.Empty) as string;
        }

        /// <summary>
        /// 判断userpath， localpath安装的iTunes是否不一至
        /// </summary>
        /// <returns></returns>
        private bool IsMixiTunes()
        {
            // Returns true only on Windows 8 when both App Paths entries are present and differ by
            // ordinal comparison. Matching paths, one entry, or none give false, and so do all
            // other OS versions.
            bool ret = true;
            if (OSUtils.OSVersion == FriendlyOSVersion.Win8)
            {
                string userpath = GetiTunesHKEY_CURRENT_USERPath();
                string localpath = GetiTunesHKEY_LOCAL_MACHINE();
                if ((string.IsNullOrEmpty(userpath) && string.IsNullOrEmpty(localpath))
                    || (string.IsNullOrEmpty(userpath) && !string.IsNullOrEmpty(localpath))
                    || (string.IsNullOrEmpty(localpath) && !string.IsNullOrEmpty(userpath))
                    || userpath.Equals(localpath))
                {
                    ret = false;
                }
            }
            else
            {
                ret = false;
            }
            return ret;
        }
    }
}
