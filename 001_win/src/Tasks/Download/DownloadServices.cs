/*
 * Builds file downloads as tasks. Tasks.Add returns an unstarted task. Running it streams the URL
 * into a ".part" file beside the target and reports progress as bytes arrive. A cancel or an MD5
 * mismatch deletes the partial file; otherwise it is moved onto the target name. HTTP failures set
 * ErrorCode to the response status, or -1 when no response came.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Tasks.Download
{
    public enum DownloadFileExistBehavior
    {
        Overwrite
    }

    public interface IDownloadFileTask : IAsyncTask
    {
    }

    /// <summary>Downloads over HTTP(S) into the folder and file named.</summary>
    public class DownloadServices
    {
        public static readonly DownloadServices Instance = new DownloadServices();

        public readonly DownloadTasks Tasks = new DownloadTasks();

        public class DownloadTasks
        {
            /// <summary>A download of url into dir/file, not started; md5 (hex) is checked when given.</summary>
            public IDownloadFileTask Add(string dir, string file, string url, string md5, DownloadFileExistBehavior behavior, object userState)
            {
                return new DownloadFileTask(dir, file, url, md5, behavior, userState);
            }
        }

        private class DownloadFileTask : AsyncTask, IDownloadFileTask
        {
            /// <summary>
            /// Used both for waiting on the response and for each read of the body stream.
            /// </summary>
            private const int TimeoutMs = 30000;
            private readonly string dir, file, url, md5;
            private readonly DownloadFileExistBehavior behavior;

            /// <summary>
            /// No completed handler goes to the base, so callers read the outcome through WaitDone,
            /// ErrorCode and ErrorText.
            /// </summary>
            public DownloadFileTask(string dir, string file, string url, string md5, DownloadFileExistBehavior behavior, object userState)
                : base(null, userState)
            {
                this.dir = dir;
                this.file = file;
                this.url = url;
                this.md5 = md5;
                this.behavior = behavior;
            }

            protected override bool OnWork(object userstate)
            {
                Directory.CreateDirectory(dir);
                string target = Path.Combine(dir, file);
                // Writing to a sibling .part file keeps a half-finished download from ever
                // carrying the target's name.
                string part = target + ".part";
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Timeout = TimeoutMs;
                    request.ReadWriteTimeout = TimeoutMs;
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    using (Stream input = response.GetResponseStream())
                    using (FileStream output = new FileStream(part, FileMode.Create, FileAccess.Write))
                    {
                        // ContentLength is -1 when the server sends no length. No progress is then
                        // reported here, and the base sets 100 only on success.
                        long total = response.ContentLength, read = 0;
                        byte[] buffer = new byte[81920];
                        int n;
                        // CanContinue is tested between reads, so a Cancel stops the copy after
                        // the current buffer and is caught by the IsCancelled check below.
                        while (CanContinue && (n = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, n);
                            read += n;
                            // Example: 40960 of 163840 bytes gives 40960*100/163840 = 25;
                            // multiplying first, in long, keeps the division from rounding to
                            // zero.
                            if (total > 0)
                                OnProgress((int)(read * 100 / total));
                        }
                    }
                }
                catch (WebException ex)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    // A WebException with no HTTP response, such as a timeout or a refused
                    // connection, has no status to report.
                    ErrorCode = response != null ? (int)response.StatusCode : -1;
                    ErrorText = ex.Message;
                    Loger.WriteLine("Download " + url + " failed: ", ex);
                    File.Delete(part);
                    return false;
                }
                // Md5Of yields upper-case hex, hence the case-insensitive compare; a null or empty
                // md5 skips the check.
                if (IsCancelled || (!string.IsNullOrEmpty(md5) && !string.Equals(Md5Of(part), md5, StringComparison.OrdinalIgnoreCase)))
                {
                    ErrorText = IsCancelled ? "Cancelled" : "MD5 mismatch";
                    File.Delete(part);
                    return false;
                }
                if (File.Exists(target) && behavior == DownloadFileExistBehavior.Overwrite)
                    File.Delete(target);
                File.Move(part, target);
                return true;
            }

            /// <summary>
            /// Upper-case hex of the file's MD5: BitConverter's dashed form with the dashes
            /// removed.
            /// </summary>
            private static string Md5Of(string path)
            {
                using (MD5 hash = MD5.Create())
                using (FileStream fs = File.OpenRead(path))
                    return BitConverter.ToString(hash.ComputeHash(fs)).Replace("-", "");
            }
        }
    }
}
