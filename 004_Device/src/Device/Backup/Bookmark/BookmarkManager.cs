/*
 * Manages a backup's browser bookmarks: the manager owns one BookmarkList, loads it before edits,
 * clears it in memory and forwards statistics to it. Each Bookmark wraps a record with title, URL,
 * parent, type and position fields and reaches files through the device's file manager.
 */
using System;
using System.Xml.Serialization;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
    using Serialization;

    class BookmarkManager : IBrowserMarkManager
    {
        private BackupDevice device;
        private BookmarkList bookmarksList;
        public BookmarkManager(BackupDevice device)
        {
            this.device = device;
            bookmarksList = new BookmarkList(this);
        }

        public BackupDevice Device
        {
            get { return device; }
        }

        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState) 
        {
            // OnClear is combined ahead of the caller's callback, so when the task reports
            // completion the list is emptied before the caller is notified; with a null callback
            // only OnClear remains in the chain.
            return new DummyAsyncTask(true, new SyncCompletedHandler(OnClear) + callback, userState);
        }

        private void OnClear(object sender, SyncCompletedEventArgs e) 
        {
            // Empties the list in memory and marks it Completed with a new version, so it reads as
            // loaded and empty; no file is written here.
            this.bookmarksList.ListClear();
            bookmarksList.SyncState = SyncState.Completed;
            bookmarksList.IncVersion();
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // Add completes at once; Edit loads the list unless it is already Completed; Clear
            // goes through ClearAll; any other purpose throws.
            switch (purpose)
            {
                case PurposeOfPrepareSave.Add:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Edit:
                    if (this.bookmarksList.SyncState == SyncState.Completed) return new DummyAsyncTask(true, completed, userState);
                    return this.bookmarksList.Load(completed, userState);
                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // Nothing is checked before saving; callers receive null instead of a task.
            return null;
        }

        public IStatItem StatItem { get { return bookmarksList.StatItem; } }
        /// <summary>
        /// Statistics come straight from the list's own stat item and loader.
        /// </summary>
        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState) { return bookmarksList.LoadStat(completed, userState); }
        public IBookmarkList Bookmarks { get { return bookmarksList; } }

    }

    class Bookmark : ThumbnailMedia<BookmarkRecord>, IBookmark
    {
        private BookmarkManager owner;
        public Bookmark(BookmarkManager owner, BookmarkRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        /// <summary>
        /// A parentid of 0 leaves ParentId at the record's default instead of writing 0 explicitly.
        /// </summary>
        public Bookmark(BookmarkManager owner, string title, string url, int parentid, BookmarkType type)
        {
            this.owner = owner;
            this.Record.Title = title;
            if (parentid!=0) this.Record.ParentId = parentid;
            this.Record.Url = url;
            this.Record.Type = type;
        }

        public override void Assign(object src)
        {
            // Copies content and position but not Id or ParentId, so the target keeps its identity
            // and parent.
            base.Assign(src);
            var bookmark = src as IBookmark;
            if (bookmark != null)
            {
                this.Title = bookmark.Title;
                this.Url = bookmark.Url;
                this.Type = bookmark.Type;
                this.SpecialType = bookmark.SpecialType;
                this.Kind = bookmark.Kind;
                // ChildrenCount is copied as a stored number; no children are moved with it.
                this.ChildrenCount = bookmark.ChildrenCount;
                this.Position = bookmark.Position;
                this.Read = bookmark.Read;
            }
        }

        public override FileManager FileManager
        {
            // File access goes through the owning manager's device.
            get { return owner.Device.FileManager; }
        }

        #region IBookmark 成员
        public int Id
        {
            get { return Record.Id; }
            set { Record.Id = value; }
        }

        public int ParentId
        {
            get { return Record.ParentId; }
            set { Record.ParentId = value; }
        }

        public string Title
        {
            get { return Record.Title; }
            set { Record.Title = value; }
        }

        public string Url
        {
            get { return Record.Url; }
            set { Record.Url = value; }
        }

        public int ChildrenCount
        {
            get { return this.Record.ChildrenCount; }
            set { this.Record.ChildrenCount = value; }
        }

        public BookmarkType Type
        {
            get { return Record.Type; }
            set { Record.Type = value; }
        }

        public BookmarkSpecialType SpecialType
        {
            get { return Record.SpecialType; }
            set { Record.SpecialType = value; }
        }

        public BookmarkKind Kind
        {
            get { return Record.Kind; }
            set { Record.Kind = value; }
        }

        public int Position
        {
            get { return this.Record.Position; }
            set { this.Record.Position = value; }
        }

        public bool Read
        {
            get { return Record.Read; }
            set { Record.Read = value; }
        }
        #endregion
    }
}
