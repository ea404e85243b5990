/*
 * Entry points for a host program. StartByPrc launches the rating executable beside the host's own
 * unless the user opted out or the status is None. ShowRatingForm shows the dialog in plan B
 * inside the calling process.
 */
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace DrFone.OnlineRating
{
    public static class StartRatingExeHelper
    {
        public static void StartByPrc()
        {
            Trace.WriteLine("<RatingRecord> start prc... ");
            if (RatingConfig.GetInstance().HasSelectNoShowAgain)
            {
                return;
            }
            if (RatingConfig.GetInstance().OperationStatus == (int)OperateResult.None)
            {
                return;
            }
            Trace.WriteLine("<RatingRecord> start prc ok... ");
            string path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "DrFoneOnlineRating.exe");
            // The ini key goes as the first argument, which Program.Main uses to open the same
            // file.
            Process.Start(path, RatingConfig.RatingIniFileKey)?.Dispose();
        }

        public static void ShowRatingForm(IWin32Window owner, bool isPurchased)
        {
            using (StarRatingGuideForm form = new StarRatingGuideForm(isPurchased))
            {
                form.ShowDialog(owner);
            }
        }      
    }
}
