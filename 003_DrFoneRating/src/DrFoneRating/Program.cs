/*
 * Runs the rating window as a single-instance process. It takes a mutex, takes the rating ini key
 * from the first argument, and stops early when the stored operation status is None. Otherwise it
 * reads the UI language, prepares customization and analytics, loads the skin and language
 * resources, and runs StarRatingGuideForm until it closes. InitCustomize must run before InitGA,
 * because InitGA reads CustomizeClient.PID and both use currentLan.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

namespace DrFone.OnlineRating
{
    static class Program
    {
        /// <summary>
        /// Language id read from the shared toolkit ini. It stays null when that file is missing,
        /// and is passed to customization, analytics and ML as it is.
        /// </summary>
        private static string currentLan;
        private const string googleTrackingID = "UA-XXXXXXXXX-X";
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // A true result from Enter ends the process before any setup; the Exit call at the end
            // of Main releases the mutex after the form closes.
            if (ZALRELIN.Common.AppMutex.Enter("Syromex_DrFone_OnlineRating"))
            {
                return;
            }

            if (args != null && args.Length > 0)
            {
                // Must be set before the first GetInstance call, because the key names the ini
                // file that call opens and is fixed once the instance exists.
                RatingConfig.RatingIniFileKey = args[0];
            }

            // This first GetInstance call also starts the background star-info download. A status
            // of 0 (None) is also what a missing or non-numeric value reads as, and it means there
            // is nothing to show.
            if (RatingConfig.GetInstance().OperationStatus == (int)OperateResult.None)
            {
                return;
            }
            InitCustomize();
            InitGA();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            WUL.Forms.SkinForm.DefaultTransition.AnimateType = WUL.Forms.WindowAnimateType.WA_ACTIVE_ALPHAHOR;
            WUL.Forms.SkinForm.DefaultTextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            WUL.Localization.ML.LoadDefaultLanguages("*.dat");
            WUL.Localization.ML.LoadLangResById(currentLan);
            WUL.Engine.SkinEngine.ChangeSkin("Default");
            Application.Run(new StarRatingGuideForm());
            ZALRELIN.Common.AppMutex.Exit();
        }

        private static void InitCustomize()
        {
            try
            {
                string localConfigFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Application.CompanyName + @"\Dr.Fone\DrFoneToolKit.ini");
                if (File.Exists(localConfigFile))
                {
                    currentLan = new WUL.Configuration.IniConfig(localConfigFile).ReadValue("System", "DefaultLanguage", "ENG");
                }
                string configName = "Customization.xml";
                string binPath = Path.GetDirectoryName(Application.ExecutablePath);
                string binCfg = Path.Combine(binPath, configName);
                // Two directory levels above the executable's folder. A Customization.xml found
                // there overwrites the copy beside the executable.
                string sourceCfg = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(binPath)), configName);
                if (File.Exists(sourceCfg))
                {
                    File.Copy(sourceCfg, binCfg, true);
                }
                Syromex.CBS.CustomizeClient.Init(binCfg, currentLan);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        private static void InitGA()
        {
            try
            {
                string dataDir = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "data");
                if (!Directory.Exists(dataDir))
                {
                    Directory.CreateDirectory(dataDir);
                }

                int pid;
                if (!int.TryParse(Syromex.CBS.CustomizeClient.PID, out pid))
                {
                    // Fallback product id used when CustomizeClient.PID is empty or not a number.
                    pid = 3360;
                }
                Syromex.DrFone.Common.GATracker.GATracker.Init(googleTrackingID, string.Empty, "unlock", Application.ProductVersion, currentLan, pid, dataDir, Application.CompanyName, true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }



    }
}
