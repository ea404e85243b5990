using System;
using System.Diagnostics;

namespace ZALRELIN.Common
{
    internal static class FileUtils
    {
        /// <summary>
        /// Opens the URL in a browser: the default browser, or Internet Explorer when useDefaultBrowser is false.
        /// On Unix (Mono) the desktop's default browser is started with xdg-open, because Mono cannot start a URL itself.
        /// </summary>
        public static void OpenUrl(string url, bool useDefaultBrowser)
        {
            string quoted = "\"" + url.Replace("\"", "%22") + "\"";
            ProcessStartInfo info;
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                info = new ProcessStartInfo("xdg-open", quoted) { UseShellExecute = false };
            }
            else if (useDefaultBrowser)
            {
                info = new ProcessStartInfo(url) { UseShellExecute = true };
            }
            else
            {
                info = new ProcessStartInfo("iexplore.exe", quoted) { UseShellExecute = true };
            }
            using (Process.Start(info))
            {
            }
        }
    }
}
