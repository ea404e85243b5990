/*
 * Adapts a folder on the host file system to IArchiveDirectoryInfo, so code that walks archive
 * folders can walk real folders the same way. Each member forwards to the wrapped DirectoryInfo,
 * and listings wrap their results in ArchiveHostDirectoryInfo and ArchiveHostFileInfo.
 * ArchiveDirectoryInfo.Parent returns one of these for the folder that holds an archive file.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Device.Backup.Archive
{
    public class ArchiveHostDirectoryInfo : IArchiveDirectoryInfo
    {
        /// <summary>
        /// Wrapped folder, which need not exist, since Exists and Create forward to it.
        /// </summary>
        private DirectoryInfo dirInfo;

        public ArchiveHostDirectoryInfo(DirectoryInfo dirInfo)
        {
            this.dirInfo = dirInfo;
        }

        public ArchiveHostDirectoryInfo(string dirFullName)
        {
            this.dirInfo = new DirectoryInfo(dirFullName);
        }


        public IArchiveDirectoryInfo[] GetDirectories(SearchOption searchOption)
        {
            List<IArchiveDirectoryInfo> list = new List<IArchiveDirectoryInfo>();
            // The "*" pattern matches every name, and AllDirectories walks the whole subtree.
            DirectoryInfo[] dirInfos = this.dirInfo.GetDirectories("*", searchOption);
            foreach (DirectoryInfo dirInfo in dirInfos)
            {
                list.Add(new ArchiveHostDirectoryInfo(dirInfo));
            }
            return list.ToArray();
        }

        public IArchiveFileInfo[] GetFiles(SearchOption searchOption)
        {
            List<IArchiveFileInfo> list = new List<IArchiveFileInfo>();
            FileInfo[] fileInfos = this.dirInfo.GetFiles("*", searchOption);
            foreach (FileInfo fileInfo in fileInfos)
            {
                list.Add(new ArchiveHostFileInfo(fileInfo));
            }
            return list.ToArray();
        }

        public IArchiveDirectoryInfo GetDirectoryInfo(string directoryName)
        {
            // Path.Combine joins with the host separator, and a rooted directoryName replaces the
            // base path.
            return new ArchiveHostDirectoryInfo(System.IO.Path.Combine(this.dirInfo.FullName, directoryName));
        }

        public IArchiveFileInfo GetFileInfo(string fileName)
        {
            return new ArchiveHostFileInfo(System.IO.Path.Combine(this.dirInfo.FullName, fileName));
        }

        public void Create()
        {
            // DirectoryInfo.Create also creates missing parent folders and does nothing if the
            // folder already exists.
            this.dirInfo.Create();
        }

        #region IArchiveFileSystemInfo Members

        public string Name
        {
            get
            {
                return this.dirInfo.Name;
            }
        }

        public string FullName
        {
            get
            {
                return this.dirInfo.FullName;
            }
        }

        public string Extension
        {
            get
            {
                return this.dirInfo.Extension;
            }
        }

        public DateTime CreationTime
        {
            get
            {
                return this.dirInfo.CreationTime;
            }
            set
            {
                this.dirInfo.CreationTime = value;
            }
        }

        public DateTime LastWriteTime
        {
            get
            {
                return this.dirInfo.LastWriteTime;
            }
            set
            {
                this.dirInfo.LastWriteTime = value;
            }
        }

        public FileSystemType FileType
        {
            get
            {
                return FileSystemType.Directory;
            }
        }

        public bool Exists
        {
            get
            {
                return this.dirInfo.Exists;
            }
        }

        public int Depth
        {
            get
            {
                // Host folders have no depth inside an archive, so this is fixed at 0.
                return 0;
            }
        }

        public void Delete()
        {
            // DirectoryInfo.Delete without arguments only removes an empty folder and throws if it
            // is not empty.
            this.dirInfo.Delete();
        }

        #endregion

        #region IArchiveDirectoryInfo Members

        public IArchiveDirectoryInfo Parent
        {
            get
            {
                return new ArchiveHostDirectoryInfo(this.dirInfo.Parent);
            }
        }

        #endregion
    }
}
