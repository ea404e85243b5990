/*
 * Wraps Ws7ZipHelper as an AsyncTask that unpacks the downloaded iTunes installer into a target
 * folder, so iTunesRepairTask can run it as a weighted step.
 */
using ZALRELIN.Tasks.Download;
using ZALRELIN.Common;
using ZALRELIN.Device.Interop;

namespace ZALRELIN.Device.iTunesRepair
{   
    /// <summary>
    /// 解压iTunes
    /// </summary>
    class iTunesUn7ZipTask : AsyncTask
    {
        private string packetpath;
        private string decompresspath;
        private Ws7ZipHelper ws7zip;

        public iTunesUn7ZipTask(string itunespacket, string decompressdir, SyncCompletedHandler completed, object userstate)
            :base(completed,userstate)
        {
            packetpath = itunespacket;
            decompresspath = decompressdir;
            ws7zip = new Ws7ZipHelper();
        }

        /// <summary>
        /// Cancel only sets the helper's flag. The helper checks that flag before and after
        /// ExtractArchive, so an extraction already running completes and then reports false.
        /// </summary>
        public override void Cancel()
        {
            if (ws7zip != null)
                ws7zip.Cancel();
        }
        protected override bool OnWork(object userstate)
        {
            Loger.WriteLine("Start Decompress iTunes.......", LogLevel.Both);
            return DeCompress();
        }

        /// <summary>
        /// 解压iTunes
        /// </summary>
        /// <returns></returns>
        private bool DeCompress()
        {
             return ws7zip.DeCompress7Zip(packetpath, decompresspath);
        }
    }
}
