/*
 * Declares the contracts of device data lists, namely load, save, per-item save and the prepare
 * steps, each returning an IAsyncTask, together with the enums these contracts share.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IMobileReadSync
    {
        IAsyncTask Load(SyncCompletedHandler completed, object userState);
    }

    public interface IMobileWriteSync
    {
        IAsyncTask Save(SyncCompletedHandler completed, object userState);
    }

    public interface IMobileItemSync
    {
        IAsyncTask Save(SyncItemCompletedHandler completed, object userState);
    }

    public interface IMobilePrepareSaveSync
    {
        IAsyncTask ClearAll(SyncCompletedHandler callback, object userState);
        IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState);
        IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState);
    }

    public interface IMobileAssignable
    {
    }

    public interface IDataItem
    {
    }

    public interface IObjectIdKeyDataItem
    {
        object Id { get; }
    }

    public interface IStringUIDKeyDataItem
    {
        string UID { get; }
    }

    public interface IRenamableTitledObject
    {
        string Title { get; }
    }

    public interface IMobileList<T> : System.Collections.IEnumerable
    {
        int Count { get; }
        T this[int index] { get; }
        bool Remove(T item);
    }

    /// <summary>
    /// Most names are aliases of four values: None 0, Syncing 1, Synced 2 and Failed 3. Loaded,
    /// Success and Archive all equal Synced, so a switch cannot hold cases for two aliases of one
    /// value, and ToString may return any of the aliases.
    /// </summary>
    public enum SyncState
    {
        None = 0,
        Dirted = None,
        Syncing = 1,
        Loading = Syncing,
        InProgress = Syncing,
        Synced = 2,
        Loaded = Synced,
        Success = Synced,
        Completed = Synced,
        Complete = Synced,
        Accepted = Synced,
        FullRead = Synced,
        Normal = Synced,
        Archive = Synced,
        Failed = 3,
        Error = Failed,
        PendingAccept = Failed,
        NotSync = Failed
    }

    /// <summary>
    /// Values come from position, from Backup 0 through Save 19, so inserting or reordering names
    /// changes every number stored or compared.
    /// </summary>
    public enum PurposeOfPrepareSave
    {
        Backup,
        AfterLoad,
        Add,
        EditItem,
        SyncEmptyData,
        Download,
        UpdateToDeviceConnectioin,
        Normal,
        Edit,
        GetItems,
        LoadRef,
        Load,
        ClearAndSave,
        Overall,
        Clear,
        PutItems,
        ClearToSave,
        ClearAll,
        Overwrite,
        Save
    }

    [Flags]
    public enum MobileSyncSupports
    {
        Load = 1,
        ClearAll = 2,
        Alone = 4,
        Overall = 8,
        NeedsSyncItem = 16,
        NewItemCanSave = 32,
        Both = 64,
        LoadAndSave = 128
    }

    public enum MobileSyncMethods
    {
        Append,
        List,
        Overwrite,
        SyncItem
    }

    public enum DataItemAction
    {
        None = 0,
        Add = 1,
        Insert = Add,
        Create = Add,
        Update = 2,
        Remove = 3,
        Delete = Remove,
        Move = 4,
        Clear = 5
    }

    public enum DataItemState
    {
        /// <summary>
        /// UnChanged and UnModified are the same value as Unchanged.
        /// </summary>
        Unchanged = 0,
        UnChanged = Unchanged,
        UnModified = Unchanged,
        Added = 1,
        Modified = 2,
        Deleted = 3
    }
}
