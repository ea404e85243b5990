// Stand-in for SevenZipSharp's SevenZipExtractor (not served by any registry here):
// hands the extraction on to SharpCompress, which reads 7z, zip, tar and the other formats it knows.
using System;
using SharpCompress.Archives;
using SharpCompress.Common;

namespace SevenZip
{
    public class SevenZipExtractor : IDisposable
    {
        private readonly IArchive archive;

        public SevenZipExtractor(string archiveFullName)
        {
            archive = ArchiveFactory.OpenArchive(archiveFullName, null);
        }

        public void ExtractArchive(string directory)
        {
            System.IO.Directory.CreateDirectory(directory);
            archive.WriteToDirectory(directory, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }
}
