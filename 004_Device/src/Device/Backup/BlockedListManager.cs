/*
 * Keeps a backup's blocked-call list in a plist file through the device's file manager. The
 * manager owns one list, loads it on demand before edits and can clear it in memory; the list
 * assigns ascending ids to new entries and writes all its records back on save, and each entry
 * wraps one record holding Number and UnCanonNumber.
 */
using System;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup;

namespace ZALRELIN.Device.Backup
{
    using Serialization;
    using Device.Backup;
    using Device.Base;

    class BlockedListManager : IBlockedListManager
    {
        private BackupDevice device;
        private BlockedCallList blockedList;
        public BlockedListManager(BackupDevice device)
        {
            this.device = device;
            blockedList = new BlockedCallList(this);
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(ClearWork, null, completed, userState);
        }

        /// <summary>
        /// Clearing only empties the in-memory list and marks it Completed with a new version, so
        /// the list counts as loaded and empty without reading the file; nothing is written here.
        /// </summary>
        private bool ClearWork(AsyncTask task, object userState)
        {
            blockedList.ListClear();
            blockedList.SyncState = SyncState.Completed;
            blockedList.IncVersion();
            return true;
        }


        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // Add needs no existing data and completes at once; Edit loads the list unless it is
            // already Completed; Clear runs ClearAll; any other purpose throws
            // ArgumentOutOfRangeException.
            switch (purpose)
            {
                case PurposeOfPrepareSave.Add:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Edit:
                    if (blockedList.SyncState == SyncState.Completed) return new DummyAsyncTask(true, completed, userState);
                    return blockedList.Load(completed, userState);
                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // No check is done before saving; callers get a null task.
            return null;
        }



        public BackupDevice Device
        {
            get { return device; }
        }

        public IBlockedCallList BlockedList { get { return blockedList; } }
    }



    class BlockedCallList : ReadWriteSyncItemList<BlockedCallItem, IBlockedCallItem>, IBlockedCallList
    {
        const string BlockedCallListName = "BlockedCallList.list";
        private BlockedListManager owner;
        /// <summary>
        /// Highest id seen in loads and adds; nothing in this class resets it, so ids keep rising
        /// after a clear or reload.
        /// </summary>
        private int maxId;

        public BlockedCallList(BlockedListManager owner)
        {
            this.owner = owner;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            BlockedCallContent content = new BlockedCallContent();
            content.BlockedList = GetRecords<BlockedCallRecord>();
            bool done = owner.Device.FileManager.SavePList(BlockedCallListName, content);
            // Changes are accepted only after a successful write, so a failed save keeps them
            // pending for another try.
            if (done) this.AcceptChanges();
            return done;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // Clears first so a reload replaces the list instead of appending to it.
            this.ListClear();
            BlockedCallContent content = owner.Device.FileManager.LoadPList<BlockedCallContent>(BlockedCallListName);
            if (content != null)
            {
                if (content.BlockedList != null)
                {
                    foreach (var record in content.BlockedList)
                    {
                        BlockedCallItem item = new BlockedCallItem(owner, record);
                        if (item.Id > maxId) maxId = item.Id;
                        this.ListAdd(item);
                        // Marks each loaded item unchanged so only later edits count as changes.
                        item.AcceptChanges();
                    }
                }
                return true;
            }
            else
            {
                // When no content comes back, the load still succeeds with an empty list.
                return true;
            }
        }

        public IBlockedCallItem Add(string number, string unCanonNumber)
        {
            BlockedCallItem item = new BlockedCallItem(owner, number, unCanonNumber);
            // New ids continue from maxId: after loading ids 3 and 7, the next Add gets 8 and the
            // one after that 9.
            item.Id = ++maxId;
            this.Add(item);
            return item;
        }

        public IBlockedCallItem Find(int id)
        {
            IBlockedCallItem ret = null;
            // Linear scan returning the first item with the id, or null when none matches.
            foreach (var item in this)
            {
                if (item.Id == id) { ret = item; break; }
            }
            return ret;
        }
    }
    class BlockedCallItem : DeviceObject<BlockedCallRecord>, IBlockedCallItem
    {
        private BlockedListManager owner;
        public BlockedCallItem(BlockedListManager owner, BlockedCallRecord record)
            : base(record)
        {
            this.owner = owner;
        }
        public BlockedCallItem(BlockedListManager owner, string number, string unCanonNumber)
        {
            this.owner = owner;
            this.Record.Number = number;
            this.Record.UnCanonNumber = unCanonNumber;
        }

        /// <summary>
        /// Copies the numbers but not Id, so the target keeps its own identity.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);
            var item = source as IBlockedCallItem;
            if (item != null)
            {
                this.Number = item.Number;
                this.UnCanonNumber = item.UnCanonNumber;
            }
        }
        public int Id
        {
            get { return this.Record.Id; }
            set { Record.Id = value; }
        }

        public string Number
        {
            get { return Record.Number; }
            set { Record.Number = value; }
        }

        public string UnCanonNumber
        {
            get { return Record.UnCanonNumber; }
            set { Record.UnCanonNumber = value; }
        }
    }
}
