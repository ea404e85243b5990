/*
 * Manages a backup device's contact data as four lists (accounts, groups, property labels and
 * contacts), each created with this manager as its owner. Loading combines the lists' load tasks
 * into one task and records in SyncState whether it succeeded. PrepareSave then reads that state
 * to decide whether a reload is needed, and clearing empties all four lists at once. The sync
 * version and statistics are derived from the lists rather than stored here.
 */
using System;

using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup
{
    partial class ContactManager : IContactManager
    {
        BackupDevice device;
        ContactList   contactList;
        ContactGroupList groupList;
        ContactAccountList accountList;
        ContactPropertyLabelList labelList;
        SyncState     syncState;

        public ContactManager(BackupDevice device)
        {
            this.device = device;
            this.contactList = new ContactList(this);
            this.groupList = new ContactGroupList(this);
            this.accountList = new ContactAccountList(this);
            this.labelList = new ContactPropertyLabelList(this);
        }

        #region IContactManager members

        public IContactList Contacts
        {
            get { return contactList; }
        }

        public IContactGroupList Groups
        {
            get { return groupList; }
        }

        public IContactAccountList Accounts
        {
            get { return accountList; }
        }

        public IContactPropertyLabelList Labels
        {
            get { return labelList; }
        }

        public ContactCapacitabilities Capacitabilities
        {
            get { return ContactCapacitabilities.All; }
        }

        #endregion

        #region IMobileReadSync members

        public IAsyncTask Load(SyncCompletedHandler callback, Object userState)
        {
            // Sub-tasks are added in the order accounts, groups, labels, then contacts, and
            // OnLoaded is passed as the internal completion handler alongside the caller's
            // callback.
            MultiAsyncTask task = new MultiAsyncTask(new SyncCompletedHandler(OnLoaded), callback,
                null, userState);
            task.Add(accountList.GetLoadTask(null, null));
            task.Add(groupList.GetLoadTask(null, null));
            task.Add(labelList.GetLoadTask(null, null));
            task.Add(contactList.GetLoadTask(null, null));
            task.Start();

            return task;
        }

        /// <summary>
        /// Only a Success result marks the data Accepted. Any other result leaves it PendingAccept,
        /// so a later PrepareSave for a device update reloads.
        /// </summary>
        void OnLoaded(Object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                syncState = SyncState.Accepted;
                return;
            }
            syncState = SyncState.PendingAccept;
        }
        #endregion

        #region IMobileWriteSync members

        /// <summary>
        /// Clearing happens at once rather than in a task: the lists are emptied, the state is
        /// marked Accepted, and a dummy task created as already successful is returned.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            accountList.Clear();
            contactList.ListClear();
            groupList.ListClear();
            labelList.Clear();

            this.syncState = SyncState.Accepted;

            return new DummyAsyncTask(true, callback, userState);
        }

        #endregion

        #region IMobilePrepareSaveSync member

        /// <summary>
        /// Backup needs no preparation, and a device update reloads only when the data is not yet
        /// Accepted. ClearAndSave clears everything first, and any other purpose throws.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, Object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Backup:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.UpdateToDeviceConnectioin:
                    if (this.SyncState == SyncState.Accepted)
                        return new DummyAsyncTask(true, completed, userState);
                    else
                        return Load(completed, userState);
                case PurposeOfPrepareSave.ClearAndSave:
                    return this.ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, Object userState)
        {
            // No save check is offered here, so callers get null instead of a task.
            return null;
        }
        #endregion

        #region IMobileRefSync members

        public BackupDevice Device
        {
            get { return this.device; }
        }

        public SyncState SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            // Sum of the four lists' versions; for example, versions 1, 2, 0 and 5 give 8.
            get { return accountList.SyncVersion + groupList.SyncVersion + labelList.SyncVersion + contactList.SyncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Load | MobileSyncSupports.ClearAll; }
        }

        #endregion

        #region IMobileStatistics members

        /// <summary>
        /// Statistics come from the contact list alone, so groups, accounts and labels are not
        /// counted.
        /// </summary>
        public IStatItem StatItem
        {
            get { return this.contactList.StatItem; }
        }

        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            return contactList.LoadStat(completed, userState);
        }
        #endregion
    }
}
