/*
 * Describes a backup archive as a device info and owns the ArchiveInfo behind it, which it either
 * opens from a path and password or adopts ready-made. The archive's creation and modification
 * times stand in for the device's added and modified times, and Delete and Dispose act on the
 * archive.
 */
using System;
using System.IO;
using ZALRELIN.Device.Backup.Archive;

namespace ZALRELIN.Device.Backup
{
    using Archive;

    class BackupBaseInfo : DeviceBaseInfo, IBackupDeviceBaseInfo
    {
        string path;
        string password;
        ArchiveInfo archive;
        BackupRestoreMode mode;

        public BackupBaseInfo(string path, string password, BackupRestoreMode mode)
            : base(path, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, MobilePlatformID.Backup, string.Empty, string.Empty, false)
        {
            this.path = path;
            // Password must be set before InitArchive, which reads it from the field.
            this.password = password;
            this.mode = mode;
            InitArchive(path, mode);
        }

        public BackupBaseInfo(ArchiveInfo archiveInfo, BackupRestoreMode mode)
            : base(archiveInfo.FullName, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, MobilePlatformID.Backup, string.Empty, string.Empty, false)
        {
            this.path = archiveInfo.FullName;
            this.password = archiveInfo.Password;
            this.mode = mode;
            this.archive = archiveInfo;
        }

        void InitArchive(string path, BackupRestoreMode mode)
        {
            // Backup mode opens the archive read-write; any other mode opens it read-only.
            this.archive = new ArchiveInfo(path, mode == BackupRestoreMode.Backup ? FileAccess.ReadWrite : FileAccess.Read, this.password);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // The archive is disposed here whether this class opened it or it was handed to
                // the second constructor.
                archive.Dispose();
            }
        }

        public ArchiveInfo Archive
        {
            get { return archive; }
        }

        public string Path
        {
            get
            {
                return this.path;
            }
            set
            {
                // Setting the same path is a no-op; a new path disposes the old archive and
                // reopens with the stored mode and password.
                if (value != this.path)
                {
                    if (archive != null) archive.Dispose();
                    this.path = value;
                    InitArchive(value, mode);
                }
            }
        }


        public DateTime AddedTime
        {
            get { return this.archive.CreationTime; }
        }

        public DateTime ModifiedTime
        {
            get { return this.archive.ModifiedTime; }
        }

        public void Delete()
        {
            archive.Delete();
        }
    }
}
