/*
 * Adapts a message-thread record to the IMsgThread interface for backup data: properties read and
 * write the record directly, with time kept in UTC inside the record and shown in local time. Each
 * instance subscribes OnLoadName to the record's number list InfoInit event when built and again
 * whenever the item changes, so subclasses can resolve names as numbers are initialized. Items and
 * Save are not supported.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Utility;

namespace ZALRELIN.Device.Backup
{
    using ZALRELIN.Device.Backup.Serialization;
    using Device.Backup;

    class BaseMsgThread<T> : DataItem<T>, IMsgThread where T : MsgThreadRecord, new()
    {
        public BaseMsgThread()
        {
            // Both constructors hook the number list of the record they start with.
            Record.numberInfos.InfoInit += new Device.Base.MsgNumberInfoInit(OnLoadName);
        }
        public BaseMsgThread(T record) : base(record)
        {
            Record.numberInfos.InfoInit += new Device.Base.MsgNumberInfoInit(OnLoadName);
        }

        protected override void OnItemChanged(DataItemAction action)
        {
            base.OnItemChanged(action);
            if (action != DataItemAction.None)
            {
                T record = Record;
                if (record != null)
                {
                    // Removing before adding keeps the handler from being added twice to the same
                    // list, since an equal delegate with the same target and method is what gets
                    // removed; when the record has been replaced, the new list gains the handler.
                    record.numberInfos.InfoInit -= new Device.Base.MsgNumberInfoInit(OnLoadName);
                    record.numberInfos.InfoInit += new Device.Base.MsgNumberInfoInit(OnLoadName);
                }
            }
        }

        /// <summary>
        /// Empty hook for subclasses, called through InfoInit with the number the event passes.
        /// </summary>
        protected virtual void OnLoadName(IMsgNumber number)
        {
        }

        public virtual void Assign(object source)
        {
            var thread = source as IMsgThread;
            if (thread != null)
            {
                this.Snippet = thread.Snippet;
                this.Time = thread.Time;
                // DisplayName and ChatName both store Record.ChatName, so the ChatName copied two
                // lines later is the value that stays.
                this.DisplayName = thread.DisplayName;
                this.MessageCount = thread.MessageCount;
                this.ChatName = thread.ChatName;
                this.ChatType = thread.ChatType;
                // Number infos are assigned into the existing list object, so the InfoInit
                // subscription on it is kept.
                this.NumberInfos.Assign(thread.NumberInfos);
            }
            var thread2 = source as IMsgThread2;
            if (thread2 != null)
            {
                // ChatIcon has an empty setter here, so only Hidden actually changes.
                this.ChatIcon = thread2.ChatIcon;
                this.Hidden = thread2.Hidden;
            }
        }

        #region IMsgThread 成员
        public string UID
        {
            get { return Record.UID; }
            set { Record.UID = value; }
        }

        public int MessageCount
        {
            get { return Record.MessageCount; }
            set { Record.MessageCount = value; }
        }

        public int UnReadCount
        {
            get { return Record.UnReadCount; }
            set { Record.UnReadCount = value; }
        }

        public string Snippet
        {
            get { return Record.Snippet; }
            set { Record.Snippet = value; }
        }

        public DateTime Time
        {
            // Record.Time holds UTC; the getter converts to local time and the setter converts
            // back to UTC.
            get { return DateTimeUtility.UtcToLocal(Record.Time); }
            set { Record.Time = DateTimeUtility.LocalToUtc(value); }
        }

        public bool AllRead
        {
            get { return Record.AllRead; }
            set { Record.AllRead = value; }
        }

        public string[] Numbers
        {
            get { return Record.Numbers; }
        }
        public SmsContactName[] Names
        {
            // Names are built from the number list on each read rather than stored.
            get { return Record.numberInfos.ToNames(); }
        }

        /// <summary>
        /// 与 ChatName 对应，可修改
        /// </summary>
        public string DisplayName
        {
            get { return Record.ChatName; }
            set { Record.ChatName = value; }
        }

        IMsgNumberList IMsgThread.NumberInfos
        {
            get { return Record.numberInfos; }
        }

        public MsgNumberList NumberInfos
        {
            get { return Record.numberInfos; }
        }
        public SmsChatType ChatType
        {
            get { return Record.ChatType; }
            set { Record.ChatType = value; }
        }

        public string ChatName
        {
            get { return Record.ChatName; }
            set { Record.ChatName = value; }
        }

        public bool Hidden
        {
            get { return Record.Hidden; }
            set { Record.Hidden = value; }
        }

        public IThumbnailImage ChatIcon
        {
            get { return null; }
            set { }
        }

        IMsgItemList IMsgThread.Items
        {
            // Threads loaded from a backup expose no message list; this throws, as does Save.
            get { throw new NotSupportedException(); }
        }

        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
