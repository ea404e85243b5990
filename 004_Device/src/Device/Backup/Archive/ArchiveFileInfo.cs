/*
 * Represents one file entry of a zip archive, or a host file, behind the same interface used for
 * archive folders. Entry-backed instances take name, size and date from a ZipEntry, or look the
 * entry up by name, and route reads, writes and deletes to the owning ArchiveInfo by FullName.
 * Writes and deletes stay pending until Close flushes that archive. Depth is the slash count of
 * the entry name, the same value ArchiveDirectoryInfo.GetFiles compares against.
 */
using System;
using System.IO;
using WUL.Zip;
namespace ZALRELIN.Device.Backup.Archive
{
    public class ArchiveFileInfo : IArchiveFileSystemInfo, IArchiveFileInfo
    {
        /// <summary>
        /// Null when built from a host FileInfo; Delete and Close check for that.
        /// </summary>
        private ArchiveInfo archive;
        private int depth;
        private FileInfo fileInfo;
        public ArchiveInfo Archive
        {
            get
            {
                return this.archive;
            }
        }

        /// <summary>
        /// Host-file constructor, which attaches no archive and sets depth to 0.
        /// </summary>
        internal ArchiveFileInfo(FileInfo fileInfo)
        {
            this.fileInfo = fileInfo;
            this.FullName = fileInfo.FullName;
            this.Name = fileInfo.Name;
            this.Extension = fileInfo.Extension.TrimStart(new char[] { '.' });
            this.CreationTime = fileInfo.CreationTime;
            this.Length = fileInfo.Length;
            this.depth = 0;
        }

        internal ArchiveFileInfo(ArchiveInfo archive, ZipEntry entry)
        {
            this.archive = archive;
            this.FullName = entry.Name;
            this.Name = UnixPath.GetFileName(this.FullName);
            this.Extension = UnixPath.GetExtension(this.FullName);
            this.CreationTime = entry.DateTime;
            this.Length = entry.Size;
            this.depth = this.GetDepth(this.FullName);
        }

        /// <summary>
        /// Builds a file for a name that may not exist yet, as GetFileInfo does; Length is the
        /// entry size when found and -1 otherwise, and CreationTime is taken from the archive.
        /// </summary>
        internal ArchiveFileInfo(ArchiveInfo archive, string fileName)
        {
            this.archive = archive;
            this.FullName = fileName;
            this.Name = UnixPath.GetFileName(fileName);
            this.Extension = UnixPath.GetExtension(fileName);
            this.CreationTime = archive.CreationTime;
            this.depth = GetDepth(this.FullName);
            var entry = archive.GetEntry(fileName);
            if (entry != null)
            {
                this.Length = entry.Size;
            }
            else
            {
                this.Length = -1;
            }
        }
        /// <summary>
        /// Counts '/' characters, for example "a/b.txt" gives 1, the depth of folder "a/".
        /// </summary>
        private int GetDepth(string path)
        {
            int depth = 0;
            foreach (char c in path)
            {
                if (c == '/')
                {
                    depth += 1;
                }
            }
            return depth;
        }

        public void Delete()
        {
            if (this.archive != null)
            {
                this.archive.Delete(this.FullName);
            }
        }

        /// <summary>
        /// Flushes the whole archive, committing every pending change in it, not only this entry's.
        /// </summary>
        public void Close()
        {
            if (this.archive != null)
            {
                this.archive.Flush();
            }
        }


        #region IArchiveFileInfo Members

        public Stream OpenRead()
        {
            return this.archive.OpenRead(this.FullName);
        }

        /// <summary>
        /// Returns a write stream for an entry with this name, added with Deflate compression as
        /// part of the archive's pending update.
        /// </summary>
        public Stream Create()
        {
            return this.archive.Create(this.FullName);
        }

        /// <summary>
        /// Adds the stream's content as an entry with this name, also with Deflate compression.
        /// </summary>
        public void Create(Stream stream)
        {
            this.archive.Create(stream, this.FullName);
        }

        public string DirectoryName
        {
            get
            {
                return UnixPath.GetDirectoryName(this.FullName);
            }
        }

        public IArchiveDirectoryInfo Directory
        {
            get
            {
                string dirPath = this.DirectoryName;
                if (dirPath == null)
                {
                    return null;
                }
                // An empty directory name means the file sits at the root, so no '/' is added and
                // the folder gets an empty prefix and depth 0; otherwise "a/b" becomes "a/b/".
                return new ArchiveDirectoryInfo(this.archive, dirPath.Length == 0 ? dirPath : dirPath + "/");
            }
        }
        #endregion

        #region IArchiveFileSystemInfo Members

        public virtual bool Exists
        {
            get
            {
                // Compares ordinal and case-insensitive against file entries only, so a directory
                // entry with the same name does not count.
                string path = this.FullName;
                foreach (ZipEntry entry in this.archive.GetEntries())
                {
                    if (entry.IsFile && string.Equals(entry.Name, path, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public string Name
        {
            get;
            private set;
        }

        public string FullName
        {
            get;
            private set;
        }

        public string Extension
        {
            get;
            private set;
        }

        public DateTime CreationTime
        {
            get;
            set;
        }

        public DateTime LastWriteTime
        {
            get;
            set;
        }

        public FileSystemType FileType
        {
            get
            {
                return FileSystemType.File;
            }
        }

        public long Length
        {
            get;
            private set;
        }
        public int Depth
        {
            get
            {
                return this.depth;
            }
        }
        #endregion
    }
}
