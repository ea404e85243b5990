/*
 * Manages the device's notes as a set of folders, handing loading and saving to its NoteFolderList
 * and reporting that list's sync state and version as its own. PrepareSave chooses what to do
 * before a save from its purpose, ClearAll empties the folders in memory at once, and LoadStat
 * fills a count-and-size statistic after a load. It also owns the note-id counter that NoteItem
 * constructors read and advance.
 */
using System;

namespace ZALRELIN.Device.Backup {
    internal class NotesManager : INotesManager {

        private BackupDevice device;
        private NoteFolderList folders;
        /// <summary>
        /// Last note id handed out or seen on load; all folders share it, so notes in different
        /// folders draw from one sequence.
        /// </summary>
        internal int maxId;

        public NotesManager(BackupDevice device) {
            this.device = device;
            this.folders = new NoteFolderList(this);
        }

        #region IMobileNotesManager 成员

        /// <summary>
        /// The state is set to Syncing before the task starts, so readers see a load in progress
        /// right away.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState) {
            folders.SyncState = SyncState.Syncing;
            AsyncTask task = folders.GetLoadTask(completed, userState);
            task.Start();
            return task;
        }

        public SyncState SyncState {
            get { return folders.SyncState; }
        }

        public Int32 SyncVersion {
            get { return folders.SyncVersion; }
        }
        public MobileSyncSupports SyncSupports {
            get {
                return MobileSyncSupports.Alone | MobileSyncSupports.Overall;
            }
        }
        /// <summary>
        /// Works in memory only and completes at once: the list is emptied, counted as loaded, and
        /// its version is bumped.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState) {
            folders.ListClear();
            folders.SyncState = SyncState.Success;
            folders.IncVersion();
            return new DummyAsyncTask(true, callback, userState);
        }
        /// <summary>
        /// AfterLoad needs nothing, Normal loads only when the notes are not yet loaded, and
        /// Overall clears everything first so the save replaces the device's notes. Any other value
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState) {

            switch(purpose) {
            case PurposeOfPrepareSave.AfterLoad:// No need prepare
                return new DummyAsyncTask(true, completed, userState);
            case PurposeOfPrepareSave.Normal:// will check if loaded.
                if(this.SyncState == SyncState.Success)
                    return new DummyAsyncTask(true, completed, userState);
                return this.Load(completed, userState);
            case PurposeOfPrepareSave.Overall:// Clear all before save.
                return ClearAll(completed, userState);
            default:
                throw new ArgumentOutOfRangeException("Purpose");
            }
        }
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState) {
            return null;
        }
        #endregion

        #region IMobileNotesManager 成员

        public BackupDevice Device {
            get { return device; }
        }

        INoteFolderList INotesManager.Folders {
            get { return folders; }
        }
        public NoteFolderList Folders {
            get { return folders; }
        }

        public MobileSyncMethods SupportSyncMethods {
            get { return MobileSyncMethods.Append; }
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState) {

            return folders.Save(completed, userState);
        }

        #endregion

        #region IMobileStatistics 成员

        private Base.StatItem statItem = new Base.StatItem();
        public IStatItem StatItem {
            get { return statItem; }
        }

        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState) {
            if(this.SyncState == SyncState.Success)
                return new DummyAsyncTask(true, new SyncCompletedHandler(OnStatLoaded) + completed, userState);

            statItem.statState = SyncState.Syncing;
            return this.Load(new SyncCompletedHandler(OnStatLoaded) + completed, userState);
        }

        /// <summary>
        /// Count is the number of notes over all folders, and Size sums only attachment sizes, so
        /// note text is not counted. E.g. two folders with 3 and 2 notes and attachments of 100 and
        /// 50 give count 5 and size 150.
        /// </summary>
        private void OnStatLoaded(object sender, SyncCompletedEventArgs e) {
            if(e.IsSuccessCompleted) {
                Int32 cnt = 0;
                Int64 size = 0;
                foreach(INoteFolder folder in folders) {
                    cnt += folder.Items.Count;
                    foreach(INoteItem item in folder.Items) {
                        foreach(INoteAttachment att in item.Attachments) {
                            size += att.Size;
                        }
                    }
                }
                statItem.Count = cnt;
                statItem.Size = size;

                statItem.statState = SyncState.Success;
                statItem.IsDirtied = false;
            }
            else {
                statItem.statState = SyncState.Failed;
            }
        }

        #endregion

    }

}
