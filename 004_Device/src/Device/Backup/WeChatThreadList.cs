/*
 * Keeps the WeChat backup as a tree of live objects: thread list, threads, message lists,
 * messages, attachment lists and attachments, each wrapping its serializable record. OnLoad reads
 * the whole tree from one plist, WeChatMessages.list, through the device's FileManager and
 * rebuilds it from the top down. OnSave walks the tree, writes each level's record array into its
 * parent's record, then saves the same file. Children keep a reference to their parent, so an
 * attachment can reach the FileManager through message, thread and manager. Save on a single
 * thread, message or contact does no writing of its own; persistence goes through the list's
 * OnSave.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
    #region WeChatManager
    /// <summary>
    /// Top-level list of threads for one WeChatManager; the manager also holds the account data
    /// that LoadContent fills and OnSave reads.
    /// </summary>
    internal class WeChatThreadList : BaseMsgThreadList<WeChatThread, IWeChatThread>, IWeChatThreadList
    {
        /// <summary>
        /// Name handed to both LoadPList and SavePList, so load and save always target the same
        /// file.
        /// </summary>
        private const string WeChatMsgListName = "WeChatMessages.list";
        private WeChatManager owner;
        internal WeChatThreadList(WeChatManager owner)
        {
            this.owner = owner;
        }

        private void LoadContent(Serialization.WeChatContent content)
        {
            // Clearing first makes a reload replace the current threads instead of appending; with
            // null content the list stays empty and the account is left untouched.
            this.ListClear();
            if (content != null)
            {
                this.owner.SetWeChatAccount(content.Account, content.PhoneNumber);
                this.owner.Account.Name = content.AccountName;
                foreach (var record in content.Threads)
                {
                    WeChatThread thread = new WeChatThread(this.owner, record);
                    base.ListAdd(thread);
                    // Messages are built after their thread is in the list, and attachments after
                    // their message, so each child is created with an already-constructed parent.
                    foreach (var msgRecord in record.Items)
                    {
                        WeChatMsgItem msg = new WeChatMsgItem(thread, msgRecord);
                        thread.Items.ListAdd(msg);
                        // AcceptChanges runs on every loaded message and attachment as soon as it
                        // is added; the thread's own call comes only after all its messages are
                        // in.
                        msg.AcceptChanges();
                        foreach (var attachmentRecord in msgRecord.Attachments)
                        {
                            WeChatAttachment attachment = new WeChatAttachment(msg, attachmentRecord);
                            msg.Attachments.ListAdd(attachment);
                            attachment.AcceptChanges();
                        }
                    }
                    thread.AcceptChanges();
                }
            }
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // LoadPList deserializes into WeChatContent and the result goes straight to
            // LoadContent, which handles null; OnLoad reports true either way.
            var content = this.owner.Device.FileManager.LoadPList<Serialization.WeChatContent>(WeChatMsgListName);    
            this.LoadContent(content);

            return true;    
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            var content = new Serialization.WeChatContent();
            content.Account = this.Owner.Account.Id;
            content.PhoneNumber = this.Owner.Account.PhoneNumber;
            content.AccountName = this.Owner.Account.Name;
            // The thread records come from the list itself. The loop below then fills each thread
            // record's Items and each message record's Attachments from the live child lists, so
            // the nested arrays are rebuilt on every save.
            content.Threads = base.GetRecords<Serialization.WeChatThreadRecord>();

            using (var enm = this.GetEnumerator())
            {
                while (enm.MoveNext())
                {
                    WeChatThread thread = enm.Current as WeChatThread;
                    thread.Record.Items = thread.Items.GetRecords<Serialization.WeChatMsgRecord>();
                    foreach (WeChatMsgItem msg in thread.Items)
                    {
                        msg.Record.Attachments = msg.Attachments.GetRecords<Serialization.WeChatAttachmentRecord>();
                    }
                }
            }

            // AcceptChanges is skipped when SavePList returns false, so a failed save leaves the
            // tree's state as it was before the call.
            bool result = this.owner.Device.FileManager.SavePList(WeChatMsgListName, content);
            if (result)
            {
                this.AcceptChanges();
            }
            return result;
        }

        /// <summary>
        /// Linear search by thread Id (the record's UID), compared ordinally and ignoring case. It
        /// returns the first match, or null when nothing matches; for example "AbC" finds a thread
        /// whose Id is "abc".
        /// </summary>
        public IWeChatThread Find(string chatid)
        {
            using (var enm = this.GetEnumerator())
            {
                while (enm.MoveNext())
                {
                    WeChatThread thread = enm.Current as WeChatThread;
                    if (string.Equals(thread.Id, chatid, StringComparison.OrdinalIgnoreCase))
                        return thread;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates an empty thread whose numbers are appended to the record's numberInfos and whose
        /// Time is lastTime. It goes through Add, whereas the loader uses ListAdd.
        /// </summary>
        public IMsgThread Add(string[] numbers, DateTime lastTime)
        {
            WeChatThread thread = new WeChatThread(this.owner);
            thread.Record.numberInfos.Add(numbers);
            thread.Time = lastTime;
            this.Add(thread);
            return thread;
        }

        public WeChatManager Owner
        {
            get { return this.owner; }
        }

        // IMsgThreadList
        IMsgThread IMsgThreadList.Find(string[] numbers)
        {
            // The explicit interface members forward to the base list, exposing WeChat threads as
            // plain IMsgThread values.
            return base.Find(numbers);
        }
        // IMobileList<IMsgThread> 
        bool IMobileList<IMsgThread>.Remove(IMsgThread item)
        {
            return base.Remove(item);
        }
        IMsgThread IMobileList<IMsgThread>.this[int index]
        {
            get { return base[index]; }
        }
    }


    /// <summary>
    /// Messages of one thread; autoId tracks the largest message Id seen, so new messages get Ids
    /// above every existing one.
    /// </summary>
    internal class WeChatMsgItemList : BaseMsgItemList<WeChatMsgItem, IWeChatMsgItem>, IWeChatMsgItemList
    {
        private WeChatThread thread;
        private int autoId;
        internal WeChatMsgItemList(WeChatThread thread)
        {
            this.thread = thread;
        }

        /// <summary>
        /// Linear search on ServerId that returns the first message with an equal value, or null;
        /// messages sharing a ServerId cannot be told apart here.
        /// </summary>
        public IWeChatMsgItem Find(long serverId)
        {
            using (var enm = this.GetEnumerator())
            {
                while (enm.MoveNext())
                {
                    WeChatMsgItem msg = enm.Current as WeChatMsgItem;
                    if (msg.ServerId == serverId)
                        return msg;
                }
            }
            return null;
        }

        public IMsgItem Add(string number, string body)
        {
            // Convenience overload: the type is fixed to MsgType.Sms and the time is the local
            // DateTime.Now.
            return this.Add(MsgType.Sms, number, body, DateTime.Now);
        }

        public IWeChatMsgItem Add(MsgType type, string number, string body, DateTime time)
        {
            WeChatMsgItem item = new WeChatMsgItem(this.thread, type, number, body, time);
            // The Id is assigned before Add, so when OnAddItem later sees it, it already equals
            // autoId and leaves the counter unchanged.
            item.Id = ++this.autoId;
            this.Add(item);
            return item;
        }

        protected override void OnAddItem(WeChatMsgItem item)
        {
            // Raises autoId to the largest Id of any item the base list passes to this hook. For
            // example, after items with Ids 3 and 7 pass through, autoId is 7 and the next Add
            // assigns 8; a smaller Id never lowers it.
            if (item.Id > this.autoId) this.autoId = item.Id;
        }

        public WeChatThread Owner
        {
            get { return this.thread; }
        }

        bool IMobileList<IMsgItem>.Remove(IMsgItem item)
        {
            return base.Remove(item);
        }
        IMsgItem IMobileList<IMsgItem>.this[int index]
        {
            get { return base[index]; }
        }
    }


    /// <summary>
    /// One conversation; both constructors create the message list with this thread as owner, so
    /// Items is never null.
    /// </summary>
    internal class WeChatThread : BaseMsgThread<Serialization.WeChatThreadRecord>, IWeChatThread
    {
        private WeChatManager owner;
        private WeChatMsgItemList items;

        internal WeChatThread(WeChatManager owner)
        {
            this.owner = owner;
            this.items = new WeChatMsgItemList(this);
        }

        internal WeChatThread(WeChatManager owner, Serialization.WeChatThreadRecord record)
            : base(record)
        {
            this.owner = owner;
            this.items = new WeChatMsgItemList(this);
        }

        /// <summary>
        /// Copies whatever base.Assign copies, then HeadImage, but only when the source is an
        /// IWeChatThread.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);
            IWeChatThread thread = source as IWeChatThread;
            if (thread != null)
            {
                this.HeadImage = thread.HeadImage;
            }
        }

        /// <summary>
        /// Starts an AsyncTask holding only the callback and state; nothing is loaded here, since
        /// messages are filled in by the thread list's load.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(completed, userState);
            task.Start();
            
            return task;
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            // No per-thread write is made: a DummyAsyncTask is created with false and this thread,
            // and thread data is written by the thread list's OnSave.
            return new DummyAsyncTask(false, completed, userState, this);
        }

        // IWeChatThread
        public string Id
        {
            // The thread Id is stored as the record's UID, which is also the key that Find
            // compares.
            get { return this.Record.UID; }
            set { this.Record.UID = value; }
        }

        public string StrRes
        {
            get { return this.Record.StrRes; }
            set { this.Record.StrRes = value; }
        }

        public byte[] ByteRes
        {
            // Maps to the record field ByRes.
            get { return this.Record.ByRes; }
            set { this.Record.ByRes= value; }
        }

        public string[] HeadImage
        {
            get { return this.Record.HeadImage; }
            set { this.Record.HeadImage = value; }
        }

        public WeChatManager Owner
        {
            get { return this.owner; }
        }

        public WeChatMsgItemList Items
        {
            get { return this.items; }
        }

        // IMsgThread
        IMsgItemList IMsgThread.Items
        {
            get { return this.items; }
        }
    }


    /// <summary>
    /// One message. Its record holds the data, and every constructor creates the attachment list
    /// with this message as owner.
    /// </summary>
    internal class WeChatMsgItem : DataItem<Serialization.WeChatMsgRecord>, IWeChatMsgItem
    {
        private WeChatThread thread;
        private WeChatAttachmentList attachments;
        internal WeChatMsgItem(WeChatThread thread)
        {
            this.attachments = new WeChatAttachmentList(this);
            this.thread = thread;
        }

        internal WeChatMsgItem(WeChatThread thread, Serialization.WeChatMsgRecord record)
            : base(record)
        {
            this.thread = thread;
            this.attachments = new WeChatAttachmentList(this);
        }

        internal WeChatMsgItem(WeChatThread thread, MsgType type, string number, string body, DateTime time)
            : this(thread)
        {
            this.Number = number;
            this.Body = body;
            this.MsgType = type;
            this.Time = time;
        }

        public void Assign(object source)
        {
            // Two passes: any IMsgItem supplies the common fields, and a source that is also an
            // IWeChatMsgItem adds Id, TableId, ServerId and MsgType. Copying from a WeChat message
            // therefore also copies its Id.
            IMsgItem msgItem = source as IMsgItem;
            if (msgItem != null)
            {
                this.Number = msgItem.Number;
                this.Body = msgItem.Body;
                this.Time = msgItem.Time;
                this.SendState = msgItem.SendState;
                this.Read = msgItem.Read;
                this.ContactName = msgItem.ContactName;
            }
            
            IWeChatMsgItem wxMsgItem = source as IWeChatMsgItem;
            if (wxMsgItem != null)
            {
                this.Id = wxMsgItem.Id;
                this.TableId = wxMsgItem.TableId;
                this.ServerId = wxMsgItem.ServerId;
                this.MsgType = wxMsgItem.MsgType;
            }
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState, this);
        }

        public WeChatThread Thread
        {
            get { return this.thread; }
        }

        public int Id
        {
            get { return this.Record.Id; }
            set { this.Record.Id = value; }
        }

        public string ThreadId
        {
            // Not stored in the record; it is read from the owning thread each time, so it follows
            // changes to the thread's Id.
            get { return this.thread.Id; }
        }

        public int TableId
        {
            get { return this.Record.TableId; }
            set { this.Record.TableId = value; }
        }

        public long ServerId
        {
            get { return this.Record.ServerId; }
            set { this.Record.ServerId = value; }
        }

        public DateTime Time
        {
            get { return this.Record.Time; }
            set { this.Record.Time = value; }
        }

        public string Body
        {
            // Body is stored in the record's Content field.
            get { return this.Record.Content; }
            set { this.Record.Content = value; }
        }

        public MsgType MsgType
        {
            get { return this.Record.MsgType; }
            set { this.Record.MsgType = value; }
        }

        public MsgNoticeType NoticeType
        {
            get { return this.Record.NoticeType; }
            set { this.Record.NoticeType = value; }
        }

        public string Number
        {
            get { return this.Record.Number; }
            set { this.Record.Number = value; }
        }

        public string ContactName
        {
            get { return this.Record.ContactName; }
            set { this.Record.ContactName = value; }
        }

        public string ToNumber
        {
            get { return this.Record.ToNumber; }
            set { this.Record.ToNumber = value; }
        }

        public string ToName
        {
            get { return this.Record.ToName; }
            set { this.Record.ToName = value; }
        }

        IAttachmentList IMsgItem.Attachments
        {
            get
            {
                return this.attachments;
            }
        }
        public WeChatAttachmentList Attachments
        {
            get
            {
                return this.attachments;
            }
        }

        // IMsgItem
        public SmsSendState SendState
        {
            get { return this.Record.SendState; }
            set { this.Record.SendState = value; }
        }
        public bool Read
        {
            get { return this.Record.Read; }
            set { this.Record.Read = value; }
        }
    }
    /// <summary>
    /// A file attached to a message. Its record carries Path and PreviewPath alongside LocalPath
    /// and LocalThumb, and several properties here are views onto those fields.
    /// </summary>
    internal class WeChatAttachment : FileMedia<Serialization.WeChatAttachmentRecord>, IWeChatAttachment
    {
        private WeChatMsgItem owner;
        
        private const string basicPath = "WeChatAttachments";
        public WeChatAttachment(WeChatMsgItem msgItem)
        {
            this.owner = msgItem;
        }
        public WeChatAttachment(WeChatMsgItem msgItem, string title, string fileName, string mimeType, MediaType mediaType)
            : base(fileName)
        {
            this.owner = msgItem;
            this.Record.Title = title;
            // When no media type is given, it is derived from the MIME type if one is present,
            // else from the file name; a type the caller supplies is kept as is.
            if (mediaType == MediaType.None)
            {
                if (!string.IsNullOrEmpty(mimeType))
                {
                    mediaType = MediaTypeHelper.MediaTypeByMimeType(mimeType);
                }
                else
                {
                    mediaType = MediaTypeHelper.MediaTypeByFileName(fileName);
                }
            }
            this.Record.MimeType = mimeType;
            this.Record.MediaType = mediaType;
            if (!string.IsNullOrEmpty(fileName))
            {
                // Each attachment gets its own folder named by a new GUID in N format (32 hex
                // digits, no dashes), so same-named files do not collide. For example, FileName
                // photo.jpg gives WeChatAttachments/<guid>/photo.jpg. With an empty fileName no
                // Path is set.
                this.Record.Path = UnixPath.Combine(basicPath, Guid.NewGuid().ToString("N"), this.Record.FileName);
            }
        }

        public WeChatAttachment(WeChatMsgItem msgItem, Serialization.WeChatAttachmentRecord newRecord)
            : base(newRecord)
        {
            this.owner = msgItem;
        }

        public override void Assign(object src)
        {
            // Besides the base copy, Path and PreviewPath come across only from an
            // IWeChatAttachment source.
            base.Assign(src);
            IWeChatAttachment attachment = src as IWeChatAttachment;
            if (attachment != null)
            {
                this.Record.Path = attachment.Path;
                this.Record.PreviewPath = attachment.PreviewPath;
            }
        }

        public Image GetThumbnailImage(Size resolution)
        {
            Image image = null;
            // Nothing is tried unless the local thumbnail or the local file exists. The thumbnail
            // is tried first, and the full file is used as a fallback only for image media; the
            // result is null when neither yields an image.
            if (File.Exists(this.Record.LocalThumb) || File.Exists(this.Record.LocalPath))
            {
                image = new FileMediaHelper(this.Record.LocalThumb).GetThumbnailImage(resolution);
                if (image == null && this.MediaType == MediaType.Image)
                {
                    image = new FileMediaHelper(this.Record.LocalPath).GetThumbnailImage(resolution);
                }
            }
            return image;
        }

        public override FileManager FileManager
        {
            // Reaches the FileManager through message, thread and manager, so the attachment must
            // have an owner whose thread is set.
            get { return this.owner.Thread.Owner.Device.FileManager; }
        }
   
        public WeChatMsgItem MsgItem
        {
            get { return this.owner; }
        }

        // IWeChatAttachment
        public string Thumbpath
        {
            // Thumbpath and LocalPreviewPath both read the record's LocalThumb.
            get { return this.Record.LocalThumb; }
            set { this.Record.LocalThumb = value; }
        }

        //BaseMedia
        public long LocalFileSize
        {
            get
            {
                try
                {
                    // Returns 0 for an empty path, a missing file or any exception while reading
                    // file info, so callers cannot tell those cases from an empty file.
                    if (!string.IsNullOrEmpty(this.LocalPath))
                    {
                        FileInfo fileInfo = new FileInfo(this.LocalPath);
                        if (fileInfo.Exists)
                        {
                            return fileInfo.Length;
                        }
                    }
                    return 0;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public string LocalPath
        {
            get { return this.Record.LocalPath; }
            set { this.Record.LocalPath = value; }
        }
        public string PreviewPath
        {
            get { return this.Record.PreviewPath; }
            set { this.Record.PreviewPath = value; }
        }
        public string LocalPreviewPath
        {
            get
            {
                return this.Record.LocalThumb;
            }
        }
        public string UID
        {
            // Attachments have no UID: the getter always returns an empty string, and setting it
            // throws NotSupportedException.
            get
            {
                return string.Empty;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public int Id
        {
            get
            {
                return this.Record.Id;
            }
            set
            {
                this.Record.Id = value;
            }
        }

        object IObjectIdKeyDataItem.Id
        {
            get
            {
                // The object-keyed Id is the same int as Id, returned boxed.
                return this.Record.Id;
            }
        }

        public string Extension
        {
            get
            {
                return this.Record.Extension;
            }
            set
            {
                this.Record.Extension = value;
            }
        }
        public string FileName
        {
            get
            {
                return this.Record.FileName;
            }
            set
            {
                this.Record.FileName = value;
            }
        }
    }


    /// <summary>
    /// Attachments of one message. Add builds each attachment with this list's owner, so its path
    /// and media type are set by the full constructor.
    /// </summary>
    internal class WeChatAttachmentList : BaseAttachmentList<WeChatAttachment, IWeChatAttachment>, IWeChatAttachmentList
    {
        private WeChatMsgItem owner;

        public WeChatAttachmentList(WeChatMsgItem owner)
        {
            this.owner = owner;
        }

        public IAttachment Add(string title, string fileName, string mimeType, MediaType mediaType)
        {
            WeChatAttachment attachment = new WeChatAttachment(this.owner, title, fileName, mimeType, mediaType);
            this.Add(attachment);
            return attachment;
        }

        public WeChatMsgItem Owner
        {
            get { return this.owner; }
        }

        IAttachment IAttachmentList.Find(object id)
        {
            return base.Find(id);
        }

        bool IMobileList<IAttachment>.Remove(IAttachment item)
        {
            return base.Remove(item);
        }
        IAttachment IMobileList<IAttachment>.this[int index]
        {
            get { return base[index]; }
        }
    }
    #endregion WeChatManager

    #region WeChatContactManager

    /// <summary>
    /// A WeChat contact backed by its record. Several properties rename record fields: Account
    /// reads Name, CertificationFlag maps to Flag and EncodeUserName to EncodeName.
    /// </summary>
    internal class WeChatContactItem : DataItem<Serialization.WeChatContactRecord>, IWeChatContactItem
    {
        private WeChatManager wechatManager;
        internal WeChatContactItem(WeChatManager manager)
        {
            this.wechatManager = manager;
        }

        internal WeChatContactItem(WeChatManager manager, Serialization.WeChatContactRecord record)
            : base(record)
        {
            this.wechatManager = manager;
        }

        internal WeChatContactItem(WeChatManager manager, string wechatid, string userName, WechatContactType type, int flag, string encodename)
            :this(manager)
        {
            this.WeChatId = wechatid;
            this.UserName = userName;
            this.Type = type;
            this.CertificationFlag = flag;
            this.EncodeUserName = encodename;
        }

        public void Assign(object source)
        {
            // Copies only the five writable fields; Id, Account, Alias, Description and HeadImages
            // keep their current values.
            IWeChatContactItem contact = source as IWeChatContactItem;
            if (contact != null)
            {
                this.WeChatId = contact.WeChatId;
                this.UserName = contact.UserName;
                this.Type = contact.Type;
                this.CertificationFlag = contact.CertificationFlag;
                this.EncodeUserName = contact.EncodeUserName;
            }
        }

        /// <summary>
        /// Save and GetSaveTask both return a DummyAsyncTask created with false; GetSaveTask
        /// exposes it as an AsyncTask for internal callers.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState, this);
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState, this);
        }

        public int Id
        {
            get { return this.Record.Id; }
            set
            {
                this.Record.Id = value;
            }
        }
    

        /// <summary>
        /// Account, Alias, Description and HeadImages are read-only views of the record and can
        /// only be changed through the record itself.
        /// </summary>
        public string Account
        {
            get { return this.Record.Name; }
        }

        public string Alias
        {
            get { return this.Record.Alias; }
        }

        public string Description
        {
            get { return this.Record.Description; }
        }

        public string[] HeadImages
        {
            get { return this.Record.HeadImages; }
        }


        // IWeChatContactItem
        public string WeChatId
        {
            get { return this.Record.WeChatId; }
            set
            {
                this.Record.WeChatId = value;
            }
        }

        public string UserName
        {
            get { return this.Record.UserName; }
            set
            {
                this.Record.UserName = value;
            }
        }

        public WechatContactType Type
        {
            get { return this.Record.Type; }
            set { this.Record.Type = value; }
        }

        public int CertificationFlag
        {
            get { return this.Record.Flag; }
            set { this.Record.Flag = value; }
        }

        public string EncodeUserName
        {
            get { return this.Record.EncodeName; }
            set { this.Record.EncodeName = value; }
        }
    }
    #endregion
}
