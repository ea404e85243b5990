/*
 * Gives device data a shared life cycle of asynchronous load, save and clear tasks, with a sync
 * state that moves through Loading to Loaded or Failed. SyncTasks.LoadTask wraps a subclass's
 * OnLoad so that the state change and the version bump happen in one place, for both ReadSync and
 * the list base ReadSyncDataItemList. ReadWriteSync adds save and clear, plus PrepareSave, where
 * PrepareSaveRoles turns each purpose into load-if-needed, clear, or nothing. The list classes
 * also keep a StatItem whose count and size are recomputed after a successful stat load and
 * flagged dirty after each load or save.
 */
using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>Count and size of one kind of data; dirty until counted.</summary>
    public class StatItem : IStatItem2
    {
        /// <summary>
        /// Public field written by ReadSyncDataItemList: Loading before a stat load, then Loaded or
        /// Failed; it is tracked apart from IsDirtied.
        /// </summary>
        public SyncState statState;

        public StatItem()
        {
            // A new item starts dirty so its count and size count as not yet computed; the list
            // base clears the flag only after counting.
            IsDirtied = true;
        }

        public StatItem(string name, MobileDataType type, int count, long size)
            : this()
        {
            Name = name;
            Type = type;
            Count = count;
            Size = size;
        }

        public string Name { get; set; }
        public MobileDataType Type { get; set; }
        public int Count { get; set; }
        public long Size { get; set; }
        public bool IsDirtied { get; set; }
    }

    /// <summary>What PrepareSave does for a purpose: nothing, load when not loaded, or clear first.</summary>
    internal enum PrepareRole
    {
        None,
        EnsureLoaded,
        Clear
    }

    internal static class PrepareSaveRoles
    {
        /// <summary>
        /// A purpose listed in neither group falls through to None, so PrepareSave hands back a
        /// task built with a true result and CheckSave passes whatever the state.
        /// </summary>
        public static PrepareRole Of(PurposeOfPrepareSave purpose)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.UpdateToDeviceConnectioin:
                case PurposeOfPrepareSave.Normal:
                case PurposeOfPrepareSave.Edit:
                case PurposeOfPrepareSave.GetItems:
                case PurposeOfPrepareSave.LoadRef:
                case PurposeOfPrepareSave.Load:
                case PurposeOfPrepareSave.Save:
                    return PrepareRole.EnsureLoaded;
                case PurposeOfPrepareSave.ClearAndSave:
                case PurposeOfPrepareSave.Overall:
                case PurposeOfPrepareSave.Clear:
                case PurposeOfPrepareSave.PutItems:
                case PurposeOfPrepareSave.ClearToSave:
                case PurposeOfPrepareSave.ClearAll:
                case PurposeOfPrepareSave.Overwrite:
                    return PrepareRole.Clear;
            }
            return PrepareRole.None;
        }
    }

    internal static class SyncTasks
    {
        /// <summary>A task (not started) running onLoad: state Loading, then Loaded (and loaded runs) or Failed.</summary>
        public static AsyncTask LoadTask(Func<AsyncTask, object, bool> onLoad, Action<SyncState> state, Action loaded,
            SyncCompletedHandler completed, object userState)
        {
            // This delegate is the task's work, and its bool becomes the task's result.
            return new AsyncTask(delegate (AsyncTask task, object s)
            {
                state(SyncState.Loading);
                bool ok = false;
                try
                {
                    ok = onLoad(task, s);
                }
                finally
                {
                    // The finally also runs when onLoad throws: ok is still false then, so Failed
                    // is set, loaded is skipped and the exception continues upward, and the state
                    // never stays at Loading.
                    state(ok ? SyncState.Loaded : SyncState.Failed);
                    if (ok)
                        loaded();
                }
                return ok;
            }, null, completed, userState);
        }
    }

    /// <summary>Something loaded from the device by a task: None → Loading → Loaded or Failed.</summary>
    public abstract class ReadSync : IMobileReadSync
    {
        protected SyncState syncState;
        /// <summary>
        /// Counts successful loads and clears, starting at 0, so a caller can compare an old value
        /// with the current one to tell that the data changed.
        /// </summary>
        protected int syncVersion;

        public SyncState SyncState
        {
            get { return syncState; }
            set { syncState = value; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Load is GetLoadTask followed by Start; a caller that must start the task later uses
            // GetLoadTask instead.
            AsyncTask task = GetLoadTask(completed, userState);
            task.Start();
            return task;
        }

        /// <summary>The load task, not started.</summary>
        public AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            // The lambdas let the shared LoadTask write this object's fields; a first successful
            // load moves syncVersion from 0 to 1.
            return SyncTasks.LoadTask(OnLoad, state => syncState = state, () => syncVersion++, completed, userState);
        }

        protected abstract bool OnLoad(AsyncTask task, object userState);
    }

    /// <summary>A ReadSync that also saves, clears, and prepares a save.</summary>
    public abstract class ReadWriteSync : ReadSync, IMobileWriteSync
    {
        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(OnSave, null, completed, userState);
            task.Start();
            return task;
        }

        protected abstract bool OnSave(AsyncTask task, object userState);

        /// <summary>Removes the loaded data; a manager keeping data beside its lists clears it here.</summary>
        protected virtual bool OnClear(AsyncTask task, object userState)
        {
            // By default nothing is removed and the result is success, so ClearWork still marks
            // the data Loaded.
            return true;
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(ClearWork, null, completed, userState);
            task.Start();
            return task;
        }

        private bool ClearWork(AsyncTask task, object userState)
        {
            // On failure both the state and the version stay as they were.
            if (!OnClear(task, userState))
                return false;
            // Emptied data counts as Loaded, so a later PrepareSave with a load role takes the
            // Loaded branch and does not load from the device again.
            syncState = SyncState.Loaded;
            syncVersion++;
            return true;
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // Example: Edit while Failed starts a Load; Edit while Loaded breaks out to the
            // finished true task; Overwrite always clears, whatever the state.
            switch (PrepareSaveRoles.Of(purpose))
            {
                case PrepareRole.EnsureLoaded:
                    if (syncState != SyncState.Loaded)
                        return Load(completed, userState);
                    break;
                case PrepareRole.Clear:
                    return ClearAll(completed, userState);
            }
            return new DummyAsyncTask(true, completed, userState);
        }

        /// <summary>Succeeds when the data is ready to be saved (loaded or cleared).</summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // A None-role purpose always passes; for the load and clear roles this depends on both
            // paths leaving syncState at Loaded when they succeed.
            return new DummyAsyncTask(PrepareSaveRoles.Of(purpose) == PrepareRole.None || syncState == SyncState.Loaded, completed, userState);
        }
    }

    /// <summary>A list loaded by a task, with its statistics.</summary>
    public abstract class ReadSyncDataItemList<T, TI> : DataItemList<T, TI>, IMobileReadSync
        where T : class, TI, IDataItem
        where TI : class
    {
        protected SyncState syncState;
        /// <summary>
        /// Created with the list and so starts dirty.
        /// </summary>
        protected StatItem statItem = new StatItem();

        public SyncState SyncState
        {
            get { return syncState; }
            set { syncState = value; }
        }

        public IStatItem StatItem
        {
            get { return statItem; }
        }

        public SyncState StatState
        {
            get { return statItem.statState; }
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetLoadTask(completed, userState);
            task.Start();
            return task;
        }

        /// <summary>The load task, not started.</summary>
        public AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            // After each successful load the version is raised and the stats are flagged dirty,
            // since the list contents may differ from the last count.
            return SyncTasks.LoadTask(OnLoad, state => syncState = state, delegate
            {
                IncVersion();
                statItem.IsDirtied = true;
            }, completed, userState);
        }

        protected abstract bool OnLoad(AsyncTask task, object userState);

        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            // When the list is already loaded, no device load happens and OnStatLoaded counts the
            // list as it is; otherwise statState goes to Loading and a full Load runs first.
            if (syncState == SyncState.Loaded)
                return new DummyAsyncTask(true, new SyncCompletedHandler(OnStatLoaded) + completed, userState);
            statItem.statState = SyncState.Loading;
            return Load(new SyncCompletedHandler(OnStatLoaded) + completed, userState);
        }

        protected virtual void OnStatLoaded(object sender, SyncCompletedEventArgs e)
        {
            if (e.IsSuccessCompleted)
            {
                long size = 0;
                // Every item adds to Count, but only IFileMedia items add to Size; for example,
                // three items of which two are media of 100 and 250 give Count 3 and Size 350.
                foreach (TI item in this)
                {
                    IFileMedia media = item as IFileMedia;
                    if (media != null)
                        size += media.Size;
                }
                statItem.Count = Count;
                statItem.Size = size;
                statItem.statState = SyncState.Loaded;
                statItem.IsDirtied = false;
            }
            else
            {
                // Count and Size keep their earlier values and IsDirtied is left unchanged.
                statItem.statState = SyncState.Failed;
            }
        }
    }

    /// <summary>A list that is loaded and saved as a whole.</summary>
    public abstract class ReadWriteSyncItemList<T, TI> : ReadSyncDataItemList<T, TI>, IMobileWriteSync
        where T : class, TI, IDataItem
        where TI : class
    {
        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            // A plain Save passes no per-item callback.
            AsyncTask task = GetSaveTask(null, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>The save task, not started; itemCompleted is raised for each item saved.</summary>
        public AsyncTask GetSaveTask(SyncItemCompletedHandler itemCompleted, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(delegate (AsyncTask task, object state)
            {
                bool ok = OnSave(task, state);
                if (ok)
                    statItem.IsDirtied = true;
                if (itemCompleted != null)
                {
                    // The same args, carrying the whole-list result, are shared by every item's
                    // event.
                    SyncCompletedEventArgs e = new SyncCompletedEventArgs(ok ? SyncResult.Success : SyncResult.Failed, 0, null, state);
                    // Items are reported only after OnSave has returned, all with one result, not
                    // as each one is written.
                    foreach (TI item in this)
                        itemCompleted(this, new SyncItemCompletedEventArgs(e, (IDataItem)item));
                }
                return ok;
            }, null, completed, userState);
        }

        protected abstract bool OnSave(AsyncTask task, object userState);
    }
}
