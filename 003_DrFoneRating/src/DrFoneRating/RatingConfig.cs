/*
 * Keeps the rating prompt's state in a per-key ini file under the roaming application data folder,
 * reached through one lazily created shared instance. The first GetInstance call builds the path
 * from RatingIniFileKey, prepares an existing file and starts the star-info download.
 * OperationStatus and the two flags read and write the file on every access, so their values carry
 * across processes.
 */
using System;
using WUL.Configuration;
using System.Windows.Forms;
using System.IO;

namespace DrFone.OnlineRating
{
    public enum OperateResult
    {
        /// <summary>
        /// Stored as an integer under OperationStatus. A missing or non-numeric value reads as this
        /// member.
        /// </summary>
        None = 0,
        Success = 1,
        Failed = 2,
    }

    public class RatingConfig : IniConfig
    {
        private static RatingConfig instance;
        private const string OnlineRatingSec = "OnlineRating";
        private const string HasRatedKey = "HasRated";
        private const string HasSelectNoShowAgainKey = "HasSelectNoShowAgain";
        private const string OperationStatusKey = "OperationStatus";
        internal static string RatingIniFileKey;
        private OperateResult result;

        /// <summary>
        /// Sets the key and resets the stored status to None. The new key only names the file if no
        /// instance exists yet; an existing instance keeps its original file.
        /// </summary>
        public static void Init(string product)
        {
            if (string.IsNullOrEmpty(product))
            {
                System.Diagnostics.Trace.WriteLine("product is empty, return;");
                return;
            }
            RatingIniFileKey = product;
            GetInstance().Result = OperateResult.None;
        }

        private RatingConfig(string iniPath) : base(iniPath) { } 

        public static RatingConfig GetInstance()
        {
            if (instance == null)
            {
                string dir = Path.Combine(Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), Application.CompanyName), "Dr.Fone"), "Rating");
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                System.Diagnostics.Trace.WriteLine(dir);
                if (string.IsNullOrEmpty(RatingIniFileKey)) {
                    RatingIniFileKey = "Default";
                }
                // Example: with key Default the file is
                // <AppData>\<CompanyName>\Dr.Fone\Rating\drfone_Default_Rating.ini.
                string name = string.Format("drfone_{0}_Rating.ini", RatingIniFileKey);
                string iniPath = Path.Combine(dir, name);
                // An existing file is made writable and converted to Unicode. Any failure here is
                // ignored and the file is used as it is.
                if (File.Exists(iniPath))
                {
                    try
                    {
                        File.SetAttributes(iniPath, FileAttributes.Normal);
                        IniConfig.ConvertToUnicode(iniPath);
                    }
                    catch
                    {
                    }
                }
                instance = new RatingConfig(iniPath);
                // Runs only when the instance is created, so the download is tied to the first
                // GetInstance call in a process.
                RatingSwitchHelper.Instance.Start();
            }
            return instance;
        }

        /// <summary>
        /// The setter writes the integer through OperationStatus. The getter returns only the
        /// in-memory value, which starts as None whatever the file holds.
        /// </summary>
        public OperateResult Result
        {
            get { return result; }
            set
            {
                result = value;
                OperationStatus = (int)result;
            }
        }

        internal int OperationStatus
        {
            get
            {
                int status;
                return int.TryParse(instance.ReadValue(OnlineRatingSec, OperationStatusKey, "0"), out status) ? status : 0;
            }
            set
            {
                instance.WriteValue(OnlineRatingSec, OperationStatusKey, value.ToString());
            }
        }
        internal bool HasRated
        {
            get
            {
                return instance.ReadBool(OnlineRatingSec, HasRatedKey, false);
            }
            set
            {
                instance.WriteBool(OnlineRatingSec, HasRatedKey, value);
            }
        }
        internal bool HasSelectNoShowAgain
        {
            get
            {
                return instance.ReadBool(OnlineRatingSec, HasSelectNoShowAgainKey, false);
            }
            set
            {
                instance.WriteBool(OnlineRatingSec, HasSelectNoShowAgainKey, value);
            }
        }
    }
}
