/*
 * Adapts a file on the host file system to IArchiveFileInfo, so callers can read and write real
 * files through the same calls used for archive entries. Each member forwards to the wrapped
 * FileInfo except Create(Stream), which throws, and Depth, which is fixed at -1.
 */
using System;
using System.IO;
namespace ZALRELIN.Device.Backup.Archive
{
    public class ArchiveHostFileInfo : IArchiveFileInfo
    {
        private FileInfo fileInfo;

        public ArchiveHostFileInfo(FileInfo fileInfo)
        {
            this.fileInfo = fileInfo;
        }

        /// <summary>
        /// The file need not exist, since FileInfo only records the path.
        /// </summary>
        public ArchiveHostFileInfo(string fullName)
        {
            this.fileInfo = new FileInfo(fullName);
        }

        public long Length
        {
            get
            {
                return this.fileInfo.Length;
            }
        }

        public string DirectoryName
        {
            get
            {
                return this.fileInfo.DirectoryName;
            }
        }

        public IArchiveDirectoryInfo Directory
        {
            get
            {
                return new ArchiveHostDirectoryInfo(this.fileInfo.Directory);
            }
        }

        public Stream OpenRead()
        {
            return this.fileInfo.OpenRead();
        }

        /// <summary>
        /// FileInfo.Create creates or truncates the file and returns a writable stream that the
        /// caller must close.
        /// </summary>
        public Stream Create()
        {
            return this.fileInfo.Create();
        }

        public void Create(Stream stream)
        {
            // Host files cannot be filled from a stream here; callers write through the stream
            // returned by Create() instead.
            throw new NotSupportedException();
        }

        #region IArchiveFileSystemInfo Members

        public string Name
        {
            get
            {
                return this.fileInfo.Name;
            }
        }

        public string FullName
        {
            get
            {
                return this.fileInfo.FullName;
            }
        }

        public string Extension
        {
            get
            {
                return this.fileInfo.Extension;
            }
        }

        public DateTime CreationTime
        {
            get
            {
                return this.fileInfo.CreationTime;
            }
            set
            {
                this.fileInfo.CreationTime = value;
            }
        }

        public DateTime LastWriteTime
        {
            get
            {
                return this.fileInfo.LastWriteTime;
            }
            set
            {
                this.fileInfo.LastWriteTime = value;
            }
        }

        public FileSystemType FileType
        {
            get
            {
                return FileSystemType.File;
            }
        }

        public bool Exists
        {
            get
            {
                return this.fileInfo.Exists;
            }
        }

        public int Depth
        {
            get
            {
                // Fixed at -1 for host files, unlike the slash-count depth of archive entries.
                return -1;
            }
        }
        public void Delete()
        {
            this.fileInfo.Delete();
        }

        #endregion
    }
}
