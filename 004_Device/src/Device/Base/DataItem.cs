/*
 * Keeps records together with their change state and the list that holds them. A DataItem starts
 * as Added, becomes Unchanged on AcceptChanges, and becomes Modified on later edits. Each edit is
 * reported to the item's owner, which DataItemList sets when it attaches the item and clears when
 * it removes it. The list turns those reports, and its own Add, Remove and Clear, into
 * DataItemChangeEventArgs passed to OnItemChanged for subclasses to handle. The list reaches item
 * internals only through IDataItemEntry, and SyncVersion counts changes for callers that compare
 * versions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ZALRELIN.Device
{
    /// <summary>Base of every record kept in a backup list entry.</summary>
    public abstract class DataRecord
    {
    }

    public class DataItemChangeEventArgs : EventArgs
    {
        public DataItemChangeEventArgs(DataItemAction action, IDataItem item)
        {
            Action = action;
            Item = item;
        }

        public DataItemAction Action { get; private set; }
        public IDataItem Item { get; private set; }
    }

    /// <summary>The change counter of a list.</summary>
    internal interface DataItemListInternal
    {
        int SyncVersion { get; }
        void IncVersion();
    }

    /// <summary>What a list needs of its items.</summary>
    internal interface IDataItemEntry
    {
        DataRecord RecordData { get; }
        DataItemState ItemState { get; set; }
        IDataItemOwner Owner { set; }
        void AcceptChanges();
    }

    internal interface IDataItemOwner
    {
        void ItemChanged(IDataItem item, DataItemAction action);
    }

    /// <summary>An item over its record, with its change state (Added until accepted).</summary>
    public class DataItem<T> : IDataItem, IDataItemEntry where T : DataRecord, new()
    {
        private T record;
        private DataItemState itemState = DataItemState.Added;
        private IDataItemOwner owner;

        public DataItem()
        {
            this.record = new T();
        }

        public DataItem(T record)
        {
            this.record = record;
        }

        public virtual T Record
        {
            get { return record; }
            set
            {
                record = value;
                SetModified();
            }
        }

        public DataItemState ItemState
        {
            get { return itemState; }
        }

        public virtual void AcceptChanges()
        {
            itemState = DataItemState.Unchanged;
        }

        /// <summary>Marks an unchanged item modified and tells its list.</summary>
        public void SetModified()
        {
            // Added and Deleted are kept as they are, so an item edited before it is first
            // accepted stays Added and is still treated as new. The list is told about the edit in
            // every case.
            if (itemState == DataItemState.Unchanged)
                itemState = DataItemState.Modified;
            OnItemChanged(DataItemAction.Update);
        }

        protected virtual void OnItemChanged(DataItemAction action)
        {
            // Items that are not in a list, or that were removed from one, have no owner and
            // report nothing.
            if (owner != null)
                owner.ItemChanged(this, action);
        }

        DataRecord IDataItemEntry.RecordData
        {
            get { return Record; }
        }

        DataItemState IDataItemEntry.ItemState
        {
            get { return itemState; }
            set { itemState = value; }
        }

        IDataItemOwner IDataItemEntry.Owner
        {
            set { owner = value; }
        }
    }

    /// <summary>A data item that can take the values of another device's item.</summary>
    public class DeviceObject<T> : DataItem<T>, IMobileAssignable where T : DataRecord, new()
    {
        public DeviceObject()
        {
        }

        public DeviceObject(T record)
            : base(record)
        {
        }

        public virtual void Assign(object source)
        {
            // Only the state changes here: any non-null source other than this item marks the item
            // modified and notifies its list.
            if (source != null && !ReferenceEquals(source, this))
                SetModified();
        }
    }

    /// <summary>
    /// The items of one kind. Add/Remove/Clear are tracked (state and change events);
    /// ListAdd/ListClear are the silent forms loaders use.
    /// </summary>
    public class DataItemList<T, TI> : IMobileList<TI>, IEnumerable<TI>, DataItemListInternal, IDataItemOwner
        where T : class, TI, IDataItem
        where TI : class
    {
        private readonly List<T> items = new List<T>();
        private int syncVersion;

        public int Count
        {
            get { return items.Count; }
        }

        public T this[int index]
        {
            get { return items[index]; }
        }

        TI IMobileList<TI>.this[int index]
        {
            get { return items[index]; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public void IncVersion()
        {
            // Interlocked keeps concurrent increments from being lost.
            Interlocked.Increment(ref syncVersion);
        }

        public void Add(T item)
        {
            // Add forces Added even on an item that was accepted before, whereas ListAdd keeps the
            // item's state and raises no change event.
            Entry(item).ItemState = DataItemState.Added;
            Attach(item);
            OnItemChanged(new DataItemChangeEventArgs(DataItemAction.Add, item));
        }

        public void ListAdd(T item)
        {
            Attach(item);
        }

        private void Attach(T item)
        {
            items.Add(item);
            // Setting the owner lets later edits of the item reach OnItemChanged as Update.
            Entry(item).Owner = this;
            OnAddItem(item);
        }

        /// <summary>Reorders the items (stable) without marking anything changed.</summary>
        protected void Sort(Comparison<T> comparison)
        {
            // OrderBy is stable, so items that the comparison calls equal keep their order; the
            // list is rebuilt in place and no event is raised.
            T[] sorted = items.OrderBy(item => item, Comparer<T>.Create(comparison)).ToArray();
            items.Clear();
            items.AddRange(sorted);
        }

        public void ListClear()
        {
            // Unlike Clear, ListClear changes neither the items' state nor their owner and raises
            // no event.
            items.Clear();
        }

        public void Clear()
        {
            foreach (T item in items)
                Forget(item);
            items.Clear();
            OnItemChanged(new DataItemChangeEventArgs(DataItemAction.Clear, null));
        }

        public bool Remove(TI item)
        {
            T entry = item as T;
            // An item of another type, or one that is not in the list, returns false and nothing
            // changes.
            int index = entry == null ? -1 : items.IndexOf(entry);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T item = items[index];
            items.RemoveAt(index);
            Forget(item);
            OnItemChanged(new DataItemChangeEventArgs(DataItemAction.Remove, item));
        }

        private void Forget(T item)
        {
            IDataItemEntry entry = Entry(item);
            // Clearing the owner stops edits to a removed item from raising events on this list.
            entry.ItemState = DataItemState.Deleted;
            entry.Owner = null;
        }

        /// <summary>Accepts every item's changes.</summary>
        public virtual void AcceptChanges()
        {
            foreach (T item in items)
                Entry(item).AcceptChanges();
        }

        /// <summary>The live records of the items, in list order.</summary>
        public R[] GetRecords<R>() where R : DataRecord
        {
            R[] records = new R[items.Count];
            for (int i = 0; i < records.Length; i++)
                records[i] = (R)Entry(items[i]).RecordData;
            return records;
        }

        protected virtual void OnAddItem(T item)
        {
        }

        protected virtual void OnItemChanged(DataItemChangeEventArgs e)
        {
        }

        void IDataItemOwner.ItemChanged(IDataItem item, DataItemAction action)
        {
            OnItemChanged(new DataItemChangeEventArgs(action, item));
        }

        private static IDataItemEntry Entry(T item)
        {
            return (IDataItemEntry)item;
        }

        public IEnumerator<TI> GetEnumerator()
        {
            // Enumerates a snapshot, so the list can be changed inside a foreach without an
            // exception.
            foreach (T item in items.ToArray())
                yield return item;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
