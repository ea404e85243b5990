/*
 * A note folder whose title, category, kind, id, parent id and SmartJson live in its record, with
 * a NoteItemList of the notes it owns. Attributes are a fixed field rather than record data, and
 * Save does no I/O. Folders are written together by the owning manager's folder list.
 */
using System;

namespace ZALRELIN.Device.Backup {
    internal class NoteFolder : DataItem<Serialization.NoteFolderRecord>
        , INoteFolder {

        private NotesManager owner;
        /// <summary>
        /// Not stored in the record, so every folder, loaded or new, reports the same add, rename
        /// and delete rights.
        /// </summary>
        private MediaAttributes attrs = MediaAttributes.CanAddChild | MediaAttributes.CanRename | MediaAttributes.CanDelete;
        private NoteItemList items;
        #region Contructors
        /// <summary>
        /// Id is left to the caller; NoteFolderList.Add assigns it after adding the folder.
        /// </summary>
        public NoteFolder(NotesManager owner, string folderName) {
            this.owner = owner;
            this.items = new NoteItemList(this);
            this.Record.Title = folderName;
        }


        /// <summary>
        /// Notes held in the record are not read here; NoteFolderList.OnLoad builds the items and
        /// adds them to Items.
        /// </summary>
        public NoteFolder(NotesManager owner, Serialization.NoteFolderRecord record)
            : base(record) {
            this.owner = owner;
            this.items = new NoteItemList(this);
        }

        #endregion

        #region IAssignable Methods
        /// <summary>
        /// Copies only title, category and kind, and ignores sources that are not INoteFolder; id,
        /// parent and items stay as they are.
        /// </summary>
        public void Assign(object source) {
            INoteFolder src = source as INoteFolder;
            if(src != null) {
                this.Title = src.Title;
                this.Category = src.Category;
                this.Kind = src.Kind;
            }
        }

        #endregion
        #region IPersist Methods
        /// <summary>
        /// Reports success at once without writing; saving goes through NotesManager.Save for the
        /// whole list.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState) {
            return new DummyAsyncTask(true, completed, userState, this);
        }

        #endregion
        public NotesManager Owner {
            get { return owner; }
        }

        public NoteItemList Items {
            get { return items; }
        }

        INoteItemList INoteFolder.Items {
            get { return items; }
        }

        #region IMobileNamedItem

        public String Title {
            get {
                return Record.Title;
            }
            set {
                Record.Title = value;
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
                return attrs;
            }
        }

        #endregion

        #region IMobileDataItem
        public int Id {
            get {
                return this.Record.Id;
            }
            set {
                this.Record.Id = value;
            }
        }
        public int ParentId {
            get {
                return Record.ParentId;
            }
            set {
                Record.ParentId = value;
            }
        }
        public string SmartJson {
            get {
                return Record.SmartJson;
            }
            set {
                Record.SmartJson = value;
            }
        }
        #endregion
    }
}
