/*
 * Represents one SMS conversation thread over a SmsThreadRecord, owning a SmsItemList of its
 * messages and a back reference to the SMSManager. Constructors either wrap an existing record or
 * fill a new one from an id, numbers, a snippet and a local time, which is stored as UTC. Contact
 * names are resolved through the device's contact list, and Assign and AcceptChanges extend the
 * base behaviour to the thread's own fields and its message list.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base.Utility;

namespace ZALRELIN.Device.Backup
{
    internal class SmsThread : BaseMsgThread<SmsThreadRecord>, ISmsThread, ISmsThread2
    {
        #region Contructors

        internal SmsThread(SMSManager owner, SmsThreadRecord record)
            : base(record)
        {
            this.owner = owner;
            // Every constructor creates the item list with this thread as its owner, so Items is
            // never null.
            this.items = new SmsItemList(this);
        }

        internal SmsThread(SMSManager owner, int id, string[] numbers, DateTime lastTime)
        {
            this.owner = owner;
            this.items = new SmsItemList(this);

            this.Record.Id = id;
            // This overload registers all of the thread's numbers at once; the others add a single
            // number.
            this.Record.numberInfos.Add(numbers);
            // The record keeps times in UTC; callers pass local time.
            this.Record.Time = DateTimeUtility.LocalToUtc(lastTime);
        }

        internal SmsThread(SMSManager owner, int id, string number, int contactId, string name, string content, DateTime time)
            : this(owner, id, number, contactId, name, content, time, false)
        {
        }

        internal SmsThread(SMSManager owner, int id, string number, int contactId, string name, string content, DateTime time, bool isAllThread)
        {
            this.owner = owner;
            // Only this constructor can mark the thread as the all-messages thread; every other
            // path leaves the flag false.
            this.isAllThread = isAllThread;
            this.items = new SmsItemList(this);

            this.Record.numberInfos.Add(number);
            this.Record.Id = id;
            this.Record.Snippet = content;
            this.Record.Time = DateTimeUtility.LocalToUtc(time);
        }

        #endregion

        #region Attributes
        internal SMSManager Owner
        {
            get { return this.owner; }
        }

        public bool IsFiltered
        {
            get { return this.Record.IsFiltered; }
            internal set { this.Record.IsFiltered = value; }
        }

        public int Id
        {
            get { return this.Record.Id; }
            internal set { this.Record.Id = value; }
        }

        public SmsItemList Items
        {
            get { return items; }
        }

        ISmsItemList ISmsThread.Items
        {
            get { return this.items; }
        }

        IMsgItemList IMsgThread.Items
        {
            get { return this.items; }
        }

        public bool IsAllThread
        {
            get { return this.isAllThread; }
        }

        #endregion

        protected override void OnLoadName(IMsgNumber number)
        {
            base.OnLoadName(number);
            // The base lookup runs first; a contact found for this number then overrides
            // ContactName with its full name, while an unmatched number keeps whatever the base
            // set.
            IContact contact = owner.Device.ContactManager.Contacts.FindByNumber(number.Number);
            if (contact != null)
            {
                number.ContactName = contact.FullName;
            }
        }

        #region IDataItem members

        public override void AcceptChanges()
        {
            base.AcceptChanges();
            // Accepting changes cascades from the thread record to every message in its list.
            items.AcceptChanges();
        }

        #endregion

        #region IMobileAssignable Members

        public override void Assign(object source)
        {
            base.Assign(source);
            ISmsThread thread = source as ISmsThread;
            if (thread != null)
            {
                // The two interface checks run independently, so a source implementing both
                // supplies the read state and the UID.
                AllRead = thread.AllRead;
                UnReadCount = thread.UnReadCount;
            }

            ISmsThread2 thread2 = source as ISmsThread2;
            if (thread2 != null)
            {
                UID = thread2.UID;
            }
        }

        #endregion

        #region sms sync members

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState);
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState, this);
        }

        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, 
            SyncCompletedHandler completed, out IAsyncTask task)
        {
            task = null;
            return null;
        }

        #endregion

        #region private members

        private SMSManager owner;
        private SmsItemList items;
        private bool isAllThread;
        #endregion
    }
}
