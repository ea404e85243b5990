/*
 * Declares archive folder and file views that report whether they exist, with directory listing by
 * SearchOption. Also declares enums for backup-or-restore direction and entry kind; two of the
 * interfaces declare no members.
 */
using System;
using System.IO;

namespace ZALRELIN.Device.Backup.Archive
{
    public interface IBackupDeviceBaseInfo
    {
    }

    public interface IArchiveFileSystemInfo
    {
    }

    public interface IArchiveDirectoryInfo
    {
        bool Exists { get; }
        void Create();
        IArchiveDirectoryInfo[] GetDirectories(SearchOption searchOption);
        IArchiveFileInfo[] GetFiles(SearchOption searchOption);
    }

    public interface IArchiveFileInfo
    {
        bool Exists { get; }
    }

    public enum BackupRestoreMode
    {
        Backup,
        Restore
    }

    public enum FileSystemType
    {
        File,
        Directory
    }
}
