/*
 * Connects a virtual device to a backup archive on disk, in either backup or restore mode, rather
 * than to a physical phone. The mode chosen at construction sets the connection mode passed to the
 * base class and the path DoConnect takes. In backup mode the archive's folder is created and the
 * archive must not exist yet, while restore mode runs the device-info load task. Readiness and the
 * prepare check both depend on IsValidatedPath, meaning an existing archive. Disconnecting closes
 * the archive's temporary file and flushes the archive before raising the disconnected event.
 */
using System;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.Connection;

namespace ZALRELIN.Device.Backup
{
    partial class Connection : VirtualDeviceConnection
    {
        private BackupRestoreMode mode;
        private BackupDevice device;

        public Connection(BackupDevice device,String path, String password, BackupRestoreMode mode)
            : base(new BackupBaseInfo(path, password, mode), ConnectionModeFromBackupRestore(mode))
        {
            this.device = device;
            this.mode = mode;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public Connection(BackupDevice device, ArchiveInfo archiveInfo, BackupRestoreMode mode)
            : base(new BackupBaseInfo(archiveInfo, mode), ConnectionModeFromBackupRestore(mode))
        {
            this.device = device;
            this.mode = mode;
        }

        /// <summary>
        /// Backup and Restore map to their matching connection modes, and any other value gets
        /// Normal.
        /// </summary>
        private static DeviceConnectionMode ConnectionModeFromBackupRestore(BackupRestoreMode mode)
        {
            switch (mode)
            {
                case BackupRestoreMode.Backup:
                    return DeviceConnectionMode.Backup;
                case BackupRestoreMode.Restore:
                    return DeviceConnectionMode.Restore;
            }
            return DeviceConnectionMode.Normal;
        }

        #region VirtualDeviceConnection member
        /// <summary>
        /// Reports Invalid unless the archive exists, in which case both the PC-sync and physical
        /// checks count as passed.
        /// </summary>
        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            DeviceConnectPrepareStatus status = DeviceConnectPrepareStatus.Invalid;

            if (IsValidatedPath)
            {
                status = DeviceConnectPrepareStatus.CheckedPcSync | DeviceConnectPrepareStatus.CheckedPhysical;
            }

            return status;
        }

        protected override bool DoConnect(IAsyncTaskExecution parentTask, DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options)
        {
            // An existing connection counts as success without raising any connecting events.
            if (Status == DeviceConnectionStatus.Connected)
                return true;

            // Change pending status first.
            Status = DeviceConnectionStatus.Connecting;

            DeviceConnectingEventArgs e = new DeviceConnectingEventArgs(parentTask, Status, parentTask.IsCancelled);
            this.OnBeginConnected(e);

            try
            {
                switch (mode)
                {
                    case BackupRestoreMode.Backup:
                        {
                            // For a backup, the archive's parent folder is created if needed. Only
                            // a missing archive connects; an existing one sets the status to
                            // Disconnected and leaves the switch, so the method returns false.
                            if (!Archive.Parent.Exists)
                                Archive.Parent.Create();

                            if (!Archive.Exists)
                            {
                                Status = DeviceConnectionStatus.Connected;
                                return true;
                            }
                            Status = DeviceConnectionStatus.Disconnected;
                        }
                        break;

                    case BackupRestoreMode.Restore:
                        {
                            parentTask.OnStepChanging("LoadInfo", TaskStep.Normal);
                            // Restore connects only if the device info loads from the archive, run
                            // as a subtask of the parent task.
                            bool ret = parentTask.ExecuteTask(device.DeviceInfo.GetLoadTask(null, null));
                            if (ret)
                            {
                                parentTask.OnStepChanging("Finished", TaskStep.Finised);
                                Status = DeviceConnectionStatus.Connected;
                            }
                            else
                            {
                                Status = DeviceConnectionStatus.Disconnected;
                            }
                            return ret;
                        }
                }
            }
            catch (Exception ex)
            {
                // Any failure while connecting sets the status to Disconnected and is only traced,
                // and the method then returns false.
                Status = DeviceConnectionStatus.Disconnected;
                System.Diagnostics.Trace.WriteLine("Connect Backup Error: " + ex.ToString());
            }
            finally
            {
                // Runs on every path, including the early returns above, and rebuilds the event
                // args so listeners see the final status. OnConnected fires only when the
                // connection ended up online, but OnEndConnected always follows the earlier
                // OnBeginConnected.
                e = new DeviceConnectingEventArgs(parentTask, Status, parentTask.IsCancelled);
                if (IsOnline)
                    this.OnConnected(e);
                this.OnEndConnected(e);
            }
            return false;
        }

        /// <summary>
        /// Ready means the archive exists; the expected state and options are not consulted.
        /// </summary>
        protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options)
        {
            return IsValidatedPath;
        }

        /// <summary>
        /// The status is set to Disconnected before the temp file is closed and the archive
        /// flushed, and the method reports success once these steps finish.
        /// </summary>
        protected override bool DoDisConnect(IAsyncTaskExecution task, Object userState)
        {
            Status = DeviceConnectionStatus.Disconnected;

            if (device != null && device.Archive != null && device.Archive.TempFile != null)
            {
                device.Archive.TempFile.Close();
            }

            ArchiveInfo archive = this.Archive;
            if (archive != null)
                archive.Flush();

            this.OnDisConnected(EventArgs.Empty);
            return true;
        }

        #endregion VirtualDeviceConnection member

        public DeviceConnectionMode ConnectionMode
        {
            get
            {
                switch (mode)
                {
                    case BackupRestoreMode.Backup:
                        return DeviceConnectionMode.Backup;
                    case BackupRestoreMode.Restore:
                        return DeviceConnectionMode.Restore;
                }
                return DeviceConnectionMode.Normal;
            }
        }

        internal String Path
        {
            get { return DeviceInfo.Path; }
        }

        /// <summary>
        /// Hides the base property and returns it cast to BackupBaseInfo, the type both
        /// constructors pass to the base class.
        /// </summary>
        new public BackupBaseInfo DeviceInfo
        {
            get { return (BackupBaseInfo)base.DeviceInfo; }
        }

        public ArchiveInfo Archive
        {
            get { return this.DeviceInfo.Archive; }
        }

        internal bool IsValidatedPath
        {
            get
            {
                return Archive != null && Archive.Exists;
            }
        }
    }
}
