// Stand-in for WUL.Zip (the outside zip library the backup archive uses): ZipEntry and
// CompressionMethod, over SharpZipLib's entry.
using System;

namespace WUL.Zip
{
    public enum CompressionMethod
    {
        Stored = 0,
        Deflated = 8
    }

    /// <summary>An entry of a ZipFile: a file or a directory ("name/").</summary>
    public class ZipEntry
    {
        private readonly ICSharpCode.SharpZipLib.Zip.ZipEntry entry;

        internal ZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry entry)
        {
            this.entry = entry;
        }

        public string Name
        {
            get { return entry.Name; }
        }

        public DateTime DateTime
        {
            get { return entry.DateTime; }
        }

        /// <summary>Uncompressed size in bytes.</summary>
        public long Size
        {
            get { return entry.Size; }
        }

        public bool IsFile
        {
            get { return entry.IsFile; }
        }
    }
}
