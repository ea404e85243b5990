/*
 * Base classes for folder items whose state is held in a serialization record. Every property
 * reads or writes that record, and Save starts an asynchronous task whose work is OnSaveWork and
 * which accepts the record's changes only on success. MediaFolder adds a path taken from a full
 * file name.
 */
using System;
using System.IO;

namespace ZALRELIN.Device.Backup {
    internal abstract class BaseFolder<T> : DataItem<T>, IMobileAssignable
        where T : Serialization.BaseFolderRecord, new() {

        protected abstract FileManager FileManager { get; }

        /// <summary>
        /// A new folder can add children, be renamed and be deleted, and starts in the Others
        /// category; a folder built from a record keeps the record's values.
        /// </summary>
        public BaseFolder() {
            this.Record.Attributes = MediaAttributes.CanAddChild | MediaAttributes.CanRename | MediaAttributes.CanDelete;
            Record.Category = MediaFolderCategory.Others;
        }

        public BaseFolder(T record)
            : base(record) {
        }
        public BaseFolder(String name, MediaFolderCategory category)
            : this() {
            this.Record.Title = name;
            this.Record.Category = category;
        }

        /// <summary>
        /// The task is already started when it is returned; a failed result leaves the record's
        /// changes pending.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState) {
            SyncItemAsyncTask task = new SyncItemAsyncTask(OnSaveWork,
                null, OnSaveCompleted, userState, completed, this);
            task.Start();
            return task;
        }
        /// <summary>
        /// Does nothing and reports success unless a subclass overrides it.
        /// </summary>
        protected virtual bool OnSaveWork(AsyncTask task, object userState) {
            return true;
        }
        void OnSaveCompleted(object sender, SyncCompletedEventArgs e) {
            if(e.Result == SyncResult.Success) {
                this.AcceptChanges();
            }
        }

        /// <summary>
        /// Copies title, category and kind only. Attributes has no setter, and a source that is not
        /// IBaseFolder is ignored.
        /// </summary>
        public virtual void Assign(object source) {
            IBaseFolder f = source as IBaseFolder;
            if(f != null) {
                this.Title = f.Title;
                this.Category = f.Category;
                this.Kind = f.Kind;
            }
        }

        #region IMobileNamedItem 成员

        public String Title {
            get {
                return this.Record.Title;
            }
            set {
                this.Record.Title = value;
            }
        }

        public MediaFolderCategory Category {
            get { return this.Record.Category; }
            set { this.Record.Category = value; }
        }

        public MediaFolderKind Kind {
            get { return this.Record.Kind; }
            set { this.Record.Kind = value; }
        }

        public MediaAttributes Attributes {
            get {
                return this.Record.Attributes;
            }
        }

        #endregion
    }

    internal abstract class MediaFolder<T> : BaseFolder<T>
        where T : Serialization.MediaFolderRecord, new() {

        public MediaFolder(T record)
            : base(record) {
        }
        public MediaFolder(String fullName, MediaFolderCategory category)
            : base(UnixPath.GetFileNameWithoutExtension(fullName), category) {
            // All leading slashes are removed, e.g. "//Card/Pics" is stored as "Card/Pics".
            this.Record.Path = fullName.TrimStart('/');
        }

        public String Path {
            get { return this.Record.Path; }
        }
    }
}
