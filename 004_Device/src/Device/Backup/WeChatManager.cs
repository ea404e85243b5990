/*
 * Holds the WeChat data of a device backup: a manager owning a thread list, a contact list and
 * account details. Loading runs both lists' load tasks together under one MultiAsyncTask, and the
 * manager's SyncState is simply the thread list's state. Contacts are stored in
 * "WeChatContacts.list" through the device's FileManager. The message count is either the cached
 * statistic or a sum over the loaded threads.
 */
using System;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
    class WeChatManager : IWeChatManager
    {
        BackupDevice device;
        WeChatThreadList threads;
        WeChatContactItemList contacts;

        /// <summary>
        /// Account directory; in this code it is only stored and returned.
        /// </summary>
        string accountdir;
        WeChatAccount wechatAccount;

        /// <summary>
        /// An empty account is created up front, so Account is not null before SetWeChatAccount is
        /// called.
        /// </summary>
        public WeChatManager(BackupDevice device)
        {
            this.device = device;
            this.threads = new WeChatThreadList(this);
            this.contacts = new WeChatContactItemList(this);
            wechatAccount = new WeChatAccount();
        }


        #region IMsgResManager 成员

        /// <summary>
        /// Empties both lists at once. Neither list's SyncState is changed here.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            this.threads.ListClear();
            this.contacts.ListClear();
            return new DummyAsyncTask(true, completed, userState);
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.SyncEmptyData:
                    return new DummyAsyncTask(true, completed, userState);

                case PurposeOfPrepareSave.Save:
                    // Reloads only when the thread list is not Loaded; the contact list's state is
                    // not checked.
                    if (this.SyncState == SyncState.Loaded) return new DummyAsyncTask(true, completed, userState);
                    return this.Load(completed, userState);

                case PurposeOfPrepareSave.ClearToSave:
                    return ClearAll(completed, userState);

                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        /// <summary>
        /// The thread list is set to Loading before the tasks start, so SyncState reports Loading
        /// during the load. Each sub-task has no callback of its own; the caller's completed
        /// handler belongs to the combined task.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            //只要没有同步，就需要执行同步任务；
            this.threads.SyncState = SyncState.Loading;
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            task.Add(this.threads.GetLoadTask(null, userState));
            task.Add(this.contacts.GetLoadTask(null, userState));
            task.Start();

            return task;
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        #region IWeChatManager成员

        /// <summary>
        /// Reflects only the thread list; the contact list's state is ignored.
        /// </summary>
        public SyncState SyncState
        {
            get { return threads.SyncState; }
        }

        public BackupDevice Device
        {
            get { return device; }
        }

        /// <summary>
        /// Replaces the account object rather than editing it, so Name and HeadImage go back to
        /// null.
        /// </summary>
        public void SetWeChatAccount(string wechatid, string phonenumber)
        {
            this.wechatAccount = new WeChatAccount();
            this.wechatAccount.Id = wechatid;
            this.wechatAccount.PhoneNumber = phonenumber;
        }

        #endregion

        #region IMsgResManager 成员

        /// <summary>
        /// If the cached statistic is not dirtied, its count is returned. Otherwise items are
        /// summed over the threads, and only once they are loaded. For example, loaded threads with
        /// 3 and 5 items give 8, while an unloaded list gives 0. The recomputed total is not
        /// written back to the cache.
        /// </summary>
        public int MsgCount
        {
           
            //这里返回缓存计算过的值；缓存failure时重新计算
            get
            {
                //首先判断缓存值是否为false；false则直接返回；
                if (!threads.StatItem.IsDirtied) return threads.StatItem.Count;

                //ReCalculate message count
                int totalMsgCount = 0;
                //只有读取完才需要重新计算，否则未读出来之前都是0，且没意义
                if (threads.SyncState == SyncState.Loaded)
                {
                    foreach (WeChatThread thread in this.threads)
                    {
                        totalMsgCount += thread.Items.Count;
                    }
                }
                return totalMsgCount;
            }
        }

        public WeChatThreadList Threads
        {
            get { return this.threads; }
        }

        /// <summary>
        /// Explicit interface form returning the same thread list as the public property.
        /// </summary>
        IMsgThreadList IMsgResManager.Threads
        {
            get { return this.threads; }
        }

        #endregion

        public WeChatContactItemList Contacts
        {
            get { return this.contacts; }
        }

        IWeChatContactItemList IWeChatManager.Contacts
        {
            get { return this.contacts; }
        }

        IWeChatAccount IWeChatManager.Account
        {
            get { return this.wechatAccount; }
        }

        public WeChatAccount Account
        {
            get
            {
                return wechatAccount;
            }
            set
            {
                wechatAccount = value;
            }
        }

        public string AccountDir
        {
            get
            {
                return accountdir;
            }
            set
            {
                accountdir = value;
            }
        }
    }

    class WeChatAccount : IWeChatAccount
    {
        string wechatid;
        string phonenumber;
        string wechatname;
        string headimage;

        public WeChatAccount()
        {

        }

        #region IWeChatAccount 成员

        public string Id
        {
            get
            {
                return wechatid;
            }
            set
            {
                wechatid = value;
            }
        }

        public string PhoneNumber
        {
            get
            {
                return phonenumber;
            }
            set
            {
                phonenumber = value;
            }
        }

        public string Name
        {
            get
            {
                return wechatname;
            }
            set
            {
                wechatname = value;
            }
        }

        public string HeadImage
        {
            get
            {
                return headimage;
            }
            set
            {
                headimage = value;
            }
        }
        #endregion
    }

    class WeChatContactItemList : ReadWriteSyncItemList<WeChatContactItem, IWeChatContactItem>, IWeChatContactItemList
    {
        WeChatManager wechatManager;
        const string ContactListName = "WeChatContacts.list";

        internal WeChatContactItemList(WeChatManager manager)
        {
            this.wechatManager = manager;
        }

        /// <summary>
        /// Clears first, then adds and accepts each record so loading leaves no pending changes.
        /// Null content leaves the list empty.
        /// </summary>
        void LoadContent(WeChatContent content)
        {
            base.ListClear();
            if (content != null)
            {
                foreach (WeChatContactRecord record in content.Contacts)
                {
                    WeChatContactItem contactInfo = new WeChatContactItem(wechatManager, record);
                    ListAdd(contactInfo);
                    contactInfo.AcceptChanges();
                }
            }
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // Reads the contacts file through the owner's device and rebuilds the list; it reports
            // success even when the file is missing.
            WeChatContent content = this.Owner.Device.FileManager.LoadPList<WeChatContent>(ContactListName);
            LoadContent(content);
            return true;
        }

        protected override void OnStatLoaded(object sender, SyncCompletedEventArgs e)
        {
            base.OnStatLoaded(sender, e);
        }

        /// <summary>
        /// Writes every contact record. Changes are accepted only when SavePList returns true, and
        /// that result is returned.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState)
        {
            WeChatContent content = new WeChatContent();
            content.Contacts = GetRecords<WeChatContactRecord>();
            bool ret = this.Owner.Device.FileManager.SavePList(ContactListName, content);
            if (ret)
            {
                AcceptChanges();
            }
            return ret;
        }

        #region IWeChatContactItemList 成员

        IWeChatContactItem IWeChatContactItemList.Find(string userName)
        {
            return this.Find(userName);
        }

        /// <summary>
        /// Case-insensitive, culture-invariant match on UserName, found by a linear scan. Returns
        /// the first match, or null when none matches.
        /// </summary>
        public WeChatContactItem Find(string userName)
        {
            foreach (IWeChatContactItem item in this)
            {
                WeChatContactItem contact = (WeChatContactItem)item;
                if (contact.UserName.Equals(userName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return contact;
                }

            }
            return null;
        }

        protected override void OnItemChanged(DataItemChangeEventArgs e)
        {
            base.OnItemChanged(e);
        }

        /// <summary>
        /// Creates the contact bound to this list's manager and adds it through the base Add, so it
        /// counts as a change until the next successful save.
        /// </summary>
        public WeChatContactItem Add(string wechatid, string userName, WechatContactType type, int flag, string encodename)
        {
            WeChatContactItem contact = new WeChatContactItem(wechatManager, wechatid, userName, type, flag, encodename);
            this.Add(contact);
            return contact;
        }

        IWeChatContactItem IWeChatContactItemList.Add(string wechatid, string userName, WechatContactType type, int flag, string encodename)
        {
            return Add(wechatid, userName, type, flag, encodename);
        }

        #endregion

        public WeChatManager Owner
        {
            get
            {
                return wechatManager;
            }
        }
    }
}
