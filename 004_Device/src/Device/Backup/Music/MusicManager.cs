/*
 * Loads and saves the device's music catalogue as a property-list file named Music.list through
 * the device's file manager, keeping the entries in a MusicList, and keeps a count-and-size
 * statistic. Load, save and clear run through the ReadWriteSync base, which calls the OnLoad,
 * OnSave and OnClear overrides. LoadStat reuses a finished load or starts one, and OnStatLoaded
 * then fills the statistic from the list. Playlists live in their own object built from the same
 * device.
 */
using System;

namespace ZALRELIN.Device.Backup {
    internal class MusicManager : Base.ReadWriteSync, IMusicManager {

        private const String MusicListFileName = "Music.list";

        private BackupDevice device;
        private MusicList musicList;
        private Playlists playLists;

        private static String[] supportFileExtensions = new String[] { "*", "mp3", "mp2", "aac", "ogg", "m4a", "flac", "wav", "m4r" };

        public MusicManager(BackupDevice device) {
            this.device = device;
            this.musicList = new MusicList(this);
            this.playLists = new Playlists(device);
        }

        /// <summary>
        /// When the catalogue is already loaded no I/O happens: a finished dummy task reports
        /// success to OnStatLoaded and then to completed, in that order because of the delegate
        /// combination.
        /// </summary>
        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState) {
            if(this.SyncState == SyncState.Success)
                return new DummyAsyncTask(true, new SyncCompletedHandler(OnStatLoaded) + completed, userState);

            statItem.statState = SyncState.Syncing;
            return this.Load(new SyncCompletedHandler(OnStatLoaded) + completed, userState);
        }

        private void OnStatLoaded(object sender, SyncCompletedEventArgs e) {
            if(e.IsSuccessCompleted) {
                statItem.Count = this.musicList.Count;
                statItem.Size = this.musicList.TotalSize;
                statItem.statState = SyncState.Success;
                statItem.IsDirtied = false;
            }
            else {
                statItem.statState = SyncState.Failed;
            }
        }

        /// <summary>
        /// Clears first so that a reload replaces the list rather than appending to it; null
        /// content leaves an empty list and still reports success. Each loaded item is marked
        /// unchanged, so only later edits count as changes.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState) {
            this.musicList.ListClear();
            Serialization.MusicContent content = this.device.FileManager.LoadPList<Serialization.MusicContent>(MusicListFileName);
            if(content != null) {
                foreach(Serialization.AudioRecord record in content.Musics) {
                    Music music = new Music(this, record);
                    musicList.ListAdd(music);
                    music.AcceptChanges();
                }
            }
            return true;
        }

        /// <summary>
        /// The list is marked unchanged only when the write succeeds, so a failed save keeps the
        /// pending changes and returns false.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState) {
            Serialization.MusicContent content = new Serialization.MusicContent();
            content.Musics = this.musicList.GetRecords<Serialization.AudioRecord>();
            bool ret = this.device.FileManager.SavePList(MusicListFileName, content);
            if(ret) {
                musicList.AcceptChanges();
            }
            return ret;
        }

        protected override bool OnClear(AsyncTask task, object userState) {
            this.musicList.ListClear();
            return true;
        }

        #region IMusicManager 成员

        public BackupDevice Device {
            get { return device; }
        }

        public IAudioList Musics {
            get { return this.musicList; }
        }

        public IPlaylists Playlists {
            get { return this.playLists; }
        }

        public IAudioCategoryList Artists {
            get { return null; }
        }

        public IAudioCategoryList Albums {
            get { return null; }
        }

        public IAudioCategoryList Genres {
            get { return null; }
        }

        public string[] SupportFileExtensions {
            get { return supportFileExtensions; }
        }

        /// <summary>
        /// Built anew on every read from the device's screen size.
        /// </summary>
        public IEncodeParams EncodeParams {
            get {
                return Conversion.EPEncodeParams.Build(this.device.DeviceInfo.ScreenSize, MediaType.Audio, MobilePlatformID.MobileFeature);
            }
        }

        public MediaCapacitability Capacitabilities {
            get {
                return MediaCapacitability.Add | MediaCapacitability.Delete | MediaCapacitability.Category;
            }
        }

        #endregion

        #region IMusicManager 成员


        /// <summary>
        /// These explicit interface members forward to the base class's implementations.
        /// </summary>
        IAsyncTask IMobilePrepareSaveSync.ClearAll(SyncCompletedHandler callback, object userState) {
            return base.ClearAll(callback, userState);
        }

        IAsyncTask IMobilePrepareSaveSync.PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState) {
            return base.PrepareSave(purpose, completed, userState);
        }

        IAsyncTask IMobilePrepareSaveSync.CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState) {
            return base.CheckSave(purpose, completed, userState);
        }

        #endregion
        #region IMobileStatistics 成员

        /// <summary>
        /// Shared by LoadStat and OnStatLoaded; holds the last count and total size of the music
        /// list and its sync state.
        /// </summary>
        private Base.StatItem statItem = new Base.StatItem();
        public IStatItem StatItem {
            get { return statItem; }
        }

        #endregion
    }
}
