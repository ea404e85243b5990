/*
 * Downloads the iTunes installer into a given folder under a given file name. OnWork first picks a
 * URL with GetDownloadUrl, which prefers the iTunesVersion.plist in the application folder and
 * otherwise uses a public download link for the current OS bitness. DowniTunes then runs the
 * transfer through DownloadServices as a child task. On failure it sets ErrorCode and ErrorText to
 * a RepairiTunesErrorCode value before returning false.
 */
using System;
using System.IO;
using ZALRELIN.Tasks.Download;
using ZALRELIN.Common;
using ZALRELIN.Device.Interop;
using ZALRELIN.Serialization;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.iTunesRepair
{
    /// <summary>
    /// 下载iTunes
    /// </summary>
    class iTunesDownloadTask : AsyncTask
    {
        private string iTunesPathDir;
        private string iTunesVersion;
        private string DownloadFileName;  //下载iTunes 的文件名

        public iTunesDownloadTask(string savedir,string downfilename,string itunesversion,SyncCompletedHandler completed, object userstate)
            :base(completed,userstate)
        {
                iTunesPathDir = savedir;
                iTunesVersion = itunesversion;
                DownloadFileName = downfilename;
                
        }

        public override void Cancel()
        {
            base.Cancel();
        }
        protected override bool OnWork(object userstate)
        {
            Loger.WriteLine( "Start download iTunes.......", LogLevel.Both);
            string itunesurl = GetDownloadUrl();
            // A weight of 1 gives the download this task's whole progress range.
            return DowniTunes( itunesurl, 1);
        }


        /// <summary>
        /// 下载iTunes
        /// </summary>
        /// <returns></returns>
        private bool DowniTunes(string itunesurl,double dweight)
        {
            if (string.IsNullOrEmpty(itunesurl))
            {
                ErrorCode = (int)RepairiTunesErrorCode.iTunesDownUrlError;
                ErrorText = "Down url is null";
                Loger.WriteLine(ErrorText , LogLevel.Info); 
                return false;
            }

            string fileSaveTo = Path.Combine(iTunesPathDir,
                            DownloadFileName);
            Loger.WriteLine( "Download iTunes, save path is: " + fileSaveTo, LogLevel.Both);

            bool ret = false;
            int nRepeat = 0;
            // Up to three attempts are made; for example, two failures followed by a success stop
            // after the third try. A cancelled download task ends the loop at once instead of
            // retrying.
            while (!ret && nRepeat < 3)
            {
                nRepeat++;
                Loger.WriteLine("Download itunes times is: " + nRepeat, LogLevel.Both);
                // The file is overwritten on each attempt, so a partial copy from an earlier try
                // is replaced.
                IDownloadFileTask itask = DownloadServices.Instance.Tasks.Add(
                      iTunesPathDir, DownloadFileName,
                      itunesurl, string.Empty,
                      DownloadFileExistBehavior.Overwrite, null);
                ret = base.ExecuteTask(itask, "Download", TaskStep.DownloadiTunes, DownloadFileName, dweight);
                if (itask.IsCancelled)
                {
                    break;
                }
            }

            // Success needs both a true task result and the file actually present at fileSaveTo.
            if (ret && File.Exists(fileSaveTo))
            {
                Loger.WriteLine("Download itunes success", LogLevel.Both);
                return true;
            }

            ErrorCode = (int)RepairiTunesErrorCode.DownloadedFailed;
            ErrorText = "Down repair packet failed";
            Loger.WriteLine(ErrorText,LogLevel.Info);
            return false;

        }
        private string GetDownloadUrl()
        {
            Loger.WriteLine("GetDownloadUrl iTunesVersion is: " + iTunesVersion, LogLevel.Both);
            string url = string.Empty;
            bool bX64 = OSUtils.IsPlatformX64();
            string filePath = Path.Combine(BaseConfig.AppPath, "iTunesVersion.plist");

            Loger.WriteLine("iTunes Download file path is: " + filePath, LogLevel.Both);
            // With no known installed version the plist is skipped entirely. That is how the
            // Newest repair kinds in iTunesRepairTask, which clear the version, end up on the
            // public link.
            if (!string.IsNullOrEmpty(iTunesVersion) && File.Exists(filePath))
            {
      
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    NSPropertyList plist = NSPropertyList.FromStream(fs);
                    NSDictionary dict = plist.ContentDict;
                    // Entries at or below this version are never chosen unless they match the
                    // installed version exactly.
                    Version maxVersion = new Version(12,9,1,4);
                    bool findEqualVersion = false;
                    bool findNewVersion = false;
                    foreach (string key in dict.Keys)
                    {
                        // Reset for each entry, so the URL is replaced only when this entry raises
                        // the maximum.
                        findNewVersion = false;
                        NSDictionary itunesDict = dict.TryGetDict(key, new NSDictionary());
                        string version = itunesDict.TryGetString("Version");
                        if (!string.IsNullOrEmpty(iTunesVersion) && version.Equals(iTunesVersion, StringComparison.OrdinalIgnoreCase))
                        {
                            findEqualVersion = true;
                        }
                        else
                        {
                            Version downVersion = new Version(version);
                            if (downVersion > maxVersion)
                            {
                                findNewVersion = true;
                                maxVersion = downVersion;
                            }
                        }

                        if (findEqualVersion || findNewVersion)
                        {
                            // The URL key follows the OS bitness, matching the installer file name
                            // chosen in iTunesRepairTask.
                            if (bX64)
                                url = itunesDict.TryGetString("64BitUrl");
                            else
                                url = itunesDict.TryGetString("32BitUrl");
                        }
                        if (findEqualVersion)
                        {
                            break;
                        }
                    }
                    fs.Close();
                }
            }

            // Reached when no version is known, the plist is missing, or no entry matched or beat
            // the baseline.
            if (string.IsNullOrEmpty(url))
            {
                 Loger.WriteLine("First get iTunes Download URL is null" + filePath, LogLevel.Both);
                 if (OSUtils.IsPlatformX64())
                     url = "https://www.apple.com/itunes/download/win64";
                 else
                     url = "https://www.apple.com/itunes/download/win32";
            }
             Loger.WriteLine("GetDownloadUrl url is: " + url, LogLevel.Both);

            return url;
        }

      
    }
}
