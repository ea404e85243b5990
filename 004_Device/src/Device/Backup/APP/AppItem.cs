/*
 * Represents one backed-up application as a file-backed media item whose fields are kept in an
 * AppRecord, together with the list of that application's data items. AppItem reaches the device's
 * FileManager through its AppManager owner. AppDataItemList reaches the same FileManager through
 * AppItem.Owner, so both use the owner's BackupDevice storage. Put writes the package bytes and
 * accepts changes only after a successful write. The data list loads and saves its own plist,
 * whose name is built from the package name. Several app-store members return fixed values or
 * ignore their input.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Misc;

namespace ZALRELIN.Device.Backup
{
    internal class AppItem : FileMedia<AppRecord>, IDeviceAppItem
    {
        private AppManager owner;
        private AppDataItemList datas;

        /// <summary>
        /// Used when a new package is added by path, and marks the item as an application. The
        /// record-based constructor below does not set MediaType and keeps what the stored record
        /// holds.
        /// </summary>
        public AppItem(AppManager owner, string fullName)
            : base(fullName)
        {
            this.owner = owner;
            datas = new AppDataItemList(this);
            this.MediaType = ZALRELIN.Device.MediaType.Application;
        }

        public AppItem(AppManager owner, AppRecord record)
            : base(record)
        {
            this.owner = owner;
            datas = new AppDataItemList(this);
        }

        /// <summary>
        /// Clears the data list in memory, then returns a DummyAsyncTask built with true, so the
        /// result does not depend on what the list held.
        /// </summary>
        public IAsyncTask ClearAppdata(SyncCompletedHandler completed, object userState)
        {
            datas.Clear();
            return new DummyAsyncTask(true, completed, userState);
        }

        public IAsyncTask Put(IFileProvider source, AppInstallMedia appInstallMedia, AppInstallOptions options,
            SyncCompletedHandler completed, object userState)
        {
            // Size is taken from the source before the copy starts, so the record already carries
            // it when OnPutFile accepts changes.
            Record.Size = source.Length;
            // OnPutFile is combined ahead of the caller's handler, so the multicast call runs
            // AcceptChanges first and the caller then sees the committed item.
            return FileManager.PutFile(Path, source, new SyncCompletedHandler(OnPutFile) + completed, userState);
        }
        private void OnPutFile(object sender, SyncCompletedEventArgs e)
        {
            if (e.IsSuccessCompleted)
                AcceptChanges();
        }
        public override FileManager FileManager
        {
            get { return owner.Device.FileManager; }
        }

        /// <summary>
        /// Copies the application fields from any IDeviceAppItem into this record. Permissions are
        /// rebuilt as a new PermissionRecord array with one entry per source pair. Anything not set
        /// below is left to base.Assign.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);
            IDeviceAppItem src = source as IDeviceAppItem;
            if (src != null)
            {
                Record.Id = src.Id;
                Record.PackageName = src.PackageName;
                Record.DisplayName = src.DisplayName;
                Record.Version = src.Version;
                Record.VersionCode = src.VersionCode;
                Record.CacheSize = src.CacheSize;
                Record.DataSize = src.DataSize;
                Record.Memory = src.Memory;
                List<PermissionRecord> items = new List<PermissionRecord>();
                foreach (var item in src.Permissions)
                {
                    PermissionRecord newitem = new PermissionRecord
                    {
                        Key = item.Key,
                        Value = item.Value,
                    };
                    items.Add(newitem);
                }
                Record.Permissions = items.ToArray();
            }
        }

        public AppManager Owner
        {
            get { return owner; }
        }

        public string PackageName
        {
            get { return Record.PackageName; }
            set { Record.PackageName = value; }
        }

        public string DisplayName
        {
            get { return Record.DisplayName; }
        }

        public string DataPath
        {
            get { return Record.Path; }
        }

        public string Version
        {
            get { return Record.Version; }
        }

        public int VersionCode
        {
            get { return Record.VersionCode; }
        }

        public long CacheSize
        {
            get { return Record.CacheSize; }
        }

        public long DataSize
        {
            get { return Record.DataSize; }
        }

        public long Memory
        {
            get { return Record.Memory; }
        }

        public bool IsSystem
        {
            get { return Record.IsSystem; }
        }

        public AppAttributes AppAttributes
        {
            get { return AppAttributes.None; }
        }

        /// <summary>
        /// Builds a new dictionary on every read, so edits to the returned dictionary do not reach
        /// the record. A null permission array gives an empty dictionary. For a repeated key the
        /// first record wins: keys A=1 then A=2 give A=1.
        /// </summary>
        public IDictionary<string, string> Permissions
        {
            get
            {
                Dictionary<string, string> items = new Dictionary<string, string>();
                if (Record.Permissions != null)
                {
                    foreach (PermissionRecord data in Record.Permissions)
                    {
                        if (!items.ContainsKey(data.Key))
                            items.Add(data.Key, data.Value);
                    }
                }
                return items;
            }
        }

        /// <summary>
        /// True when the data list file exists in storage, not when the in-memory list has entries.
        /// </summary>
        public bool HasAppdatas
        {
            get { return this.datas.HasAppdatas; }
        }

        public AppDataItemList Appdatas
        {
            get { return datas; }
        }

        IAppDataItemList ZALRELIN.Device.IAppDataAppItem.Appdatas
        {
            get { return this.datas; }
        }

        /// <summary>
        /// The empty accessors drop every subscriber, so these events never reach a handler on
        /// backup items.
        /// </summary>
        public event EventHandler WiFiInstallCompleted
        {
            add { }
            remove { }
        }

        public event EventHandler WiFiUnInstallCompleted
        {
            add { }
            remove { }
        }

        #region IIntIdKeyDataItem 成员

        public int Id
        {
            get { return Record.Id; }
            set { Record.Id = value; }
        }

        public bool IsBoot { get; set; }
        
        #endregion
        #region IBaseAppItem 成员

        /// <summary>
        /// Throws on every read, so callers must not use it on backup items.
        /// </summary>
        public IFileService DocumentSystem
        {
            get { throw new NotSupportedException(); }
        }

        #endregion

        #region IAppItem 成员

        /// <summary>
        /// TrackId and IconUrl return fixed values: 0 and an empty string.
        /// </summary>
        public long TrackId
        {
            get { return 0; }
        }

        public string IconUrl
        {
            get { return string.Empty; }
        }

        #endregion
    }

    /// <summary>
    /// Per-application list of data items, saved as a plist whose file name includes the owning
    /// package name.
    /// </summary>
    internal class AppDataItemList : ReadWriteSyncItemList<AppDataItem, IAppDataItem>, IAppDataItemList
    {
        private const string AppsdataListName = "AppDatas/{0}.list";

        private AppItem owner;

        public AppDataItemList(AppItem owner)
        {
            this.owner = owner;
        }
        /// <summary>
        /// Rebuilds the list from the plist. Calling AcceptChanges on each loaded item keeps it
        /// from counting as a pending change at the next save. A missing file or a null array
        /// leaves the list empty and still returns true.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            this.ListClear();
            AppDataContent content = owner.Owner.Device.FileManager.LoadPList<AppDataContent>(ListFileName);
            if (content != null && content.Appdatas != null)
            {
                foreach (AppDataItemRecord record in content.Appdatas)
                {
                    AppDataItem item = new AppDataItem(owner, record);
                    ListAdd(item);
                    item.AcceptChanges();
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts pending changes before collecting the records, then writes them and marks the
        /// list as fully read.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState)
        {
            AppDataContent content = new AppDataContent();
            AcceptChanges();
            content.Appdatas = GetRecords<AppDataItemRecord>();
            bool ret = owner.Owner.Device.FileManager.SavePList(ListFileName, content);
            syncState = SyncState.FullRead;
            return ret;
        }

        /// <summary>
        /// The package name com.sample.app gives AppDatas/com.sample.app.list. The name is read
        /// from the owner on each call, so changing PackageName changes where later loads and saves
        /// go.
        /// </summary>
        public string ListFileName
        {
            get { return string.Format(AppsdataListName, owner.PackageName); }
        }

        /// <summary>
        /// Creates the data item for this app and adds it through Add, whereas OnLoad uses ListAdd.
        /// </summary>
        public IAppDataItem Add(string directory, string fullName, StoreMedium storeMedium)
        {
            AppDataItem item = new AppDataItem(owner, directory, fullName, storeMedium);
            this.Add(item);
            return item;
        }


        public IAsyncTask Clear(SyncCompletedHandler completed, object userState)
        {
            this.Clear();
            return new DummyAsyncTask(true, completed, userState);
        }

        public bool HasAppdatas
        {
            get { return owner.Owner.Device.FileManager.Exists(ListFileName); }
        }
    }
}
