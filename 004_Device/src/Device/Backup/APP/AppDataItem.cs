/*
 * Wraps an app's data file from a backup as a media item whose record carries its directory and
 * storage medium. Items are built either from a full name plus directory or from a stored record,
 * and they reach the device's file manager through the owning app item's chain of owners.
 */
using System.IO;
using System.Xml.Serialization;
using ZALRELIN.Device.Base;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Archive;

namespace ZALRELIN.Device.Backup
{
    using ZALRELIN.Device.Backup;
    using Base;

    class AppDataItem : FileMedia<AppDataItemRecord>, IAppDataItem
    {
        AppItem owner;

        internal AppDataItem(AppItem owner, string directory, string fullName, StoreMedium storeMedium)
            : base(fullName)
        {
            this.owner = owner;
            this.Record.Directory = directory;
            this.Record.StoreMedium = storeMedium;
        }
        /// <summary>
        /// Fills Path, FileName, Extension and Title from Directory only where they are empty, so
        /// values already stored win. The passed record is changed in place before it becomes this
        /// item's record, and Title is set last so it can fall back to the FileName just filled in.
        /// </summary>
        public AppDataItem(AppItem owner, AppDataItemRecord record)
        {
            this.owner = owner;
            if (!string.IsNullOrEmpty(record.Directory))
            {
                if (string.IsNullOrEmpty(record.Path))
                {
                    record.Path = record.Directory;
                }
                if (string.IsNullOrEmpty(record.FileName))
                {
                    record.FileName = UnixPath.GetFileName(record.Directory);
                }
                if (string.IsNullOrEmpty(record.Extension))
                {
                    record.Extension = UnixPath.GetExtensionWithoutDot(record.Directory);
                }
                if (string.IsNullOrEmpty(record.Title))
                {
                    record.Title = record.FileName;
                }
            }
            this.Record = record; 
        }

        public override void Assign(object source)
        {
            base.Assign(source);
            var appDataItem = source as IAppDataItem;
            if (appDataItem != null)
            {
                this.Record.Directory = appDataItem.Directory;
            }
        }
        /// <summary>
        /// Refreshes the stored size from the local file once a put completes.
        /// </summary>
        protected override void OnPut(object sender, SyncCompletedEventArgs e)
        {
            this.Record.Size = this.FileManager.FileSize(LocalPath);
        }

        public override FileManager FileManager
        {
            get { return owner.Owner.Device.FileManager; }
        }

        public string Directory
        {
            get { return Record.Directory; }
        }

        public int Id
        {
            get { return -1; }
        }
    }
}
