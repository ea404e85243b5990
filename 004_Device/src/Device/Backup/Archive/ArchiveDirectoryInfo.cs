/*
 * Represents a folder inside a zip archive, or the archive root, and answers listing and lookup
 * queries by scanning the flat entry list that the owning ArchiveInfo returns from GetEntries.
 * Nesting comes only from '/' characters in entry names. A folder's depth is its slash count, and
 * its children are entries whose names start with this folder's archivePath and sit at the
 * matching depth. Lookups build new ArchiveDirectoryInfo or ArchiveFileInfo objects over the same
 * archive by prefixing archivePath, while Create, Delete and Exists forward to or query that
 * archive. ArchiveInfo derives from this class and acts as the root, with an empty archivePath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WUL.Zip;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Backup.Archive
{
    public class ArchiveDirectoryInfo : IArchiveFileSystemInfo, IArchiveDirectoryInfo
    {
        /// <summary>
        /// Archive that owns the entries; ArchiveInfo sets it to itself, and every child built here
        /// is given the same instance.
        /// </summary>
        protected ArchiveInfo archive;
        /// <summary>
        /// Entry-name prefix of this folder, ending in '/' when it comes from a directory entry or
        /// from GetDirectoryInfo, and empty for the root, where every entry name passes the
        /// StartsWith checks.
        /// </summary>
        protected string archivePath;
        private int depth;
        /// <summary>
        /// Last file info handed out by GetFileInfo and exposed through TempFile; each call
        /// replaces it.
        /// </summary>
        private ArchiveFileInfo tempFile;
        public ArchiveFileInfo TempFile
        {
            get
            {
                return this.tempFile;
            }
        }

        /// <summary>
        /// Builds the root from the archive's host file path: names and times come from the host
        /// file, while archivePath is empty and depth is 0 so that all entries lie under it.
        /// </summary>
        internal ArchiveDirectoryInfo(string archivePath)
        {
            this.FullName = archivePath;
            this.Name = UnixPath.GetFileName(archivePath);
            this.Extension = UnixPath.GetExtension(archivePath);
            this.CreationTime = File.GetCreationTime(archivePath);
            this.LastWriteTime = File.GetLastWriteTime(archivePath);
            this.depth = 0;
            this.archivePath = "";
        }

        /// <summary>
        /// Wraps a directory entry, whose name keeps its trailing '/' in archivePath but not in
        /// FullName, so depth also counts that final slash: "a/b/" gives 2. A null entry leaves
        /// every field except archive unset.
        /// </summary>
        internal ArchiveDirectoryInfo(ArchiveInfo archive, ZipEntry entry)
        {
            this.archive = archive;
            if (entry != null)
            {
                this.FullName = entry.Name.TrimEnd(new char[] { '/' });
                this.Name = UnixPath.GetFileName(this.FullName);
                this.Extension = UnixPath.GetExtensionWithoutDot(this.FullName);
                this.CreationTime = entry.DateTime;
                this.LastWriteTime = entry.DateTime;
                this.archivePath = entry.Name;
                this.depth = this.GetDepth(entry.Name);
            }
        }

        /// <summary>
        /// Works like the entry constructor for a path that callers pass with a trailing '/', as
        /// GetDirectoryInfo and Parent do; no times are set here.
        /// </summary>
        internal ArchiveDirectoryInfo(ArchiveInfo archive, string path)
        {
            this.archive = archive;
            if (path != null)
            {
                this.FullName = path.TrimEnd(new char[] { '/' });
                this.Name = UnixPath.GetFileName(this.FullName);
                this.Extension = UnixPath.GetExtensionWithoutDot(this.FullName);
                this.archivePath = path;
                this.depth = this.GetDepth(path);
            }
        }

        /// <summary>
        /// Counts '/' characters, for example "a/b/c.txt" gives 2.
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

        public IArchiveDirectoryInfo[] GetDirectories(SearchOption searchOption)
        {
            List<IArchiveDirectoryInfo> list = new List<IArchiveDirectoryInfo>();
            ZipEntry[] entries = this.archive.GetEntries();
            foreach (ZipEntry entry in entries)
            {
                if (!entry.IsFile)
                {
                    // Directory entry names end in '/', so one is subtracted to compare with this
                    // folder's depth: under the root (depth 0) "a/" gives 0 and is listed, and
                    // under "a/" (depth 1) "a/b/" gives 1 and is listed, while "a/b/c/" gives 2
                    // and is only reached with AllDirectories.
                    int d = this.GetDepth(entry.Name) - 1;
                    if (searchOption == SearchOption.TopDirectoryOnly)
                    {
                        // The case-insensitive, current-culture prefix check keeps folders at the
                        // same depth in other branches of the tree from matching.
                        if (d == this.depth && entry.Name.StartsWith(this.archivePath, StringComparison.CurrentCultureIgnoreCase))
                        {
                            list.Add(new ArchiveDirectoryInfo(this.archive, entry));
                        }
                    }
                    else if (d >= this.depth && entry.Name.StartsWith(this.archivePath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        list.Add(new ArchiveDirectoryInfo(this.archive, entry));
                    }
                }
            }

            return list.ToArray();
        }


        public IArchiveFileInfo[] GetFiles(SearchOption searchOption)
        {
            List<IArchiveFileInfo> list = new List<IArchiveFileInfo>();
            ZipEntry[] entries = this.archive.GetEntries();
            foreach (ZipEntry entry in entries)
            {
                if (entry.IsFile)
                {
                    // File names have no trailing slash, so the raw count already equals the
                    // folder depth for direct children: "a/x.txt" gives 1, matching folder "a/".
                    int d = this.GetDepth(entry.Name);
                    if (searchOption == SearchOption.TopDirectoryOnly)
                    {
                        if (d == this.depth && entry.Name.StartsWith(this.archivePath, StringComparison.CurrentCultureIgnoreCase))
                        {
                            list.Add(new ArchiveFileInfo(this.archive, entry));
                        }
                    }
                    else if (d >= this.depth && entry.Name.StartsWith(this.archivePath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        list.Add(new ArchiveFileInfo(this.archive, entry));
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// The name is appended to archivePath with no separator, which relies on archivePath being
        /// empty or ending in '/'.
        /// </summary>
        public IArchiveFileInfo GetFileInfo(string fileName)
        {
            ArchiveFileInfo temp = new ArchiveFileInfo(this.archive, this.archivePath + fileName);
            this.tempFile = temp;
            return temp;
        }

        public IArchiveDirectoryInfo GetDirectoryInfo(string directoryName)
        {
            // Appends '/' so the new folder's archivePath and depth take the same form as one
            // built from a directory entry.
            return new ArchiveDirectoryInfo(this.archive, this.archivePath + directoryName + "/");
        }

        public virtual void Delete()
        {
            // Calls the archive's Delete with the slash-terminated name, which opens an update
            // that is only written when the archive is flushed.
            this.archive.Delete(this.archivePath);
        }

        public virtual void Create()
        {
            // Passes the trimmed FullName, without the trailing '/'.
            this.archive.AddDirectory(this.FullName);
        }

        #region IArchiveDirectoryInfo Members

        public IArchiveDirectoryInfo Parent
        {
            get
            {
                string path = this.FullName;
                // An empty archivePath marks the root, whose parent is the host folder holding the
                // archive file.
                if (string.IsNullOrEmpty(this.archivePath))
                {
                    return new ArchiveHostDirectoryInfo(System.IO.Path.GetDirectoryName(path));
                }
                else
                {
                    if (path.Length > 3 && path.EndsWith("/"))
                    {
                        path = path.Substring(0, path.Length - 1);
                    }
                    string dirPath = UnixPath.GetDirectoryName(path);
                    // A null from UnixPath.GetDirectoryName means there is no parent, and null is
                    // returned.
                    if (dirPath == null)
                    {
                        return null;
                    }
                    return new ArchiveDirectoryInfo(this.archive, dirPath + "/");
                }
            }
        }

        #endregion

        #region IArchiveFileSystemInfo Members

        public virtual bool Exists
        {
            get
            {
                // Only an explicit directory entry counts, so a folder implied only by file names
                // such as "a/x.txt", with no "a/" entry, reports false.
                string path = this.FullName + "/";
                foreach (ZipEntry entry in this.archive.GetEntries())
                {
                    if (!entry.IsFile && string.Equals(entry.Name, path, StringComparison.CurrentCultureIgnoreCase))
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
                return FileSystemType.Directory;
            }
        }

        public int Depth
        {
            get
            {
                return this.depth;
            }
        }

        internal string ArchivePath
        {
            get
            {
                return this.archivePath;
            }
        }

        #endregion
    }
}
