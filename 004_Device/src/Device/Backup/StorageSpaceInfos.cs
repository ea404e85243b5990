/*
 * Reports storage space for a backup by measuring the local drive that holds the backup archive.
 * Three StorageSpaceInfo objects, for phone memory, card and external card, are created once, and
 * each load gives all of them the same total, free and used figures. FindBackupDrive picks the
 * drive by walking up from the archive's folder to a drive root. StorageSpaceInfo itself is a
 * plain holder whose figures are set from outside and which always reports itself mounted and
 * writable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class StorageSpaceInfos : ReadSync, IStorageSpaceInfos
    {
        public event EventHandler MountedChanged;

        public StorageSpaceInfos(BackupDevice device)
        {
            this.device = device;
            // The second argument becomes the RootPath and, through UnixPath.GetFileName, the
            // Name; Util.GetStoreMedium matches paths against these root strings.
            this.memory = new StorageSpaceInfo(StoreMedium.Memory, "Phone");
            this.card = new StorageSpaceInfo(StoreMedium.Card, "Card");
            this.externalCard =
                new StorageSpaceInfo(StoreMedium.ExternalCard, "ExternalCard");
        }

        private void OnMountedChanged()
        {
            EventHandler handler = this.MountedChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal void Reset()
        {
            this.syncState = SyncState.None;
            // Unlike the constructor, Reset leaves the three space records with their last
            // figures; only the state and the version change.
            this.syncVersion++;
        }

        #region Load and Save members

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            bool retval = false;

            // The archive path is treated as a file, so the drive search starts at its containing
            // directory.
            FileInfo archiveFile = new FileInfo(device.Archive.FullName);
            DriveInfo driveInfo = FindBackupDrive(archiveFile.Directory);
            if (driveInfo.IsReady)
            {
                this.card.Available = driveInfo.AvailableFreeSpace;
                this.card.Total = driveInfo.TotalSize;
                // Used is derived rather than read: a 500 GB drive with 120 GB free gives Used =
                // 380 GB. All three media get identical figures because they share this one drive.
                this.card.Used = (driveInfo.TotalSize - driveInfo.AvailableFreeSpace);

                this.memory.Available = driveInfo.AvailableFreeSpace;
                this.memory.Total = driveInfo.TotalSize;
                this.memory.Used = (driveInfo.TotalSize - driveInfo.AvailableFreeSpace);

                this.externalCard.Available = driveInfo.AvailableFreeSpace;
                this.externalCard.Total = driveInfo.TotalSize;
                this.externalCard.Used = (driveInfo.TotalSize - driveInfo.AvailableFreeSpace);
                retval = true;
            }

            // A drive that is not ready leaves every figure unchanged and the load reports
            // failure.
            return retval;
        }

        private static DriveInfo FindBackupDrive(DirectoryInfo dirInfo)
        {
            DriveInfo result = null;
            Dictionary<string, DriveInfo> allDrives = new Dictionary<string, DriveInfo>();
            DirectoryInfo backupDir = dirInfo;

            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                // Indexed by drive name, which is the drive's root path; when two drives report
                // the same name, the later one wins.
                allDrives[drive.Name] = drive;
            }

            for (; backupDir != null; backupDir = backupDir.Parent)
            {
                // Ancestors are visited deepest first, so a mount point nested inside another
                // drive wins over the outer root.
                if (allDrives.TryGetValue(backupDir.FullName, out result))
                {
                    break;
                }
            } 

            if (result == null)
            {
                // Without a matching drive, the root of the starting folder is used.
                result = new DriveInfo(dirInfo.Root.Name);
            }

            // When the runtime reports an OS major version of 19 or higher, the search result is
            // discarded and a fixed volume path is used instead.
            if (System.Environment.OSVersion.Version.Major >= 19)
            {
                result = new DriveInfo("/System/Volumes/Data");;
            }

            return result;
        }

        private static bool IsMac1015System()
        {
            bool result = false;
            Process process = new Process();
            process.EnableRaisingEvents = false;
            process.StartInfo.FileName = "sw_vers";
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;
            process.Start();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();
            if (!string.IsNullOrEmpty(output))
            {
                string[] lines = output.Split('\n');
                foreach(string line in lines)
                {
                    string[] info = line.Split('\t');
                    if(info.Length == 2 && string.Compare("ProductVersion:", info[0]) == 0)
                    {
                        Version version = new Version(info[1]);
                        if (version.Major < 10 || (version.Major == 10 && version.Minor < 15))
                        {
                            break;
                        }
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        #endregion

        #region IStorageSpaceInfos Members

        public IStorageSpaceInfo Memory
        {
            get { return this.memory; }
        }

        public IStorageSpaceInfo Card
        {
            get { return this.card; }
        }

        public IStorageSpaceInfo ExternalCard
        {
            get { return this.externalCard; }
        }
        #endregion

        private BackupDevice device;
        private StorageSpaceInfo memory;
        private StorageSpaceInfo card;
        private StorageSpaceInfo externalCard;
    }

    public class StorageSpaceInfo : IStorageSpaceInfo
    {
        public StorageSpaceInfo(StoreMedium storeMedium, string rootPath)
        {
            this.name = UnixPath.GetFileName(rootPath);
            this.storeMedium = storeMedium;
            this.rootPath = rootPath;
            // Every instance starts Mounted, and nothing here changes the mount state.
            this.mountState = StorageMountState.Mounted;
        }

        #region IStorageSpaceInfo Members

        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Total, Available and Used are independent setters; keeping Used equal to Total minus
        /// Available is up to the caller, as OnLoad does.
        /// </summary>
        public long Total
        {
            get { return this.total; }
            set { this.total = value; }
        }

        public long Available
        {
            get { return this.available; }
            set { this.available = value;}
        }

        public long Used
        {
            get { return this.used; }
            set { this.used = value; }
        }

        public StoreMedium StoreMedium
        {
            get { return this.storeMedium; }
        }

        public string RootPath
        {
            get { return this.rootPath; }
            set { this.rootPath = value; }
        }

        public StorageMountState MountState
        {
            get { return this.mountState; }
        }

        public bool CanWrite
        {
            get { return true; }
        }
        #endregion

        private string name;
        private long total;
        private long available;
        private long used;
        private StoreMedium storeMedium;
        private string rootPath = String.Empty;
        private StorageMountState mountState;
    }
}
