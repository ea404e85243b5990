/*
 * Opens a zip archive stored in one or more segment files on the host, and serves as the root
 * folder of its own entry tree, so the base class's listing code runs against it. Initial opens
 * the ZipFile lazily on the first entry operation and keeps it until Flush, which commits any
 * pending update, closes it and clears the field so the next operation reopens the file. Reads
 * call Initial(false), while writes and deletes call Initial(true), which starts an update that
 * stays pending until Flush or Dispose. Exists, Delete and ModifiedTime work on the archive file
 * on the host rather than on entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WUL.Zip;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Backup.Archive
{
    public class ArchiveInfo : ArchiveDirectoryInfo, IDisposable
    {
        /// <summary>
        /// Compression level given to ZipFile.CompressLevel on every Initial call when the
        /// constructor gets no other level.
        /// </summary>
        private const int DefaultCompressLevel = 5;
        /// <summary>
        /// Segment size used when none is given, passed unchanged to SegmentedFileStream.
        /// </summary>
        private const long DefaultSegmentSize = -1;
        private FileAccess access;
        private string password;
        private int compresslevel;
        private ZipFile zipFile;
        private long segmentSize;

        public ArchiveInfo(string path, FileAccess access)
            : this(path, access, string.Empty, DefaultCompressLevel, DefaultSegmentSize)
        {
        }

        public ArchiveInfo(string path, FileAccess access, string password)
            : this(path, access, password, DefaultCompressLevel, DefaultSegmentSize)
        {
        }

        public ArchiveInfo(string path, FileAccess access, string password, int compresslevel)
            : this(path, access, password, compresslevel, DefaultSegmentSize)
        {
        }

        public ArchiveInfo(string path, FileAccess access, string password, int compresslevel, long segmentSize) :
            base(path)
        {
            // The root points at itself, so inherited members such as GetDirectories, GetFileInfo
            // and Exists reach this archive.
            this.archive = this;
            this.access = access;
            this.password = password;
            this.compresslevel = compresslevel;
            this.segmentSize = segmentSize;
        }

        /// <summary>
        /// Lock taken by Flush and exposed through SyncRoot.
        /// </summary>
        private object syncObject = new object();

        /// <summary>
        /// The finalizer passes false, which skips Flush, so pending changes are only committed by
        /// Dispose() or an explicit Flush.
        /// </summary>
        ~ArchiveInfo()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Flush();
            }
        }

        /// <summary>
        /// For the root, Create opens the archive file, creating it when access includes Write, and
        /// begins an update instead of adding a directory entry.
        /// </summary>
        public override void Create()
        {
            Initial(true);
        }

        /// <summary>
        /// Flushes first so the open ZipFile is closed, then deletes every segment file that
        /// SegmentedFileStream.GetSegmentFiles returns for this path.
        /// </summary>
        public override void Delete()
        {
            Flush();
            FileInfo[] files = SegmentedFileStream.GetSegmentFiles(new FileInfo(FullName));
            foreach (FileInfo file in files)
            {
                file.Delete();
            }
        }

        public void Flush()
        {
            // Reads the field once, so the check and the close work on the same instance.
            ZipFile file = this.zipFile;
            if (file != null)
            {
                // TryEnter does not wait: if another thread holds SyncRoot, this call returns
                // without committing or closing anything.
                if (System.Threading.Monitor.TryEnter(this.SyncRoot))
                {
                    try
                    {
                        // Cleared before committing, so later calls reopen the archive even if
                        // CommitUpdate throws.
                        this.zipFile = null;
                        if (file.IsUpdating)
                        {
                            file.CommitUpdate();
                        }
                        file.Close();
                    }
                    catch (Exception e)
                    {
                        // On failure the error is logged, the ZipFile closed and the exception
                        // rethrown to the caller.
                        ZALRELIN.Common.Loger.Write("Close ArchiveInfo Error: ", e);
                        file.Close();
                        throw;
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(this.SyncRoot);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the archive once and reuses it afterwards; forWrite only adds BeginUpdate when no
        /// update is already running.
        /// </summary>
        private void Initial(bool forWrite)
        {
            if (this.zipFile == null)
            {
                FileShare share = FileShare.Read;
                FileMode mode = FileMode.OpenOrCreate;
                // Without write access the file is opened with FileMode.Open and other writers are
                // allowed; with write access it is opened or created and other handles may only
                // read.
                if ((access & FileAccess.Write) != FileAccess.Write)
                {
                    share = FileShare.ReadWrite;
                    mode = FileMode.Open;
                }
                Stream baseStream = new SegmentedFileStream(FullName, mode, this.access, share, this.segmentSize);
                try
                {
                    this.zipFile = new ZipFile(baseStream);
                }
                catch (Exception e)
                {
                    // The stream is closed before rethrowing, so a failed open does not leave the
                    // segment files held open.
                    Loger.Write("Create ZipFile Error: " + e.ToString(), e);
                    baseStream.Close();
                    baseStream.Dispose();
                    throw;
                }
                // Password is set only when the ZipFile is opened, while the compression level
                // below is applied again on every call.
                this.zipFile.Password = password;
            }
            this.zipFile.CompressLevel = compresslevel;
            if (forWrite && !this.zipFile.IsUpdating)
            {
                this.zipFile.BeginUpdate();
            }
        }

        /// <summary>
        /// Returns an array copied from the current entries; every listing and Exists check in the
        /// folder and file classes calls this and scans the result in full.
        /// </summary>
        internal ZipEntry[] GetEntries()
        {
            Initial(false);
            List<ZipEntry> list = new List<ZipEntry>();
            if (this.zipFile != null)
            {
                foreach (ZipEntry entry in this.zipFile)
                {
                    list.Add(entry);
                }
            }
            return list.ToArray();
        }

        internal ZipEntry GetEntry(string entryName)
        {
            Initial(false);
            if (this.zipFile == null)
            {
                return null;
            }
            return this.zipFile.GetEntry(entryName);
        }

        public void Delete(string entryName)
        {
            Initial(true);
            this.zipFile.Delete(entryName);
        }

        public Stream OpenRead(string entryName)
        {
            // Checks the host file first, so a missing archive is reported with the archive's own
            // path.
            if (!Exists)
            {
                throw new MobileFileNotFoundException(FullName);
            }
            Initial(false);
            // A negative index means no entry matched, and the exception then names the archive
            // path joined with the entry name.
            int index = zipFile.FindEntry(entryName, true);
            if (index >= 0)
            {
                return this.zipFile.GetInputStream(index);
            }
            throw new MobileFileNotFoundException(UnixPath.Combine(FullName, entryName));
        }

        public Stream Create(string entryName)
        {
            Initial(true);
            // Returns a stream for the new entry's content, compressed with Deflate.
            return this.zipFile.AddStream(entryName, CompressionMethod.Deflated);
        }

        public Stream Create(string entryName, DateTime dateTime)
        {
            Initial(true);
            Stream stream;
            // Same as the overload above, but the entry gets the given date.
            this.zipFile.AddStream(entryName, CompressionMethod.Deflated, dateTime, out stream);
            return stream;
        }

        public void Create(Stream sourceStream, string entryName)
        {
            Initial(true);
            this.zipFile.Add(sourceStream, entryName, CompressionMethod.Deflated);
        }

        internal void AddDirectory(string entryName)
        {
            Initial(true);
            this.zipFile.AddDirectory(entryName);
        }

        public IArchiveDirectoryInfo[] GetDirectories(string path, SearchOption searchOption)
        {
            // The path is relative to the root; GetDirectoryInfo appends '/', and the result is
            // empty when no explicit directory entry with that name exists.
            IArchiveDirectoryInfo dirinfo = GetDirectoryInfo(path);
            if (dirinfo.Exists)
            {
                return dirinfo.GetDirectories(searchOption);
            }
            else
            {
                return new ArchiveDirectoryInfo[0];
            }
        }

        public IArchiveFileInfo[] GetFiles(string path, SearchOption searchOption)
        {
            IArchiveDirectoryInfo dirinfo = GetDirectoryInfo(path);
            if (dirinfo.Exists)
            {
                return dirinfo.GetFiles(searchOption);
            }
            else
            {
                return new ArchiveFileInfo[0];
            }
        }

        public string Password
        {
            get
            {
                return this.password;
            }
        }

        public override bool Exists
        {
            get
            {
                // Tests the archive file on the host, not a directory entry, in place of the base
                // check.
                return !string.IsNullOrEmpty(this.FullName) && System.IO.File.Exists(FullName);
            }
        }

        public bool IsUpdating
        {
            get
            {
                // False while the archive is closed, including right after Flush.
                return this.zipFile != null && this.zipFile.IsUpdating;
            }
        }

        public object SyncRoot
        {
            get
            {
                return this.syncObject;
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                return File.GetLastWriteTime(FullName);
            }
        }
    }
}
