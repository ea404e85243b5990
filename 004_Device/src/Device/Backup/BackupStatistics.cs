/*
 * Holds per-data-type counts and sizes for a backup and stores them as a property-list file
 * through the device's FileManager. Load and Save each wrap a worker in an AsyncTask that is
 * started at once and returned: the load worker rebuilds the list from the file and sets the sync
 * state, while the save worker writes the current list out. Reset bumps the version and empties
 * the list, and Assign merges items from another statistics source by type.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    /// <summary>
    /// implementation of one mobile's statistics
    /// </summary>
    internal class BackupStatistics : IDataStatistics2, IMobileReadSync, IMobileWriteSync
    {
        private const string StatisticsPListFileName = "Statistics.list";
        internal BackupStatistics(BackupDevice device)
        {
            this.device = device;
            this.stats = new StatItems();
        }

        internal void Reset()
        {
            // Reset is the only place the version changes, so each reset yields a version
            // different from any value a caller kept earlier.
            this.syncVersion++;
            this.syncState = SyncState.None;
            this.stats.Clear();
        }

        #region public IDataStatistics2 members

        public void Assign(object source)
        {
            IDataStatistics2 stat2 = source as IDataStatistics2;
            if (stat2 != null)
            {
                // Merges by type: an existing item of the same type is overwritten in place,
                // otherwise a new item is appended. Items the source lacks stay untouched, and a
                // null or non-IDataStatistics2 source changes nothing.
                foreach (IStatItem2 item in stat2.Stats)
                {
                    // The cast assumes every element is a StatItem, which holds for every item
                    // added within this class.
                    StatItem ownItem = (StatItem)this.stats.Find(item.Type);
                    if (ownItem != null)
                    {
                        ownItem.Name = item.Name;
                        ownItem.Count = item.Count;
                        ownItem.Size = item.Size;
                    }
                    else
                    {
                        ownItem = new StatItem(item.Name, item.Type, item.Count, item.Size);
                        this.stats.Add(ownItem);
                    }
                }
            }
        }

        #endregion

        #region IDataStatistics Members

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            AsyncTask task = AsyncTask.NewTask(string.Empty, LoadWorker, 
                callback, userState);
            task.Start();
            return task;
        }

        private bool LoadWorker(AsyncTask task)
        {
            StatisticsContent content;
            bool retval = device.FileManager.LoadPList<StatisticsContent>(StatisticsPListFileName, out content);
            // The list is cleared before the result is checked, so a failed load leaves it empty
            // rather than stale.
            this.stats.Clear();
            if (retval && content != null && content.Stats != null)
            {
                foreach (StatRecord record in content.Stats)
                {
                    StatItem item = new StatItem(record.Name, record.Type, record.Count, record.Size);
                    this.stats.Add(item);
                }
                // The state becomes Archive only when the file loaded and both the content and its
                // Stats array are non-null. A successful load without a Stats array still returns
                // true but marks the state Failed.
                this.syncState = SyncState.Archive;
            }
            else
            {
                this.syncState = SyncState.Failed;
            }
            return retval;
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            AsyncTask task = AsyncTask.NewTask(string.Empty, SaveWorker, 
                callback, userState);

            task.Start();
            return task;
        }

        private bool SaveWorker(AsyncTask task)
        {
            // Each item becomes a StatRecord in list order; saving does not change the sync state.
            List<StatRecord> records = new List<StatRecord>();
            StatisticsContent content = new StatisticsContent();
            foreach (IStatItem2 item in this.stats)
            {
                records.Add(new StatRecord(item));
            }
            content.Stats = records.ToArray();
            return device.FileManager.SavePList(StatisticsPListFileName, content);
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        public int SyncVersion
        {
            get { return this.syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            // Reports both directions, matching the read and write sync interfaces this class
            // implements.
            get { return MobileSyncSupports.Both; }
        }

        public IStatItems Stats
        {
            get { return this.stats; }
        }

        public IStatItem Contacts
        {
            // An absent type returns the shared empty item from StatItems.Get, never null.
            get { return this.stats.Get(MobileDataType.Contacts); }
        }

        public IStatItem Sms
        {
            get { return this.stats.Get(MobileDataType.Sms); }
        }

        public IStatItem MMS
        {
            get { return this.stats.Get(MobileDataType.MMS); }
        }

        public IStatItem Msg
        {
            get { return this.stats.Get(MobileDataType.Msg); }
        }

        public IStatItem AppInfo
        {
            get { return this.stats.Get(MobileDataType.AppInfo); }
        }

        public IStatItem Photos
        {
            get { return this.stats.Get(MobileDataType.Photos); }
        }

        public IStatItem Musics
        {
            get { return this.stats.Get(MobileDataType.Musics); }
        }

        public IStatItem Movies
        {
            get { return this.stats.Get(MobileDataType.Movies); }
        }

        public IStatItem Calllog
        {
            get { return this.stats.Get(MobileDataType.Calllog); }
        }

        public IStatItem Events
        {
            get { return this.stats.Get(MobileDataType.Events); }
        }

        public IStatItem Playlists
        {
            get { return this.stats.Get(MobileDataType.Playlists); }
        }

        public IStatItem Medias
        {
            get { return this.stats.Get(MobileDataType.Medias); }
        }

        public IStatItem Books
        {
            get { return this.stats.Get(MobileDataType.Books); }
        }

        public IStatItem Recordings
        {
            get { return this.stats.Get(MobileDataType.Recordings); }
        }

        public IStatItem Ringtones
        {
            get { return this.stats.Get(MobileDataType.Ringtones); }
        }

        public IStatItem Cameras
        {
            get { return this.stats.Get(MobileDataType.Cameras); }
        }

        public IStatItem UserData
        {
            get { return this.stats.Get(MobileDataType.UserData); }
        }

        public IStatItem Pictures
        {
            get { return this.stats.Get(MobileDataType.Pictures); }
        }

        #endregion

        #region private members

        private BackupDevice device;
        private SyncState syncState;
        private int syncVersion;
        /// <summary>
        /// Created once in the constructor and afterwards only cleared or refilled, so the
        /// reference handed out by Stats stays valid.
        /// </summary>
        private StatItems stats;

        #endregion
    }
}
