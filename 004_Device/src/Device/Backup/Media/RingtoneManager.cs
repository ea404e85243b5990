/*
 * Keeps the ringtone list for a backup device and stores it as a property list named
 * Ringtones.list through the device's FileManager. RingtoneManager implements the ReadWriteSync
 * load, save and clear hooks and keeps a StatItem that is updated once a load started by LoadStat
 * has finished. RingtoneList hands out ids above the highest one seen and resolves bare names into
 * a Ringtones folder on the card. Ringtone adds a ringtone type and a string UID to a playable
 * audio record, and works out its store medium from its path when it is created.
 */
using System;
using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.Backup
{
    class RingtoneManager : ReadWriteSync, IRingtoneManager
    {
        const string RingtoneListFileName = "Ringtones.list";

        BackupDevice device;
        RingtoneList ringtones;
        StatItem statItem = new StatItem();

        public RingtoneManager(BackupDevice device)
        {
            this.device = device;
            this.ringtones = new RingtoneList(this);
        }

        /// <summary>
        /// A data set that is already Synced is not reloaded; the combined handlers go to a
        /// DummyAsyncTask built with true. OnStatLoaded comes first in the delegate chain, so it
        /// runs before completed.
        /// </summary>
        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            if (SyncState == SyncState.Synced)
                return new DummyAsyncTask(true, new SyncCompletedHandler(OnStatLoaded) + completed, userState);
            statItem.statState = SyncState.Syncing;
            return Load(new SyncCompletedHandler(OnStatLoaded) + completed, userState);
        }

        void OnStatLoaded(object sender, SyncCompletedEventArgs e)
        {
            // Count comes from the list's Count, and Size comes from TotalSize, the sum of all
            // item sizes.
            if (e.IsSuccessCompleted)
            {
                statItem.Count = this.ringtones.Count;
                statItem.Size = this.ringtones.TotalSize;
                statItem.statState = SyncState.Synced;
                statItem.IsDirtied = false;
            }
            else
                statItem.statState = SyncState.Failed;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // Clearing before loading means a null result from LoadPList gives an empty list while
            // still returning true.
            ringtones.ListClear();

            RingtoneContent content = device.FileManager.LoadPList<RingtoneContent>(RingtoneListFileName);
            if (content != null)
            {
                foreach (RingtoneRecord element in content.Ringtones)
                {
                    Ringtone ringtone = new Ringtone(this, element);
                    ringtones.ListAdd(ringtone);
                    // Accepting each new Ringtone right after ListAdd makes the loaded record its
                    // baseline.
                    ringtone.AcceptChanges();
                }
            }

            return true;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            RingtoneContent content = new RingtoneContent();

            ringtones.AcceptChanges();
            content.Ringtones = ringtones.GetRecords<RingtoneRecord>();

            // Only a successful SavePList is followed by the second AcceptChanges; on failure the
            // result is returned as false.
            bool succ = device.FileManager.SavePList(RingtoneListFileName, content);
            if (succ)
            {
                ringtones.AcceptChanges();
            }

            return succ;
        }

        protected override bool OnClear(AsyncTask task, object userState)
        {
            ringtones.ListClear();
            return true;
        }

        public BackupDevice Device { get { return device; } }

        public IRingtoneList Ringtones { get { return ringtones; } }

        static string[] supportFileExtensions = new string[] { "*", "mp3", "mp2", "aac", "ogg", "m4a", "flac", "wav", "m4r" };
        public string[] SupportFileExtensions { get { return supportFileExtensions; } }

        public IEncodeParams EncodeParams { get { return EPEncodeParams.Build(device.DeviceInfo.ScreenSize, MediaType.Audio, MobilePlatformID.All); } }

        public MediaCapacitability Capacitabilities { get { return MediaCapacitability.Read | MediaCapacitability.Write | MediaCapacitability.StatLoad | MediaCapacitability.Clear; } }

        public IStatItem StatItem { get { return statItem; } }

        #region IMobilePrepareSaveSync Members

        IAsyncTask IMobilePrepareSaveSync.ClearAll(SyncCompletedHandler callback, object userState)
        {
            // These explicit interface members pass straight through to the ReadWriteSync
            // versions.
            return base.ClearAll(callback, userState);
        }

        IAsyncTask IMobilePrepareSaveSync.PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return base.PrepareSave(purpose, completed, userState);
        }

        IAsyncTask IMobilePrepareSaveSync.CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return base.CheckSave(purpose, completed, userState);
        }
        #endregion
    }

    class RingtoneList : ObjectKeyMediaList<Ringtone, IRingtone>, IRingtoneList
    {
        const string ringTonesFolder = "Ringtones";

        RingtoneManager owner;
        /// <summary>
        /// The highest record Id seen through OnAddItem. Add pre-increments it, so new ringtones
        /// never reuse a lower id.
        /// </summary>
        long maxId;

        internal RingtoneList(RingtoneManager owner)
        {
            this.owner = owner;
        }

        protected override void OnAddItem(Ringtone item)
        {
            base.OnAddItem(item);
            if (item.Record.Id > maxId)
                maxId = item.Record.Id;
        }

        #region IRingtoneList Members

        public IRingtone Add(string destFileName)
        {
            return this.Add(destFileName, MediaCategoryType.Ringtone);
        }

        public IRingtone Add(string destFileName, MediaCategoryType category)
        {
            string fullName;

            // "ring.mp3" has no directory part and becomes <card root>/Ringtones/ring.mp3 after
            // its invalid file-name characters are replaced. A path with a directory is kept, with
            // invalid path characters replaced by '_'.
            if (String.IsNullOrEmpty(UnixPath.GetDirectoryName(destFileName)))
                fullName = UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, UnixPath.Combine(ringTonesFolder, PathUtils.ReplaceFileNameInvalidChars(destFileName)));
            else
                fullName = PathUtils.ReplacePathInvalidChars(destFileName, '_');

            Ringtone media = new Ringtone(this.owner, ++maxId, fullName, category);
            Add(media);
            return media;
        }

        public long TotalSize
        {
            get
            {
                long size = 0;
                // Returns 0 for an empty list; otherwise it is the sum of every item's Size as a
                // long.
                foreach (IRingtone media in this)
                    size += media.Size;
                return size;
            }
        }

        #endregion
    }

    class Ringtone : PlayableMedia<RingtoneRecord>, IRingtone
    {
        RingtoneManager owner;

        /// <summary>
        /// Record must be assigned before Path is read, because the store medium is computed from
        /// that path here.
        /// </summary>
        public Ringtone(RingtoneManager owner, RingtoneRecord record)
        {
            this.owner = owner;
            this.Record = record;
            this.StoreMedium = Util.GetStoreMedium(owner.Device.StorageInfos, Path);
        }

        /// <summary>
        /// Used by RingtoneList.Add: the base constructor receives the path and category, and this
        /// constructor then sets the id, marks the media as Audio and computes the store medium.
        /// </summary>
        public Ringtone(RingtoneManager owner, long id, string fullName, MediaCategoryType category)
            : base(fullName, category)
        {
            this.owner = owner;
            this.Id = id;
            this.MediaType = MediaType.Audio;
            this.StoreMedium = Util.GetStoreMedium(owner.Device.StorageInfos, Path);
        }

        public override void Assign(object source)
        {
            // Type and UID are copied only when the source supports each interface. Both checks
            // run on their own, so a source can supply either one, both or neither.
            base.Assign(source);

            IRingtone ringtone = source as IRingtone;
            if (ringtone != null)
            {
                Record.Type = ringtone.Type;
            }

            IStringUIDKeyDataItem stringUIDItem = source as IStringUIDKeyDataItem;
            if (stringUIDItem != null)
            {
                Record.UID = stringUIDItem.UID;
            }
        }

        public override FileManager FileManager { get { return owner.Device.FileManager; } }

        public RingtoneType Type { get { return Record.Type; } set { Record.Type = value; } }

        /// <summary>
        /// Type and UID are stored directly on the Record, so the list file saves them.
        /// </summary>
        public string UID { get { return Record.UID; } set { Record.UID = value; } }
    }
}
