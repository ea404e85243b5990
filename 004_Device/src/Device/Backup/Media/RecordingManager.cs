/*
 * Keeps the list of audio recordings for a backup device and stores it as a property list named
 * Recordings.list through the device's FileManager. RecordingManager supplies the load, save and
 * clear hooks of its ReadWriteSync base. It also keeps a StatItem holding count and total size,
 * which is refreshed when a load started by LoadStat succeeds. RecordingList holds the
 * RecordingMedia items, gives each new item an id one above the highest seen, and places bare file
 * names under a Recordings folder on the card root.
 */
using System;

using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.Backup
{
    class RecordingManager : ReadWriteSync, IRecordingManager
    {
        const string recordingsListFileName = "Recordings.list";

        BackupDevice device;
        RecordingList recordings;
        StatItem statItem = new StatItem();

        public RecordingManager(BackupDevice device)
        {
            this.device = device;
            recordings = new RecordingList(this);
        }

        /// <summary>
        /// If the data is already Synced, nothing is reloaded and the handlers go to a
        /// DummyAsyncTask built with true. Otherwise the stat state becomes Syncing and a full Load
        /// runs. OnStatLoaded is placed first in the multicast delegate, so the stat values are set
        /// before the caller's handler runs.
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
            // On failure, Count and Size keep their old values and only the state becomes Failed.
            if (e.IsSuccessCompleted)
            {
                statItem.Count = recordings.Count;
                statItem.Size = recordings.TotalSize;
                statItem.statState = SyncState.Synced;
                statItem.IsDirtied = false;
            }
            else
                statItem.statState = SyncState.Failed;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // Because the list is cleared first, a null result from LoadPList leaves an empty
            // list, and the load still returns true.
            recordings.ListClear();

            RecordingContent content = device.FileManager.LoadPList<RecordingContent>(recordingsListFileName);
            if (content != null)
            {
                foreach (RecordingMediaRecord element in content.Recordings)
                {
                    RecordingMedia recording = new RecordingMedia(this, element);
                    recordings.ListAdd(recording);
                    // Each loaded item is accepted straight away, so its loaded record is its
                    // starting state.
                    recording.AcceptChanges();
                }
            }

            return true;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            RecordingContent content = new RecordingContent();

            // Pending item changes are accepted before the records are gathered. The second
            // AcceptChanges runs only after the write succeeds; if the write fails, false is
            // returned without it.
            recordings.AcceptChanges();
            content.Recordings = recordings.GetRecords<RecordingMediaRecord>();

            bool succ = device.FileManager.SavePList(recordingsListFileName, content);
            if (succ)
            {
                recordings.AcceptChanges();
            }

            return succ;
        }

        protected override bool OnClear(AsyncTask task, object userState)
        {
            recordings.ListClear();
            return true;
        }

        public BackupDevice Device { get { return device; } }

        public IRecordingList Recordings { get { return recordings; } }

        /// <summary>
        /// This static array is shared, and the property returns the same instance, so a change
        /// made by one caller is seen by every manager.
        /// </summary>
        static string[] supportFileExtensions = new string[] { "*", "mp3", "mp2", "aac", "ogg", "m4a", "flac", "wav", "m4r" };
        public string[] SupportFileExtensions { get { return supportFileExtensions; } }

        public IEncodeParams EncodeParams { get { return EPEncodeParams.Build(device.DeviceInfo.ScreenSize, MediaType.Audio, MobilePlatformID.All); } }

        public MediaCapacitability Capacitabilities { get { return MediaCapacitability.Read | MediaCapacitability.Write | MediaCapacitability.StatLoad | MediaCapacitability.Clear; } }

        public IStatItem StatItem { get { return statItem; } }

        #region IMobilePrepareSaveSync Members

        IAsyncTask IMobilePrepareSaveSync.ClearAll(SyncCompletedHandler callback, object userState)
        {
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

    class RecordingList : ObjectKeyMediaList<RecordingMedia, IRecordingMedia>, IRecordingList
    {
        const string recordingsFolder="Recordings";

        RecordingManager owner;
        /// <summary>
        /// This class only ever raises maxId and never lowers it, even in ListClear, so ids from
        /// Add stay above any id seen before.
        /// </summary>
        long maxId;

        internal RecordingList(RecordingManager owner)
        {
            this.owner = owner;
        }

        protected override void OnAddItem(RecordingMedia item)
        {
            base.OnAddItem(item);
            // With loaded ids 3 and 7, maxId ends at 7, and the next Add gets id 8 through the
            // pre-increment.
            if (item.Record.Id > maxId)
                maxId = item.Record.Id;
        }

        #region IRecordingList Members

        public IRecordingMedia Add(string destFileName)
        {
            return this.Add(destFileName, MediaCategoryType.Recording);
        }

        /// <summary>
        /// A bare name goes under the card root's Recordings folder with invalid file-name
        /// characters replaced, so "memo.wav" becomes &lt;card root&gt;/Recordings/memo.wav. A name
        /// that includes a directory keeps its path, with invalid path characters turned into '_'.
        /// </summary>
        public IRecordingMedia Add(string destFileName, MediaCategoryType category)
        {
            string fullName;
            if (String.IsNullOrEmpty(UnixPath.GetDirectoryName(destFileName)))
                fullName = UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, UnixPath.Combine(recordingsFolder, PathUtils.ReplaceFileNameInvalidChars(destFileName)));
            else
                fullName = PathUtils.ReplacePathInvalidChars(destFileName, '_');
            RecordingMedia media = new RecordingMedia(this.owner, ++this.maxId, fullName, category);
            this.Add(media);
            return media;
        }

        /// <summary>
        /// The path is built the same way as in the other Add, and the category is always
        /// Recording. The time argument sets both the added and the modified time.
        /// </summary>
        public IRecordingMedia Add(DateTime time, double duration, string filepath, string title, string devfilename)
        {
            string fullName;
            if (String.IsNullOrEmpty(UnixPath.GetDirectoryName(filepath)))
                fullName = UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, UnixPath.Combine(recordingsFolder, PathUtils.ReplaceFileNameInvalidChars(filepath)));
            else
                fullName = PathUtils.ReplacePathInvalidChars(filepath, '_');
            RecordingMedia media = new RecordingMedia(this.owner, ++this.maxId, fullName, MediaCategoryType.Recording);
            media.AddedTime = media.ModifiedTime = time;
            media.Duration = duration;
            // The title comes from title if that is non-empty, otherwise from the file-name part
            // of devfilename. If both are empty, the constructor's title stays.
            if (!String.IsNullOrEmpty(title))
                media.Title = title;
            else if (!String.IsNullOrEmpty(devfilename))
                media.Title = UnixPath.GetFileName(devfilename);
            this.Add(media);
            return media;
        }

        #endregion

        #region IMediaList Members

        /// <summary>
        /// Sums Size over all items; an empty list gives 0.
        /// </summary>
        public long TotalSize
        {
            get
            {
                long size = 0;
                foreach (IRecordingMedia media in this)
                    size += media.Size;
                return size;
            }
        }

        #endregion
    }
}
