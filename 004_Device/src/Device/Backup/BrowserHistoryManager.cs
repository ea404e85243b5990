/*
 * Keeps a device backup's browser history as a list of records stored in the property-list file
 * "BrowserHistory.list" through the device's FileManager. The manager owns one list and passes
 * clear, prepare-save and statistics requests to it. The list loads records on demand and saves by
 * serializing the records of its items. It gives each entry added through it the next id above the
 * highest id it has seen. History entries wrap a record, expose its fields as properties, and
 * reach the file manager through their owning manager and its device.
 */
using System;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
    class BrowserHistoryManager : IBrowserHistoryManager
    {
        BackupDevice device;
        BrowserHistoryList histories;

        public BrowserHistoryManager(BackupDevice device)
        {
            this.device = device;
            this.histories = new BrowserHistoryList(this);
        }

        #region IBrowserHistoryManager 成员

        public BackupDevice Device
        {
            get
            {
                return this.device;
            }
        }

        /// <summary>
        /// Empties the list at once and marks it Loaded, so a later PrepareSave with Save does not
        /// reload the file over the cleared state. IncVersion bumps the list's version. The
        /// returned dummy task is built with a true result.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            this.histories.ListClear();
            this.histories.SyncState = SyncState.Loaded;
            this.histories.IncVersion();

            return new DummyAsyncTask(true, callback, userState);
        }

        /// <summary>
        /// SyncEmptyData needs no work. Save loads from file only when the list is not already
        /// Loaded, so edits held in a loaded list are kept. ClearToSave empties the list through
        /// ClearAll. Any other purpose throws.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.SyncEmptyData:
                    return new DummyAsyncTask(true, completed, userState);

                case PurposeOfPrepareSave.Save:
                    if (this.histories.SyncState == SyncState.Loaded)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return histories.Load(completed, userState);
                    }

                case PurposeOfPrepareSave.ClearToSave:
                    return ClearAll(completed, userState);

                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        /// <summary>
        /// No check work is done for any purpose; the caller gets null instead of a task.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IBrowserHistoryList Histories
        {
            get
            {
                return histories;
            }
        }

        public IStatItem StatItem
        {
            get
            {
                return this.histories.StatItem;
            }
        }

        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            return this.histories.LoadStat(completed, userState);
        }

        #endregion

    }

    /// <summary>
    /// One browser history entry. Every property reads and writes the underlying record, so changes
    /// go straight into what OnSave serializes.
    /// </summary>
    class BrowserHistory : ThumbnailMedia<BrowserHistoryRecord>, IBrowserHistory
    {
        BrowserHistoryManager owner;

        public BrowserHistory(BrowserHistoryManager owner, BrowserHistoryRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The record comes from the parameterless base constructor and is filled with the given
        /// fields. Id stays unset here; BrowserHistoryList.Add assigns it.
        /// </summary>
        public BrowserHistory(BrowserHistoryManager owner, string title, string url, DateTime visitTime)
            : base()
        {
            this.owner = owner;
            this.Record.Title = title;
            this.Record.Url = url;
            this.Record.VisitTime = visitTime;
        }

        /// <summary>
        /// Copies the history fields only when the source implements IBrowserHistory. Id is not
        /// copied, so the target keeps its own id.
        /// </summary>
        public override void Assign(object src)
        {
            base.Assign(src);

            if (src is IBrowserHistory)
            {
                IBrowserHistory h = (IBrowserHistory)src;
                Title = h.Title;
                Url = h.Url;
                VisitTime = h.VisitTime;
                VisitCount = h.VisitCount;
                LoadSuccessful = h.LoadSuccessful;
            }
        }

        public override FileManager FileManager
        {
            get
            {
                return this.owner.Device.FileManager;
            }
        }

        #region IBrowserHistory 成员

        public int Id
        {
            get
            {
                return Record.Id;
            }
            set
            {
                Record.Id = value;
            }
        }

        public string Title
        {
            get
            {
                return Record.Title;
            }
            set
            {
                Record.Title = value;
            }
        }

        public string Url
        {
            get
            {
                return Record.Url;
            }
            set
            {
                Record.Url = value;
            }
        }

        public DateTime VisitTime
        {
            get
            {
                return Record.VisitTime;
            }
            set
            {
                Record.VisitTime = value;
            }
        }

        public int VisitCount
        {
            get
            {
                return Record.VisitCount;
            }
            set
            {
                Record.VisitCount = value;
            }
        }

        public bool LoadSuccessful
        {
            get
            {
                return Record.LoadSuccessful;
            }
            set
            {
                Record.LoadSuccessful = value;
            }
        }

        #endregion
    }

    class BrowserHistoryList : ReadWriteSyncItemList<BrowserHistory, IBrowserHistory>, IBrowserHistoryList
    {
        const string BrowserHistoryListName = "BrowserHistory.list";

        BrowserHistoryManager owner;

        /// <summary>
        /// Highest id seen in a loaded record or handed out by Add; it starts at 0, so the first
        /// Add on an empty list gives id 1. ListClear does not touch this private field, so ids
        /// keep rising after a clear.
        /// </summary>
        int maxId;

        public BrowserHistoryList(BrowserHistoryManager manager)
        {
            this.owner = manager;
        }

        /// <summary>
        /// AcceptChanges runs only after the file is written, so a failed write leaves pending
        /// changes marked and returns false.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState)
        {
            BrowserHistoryContent content = new BrowserHistoryContent();
            content.Histories = GetRecords<BrowserHistoryRecord>();

            if (owner.Device.FileManager.SavePList(BrowserHistoryListName, content))
            {
                AcceptChanges();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears before reading so a reload does not duplicate items. Each loaded item is accepted
        /// so it does not count as a pending change. For example, records with ids 3, 7 and 5 leave
        /// maxId at 7, and the next Add gets 8. A missing file (null content) gives an empty list
        /// and still reports success.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            this.ListClear();
            BrowserHistoryContent content = owner.Device.FileManager.LoadPList<BrowserHistoryContent>(BrowserHistoryListName);
            if (content != null)
            {
                foreach (BrowserHistoryRecord record in content.Histories)
                {
                    BrowserHistory history = new BrowserHistory(owner, record);
                    if (history.Id > maxId)
                    {
                        maxId = history.Id;
                    }
                    ListAdd(history);

                    history.AcceptChanges();
                }
            }

            return true;
        }

        /// <summary>
        /// Pre-increments maxId so the new id is one above the highest known id.
        /// </summary>
        public IBrowserHistory Add(string title, string url, DateTime visitTime)
        {
            BrowserHistory history = new BrowserHistory(owner, title, url, visitTime);
            history.Id = ++this.maxId;
            Add(history);
            return history;
        }

        /// <summary>
        /// Linear scan by id; returns null when no item matches.
        /// </summary>
        public IBrowserHistory Find(int id)
        {
            foreach (IBrowserHistory item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
