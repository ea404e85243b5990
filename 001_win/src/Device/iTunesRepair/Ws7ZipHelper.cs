/*
 * Extracts a 7-Zip archive into a folder with SevenZipExtractor. It returns true only when the
 * file existed, extraction did not throw and Cancel was not called while it ran.
 */
using System;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device.iTunesRepair
{
    class Ws7ZipHelper 
    {
        private bool bCancel;

        public Ws7ZipHelper()
        {
        }

        public void Cancel()
        {
            bCancel = true;
        }

        public bool DeCompress7Zip(string filename, string decompressdir)
        {
            try
            {
                // The flag is cleared at the start of every call, so a Cancel issued before the
                // call has no effect. One issued during ExtractArchive makes the result false.
                bCancel = false;
                if (File.Exists(filename) && !bCancel)
                {
                    using (SevenZip.SevenZipExtractor zipex = new SevenZip.SevenZipExtractor(filename))
                    {
                        if(!bCancel)
                            zipex.ExtractArchive(decompressdir);
                    }
                    return !bCancel;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from an unreadable archive, is logged and turned
                // into false.
                Loger.WriteLine("DeCompress7Zip failed: ", ex);
            }
            return false;
        }
    }
}
