/*
 * Keeps the in-memory list of call items for one CalllogManager and moves it to and from the
 * Calllogs.list property list through the device's file manager. Loading rebuilds the list from
 * scratch and tracks the highest Id seen, which Add then uses to number new entries. Saving writes
 * every record back and marks the list unchanged only when the write succeeds.
 */
using System;

using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base.Utility;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
    partial class CallItemList : ReadWriteSyncItemList<CallItem, ICallItem>, ICallItemList
    {
        CalllogManager owner;

        const string CallListName = "Calllogs.list";

        public CallItemList(CalllogManager owner)
        {
            this.owner = owner;
        }

        #region ReadWriteSyncItemList members

        /// <summary>
        /// Changes are accepted only after SavePList reports success, so a failed save leaves them
        /// pending for the next attempt.
        /// </summary>
        protected override bool OnSave(AsyncTask task, Object userState)
        {
            CalllogContent content = new CalllogContent();
            content.Calllog = this.GetRecords<CalllogRecord>();

            bool result = owner.Device.FileManager.SavePList(CallListName, content);

            if (result)
                this.AcceptChanges();
            return result;
        }

        protected override bool OnLoad(AsyncTask task, Object userState)
        {
            // Clearing the list and zeroing maxId first makes a reload replace the list instead of
            // appending to it. With no file, the list stays empty and new Ids start at 1.
            ListClear();
            maxId = 0;

            CalllogContent content = owner.Device.FileManager.LoadPList<CalllogContent>(CallListName);
            if (content != null)
            {
                if (content.Calllog != null)
                {
                    // Call types from non-Apple devices of unknown platform use a different encoding.
                    bool convertCallType = owner.Device.DeviceInfo.OriginalOSPlatform == MobilePlatformID.Unknown
                        && !String.Equals(owner.Device.DeviceInfo.Manufacturer, "Apple", StringComparison.OrdinalIgnoreCase);

                    foreach (CalllogRecord record in content.Calllog)
                    {
                        if (convertCallType)
                        {
                            switch (record.CallType)
                            {
                                case CallType.Incoming:
                                    record.CallType = CallType.Unanswered;
                                    break;
                                case CallType.Missed:
                                    // Example for converted data: a Missed record with a 42-second
                                    // duration becomes Incoming, while one with 0 seconds stays
                                    // Missed. Call types without a case here, such as Outgoing,
                                    // are left as they are.
                                    record.CallType = record.Duration > 0 ? CallType.Incoming : CallType.Missed;
                                    break;
                                case CallType.Unanswered:
                                    record.CallType = record.Duration > 0 ? CallType.Outgoing : CallType.Unanswered;
                                    break;
                            }
                        }

                        CallItem call = new CallItem(owner, record);
                        ListAdd(call);
                        // Changes are accepted on each loaded item right after it is added, so
                        // data just read from the file is not held as pending edits.
                        call.AcceptChanges();
                        if (call.Id > maxId)
                            maxId = call.Id;
                    }
                }
                return true;
            }
            return true;
        }

        #endregion ReadWriteSyncItemList members

        #region ICallItemList members

        public ICallItem Add(string number, DateTime time, TimeSpan duration, CallType calltype)
        {
            CallItem callItem = new CallItem(owner, number, time, duration, calltype);
            // Ids continue from the highest loaded one: after loading Ids 3 and 7, the next added
            // call gets 8.
            callItem.Id = ++maxId;
            Add(callItem);
            return callItem;
        }

        /// <summary>
        /// Scans the list in order and returns the first item with a matching Id, or null when none
        /// matches.
        /// </summary>
        public ICallItem Find(int id)
        {
            ICallItem item = null;
            foreach (ICallItem cur in this)
            {
                if (cur.Id == id)
                {
                    item = cur;
                    break;
                }
            }
            return item;
        }

        #endregion ICallItemList members

        int maxId;
    }
}
