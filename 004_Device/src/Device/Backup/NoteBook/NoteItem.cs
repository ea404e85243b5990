/*
 * A note in a folder: title, content, author, summary, snippet, timestamps and the encryption flag
 * live in its record, with a NoteAttachmentList of attachments. Note ids come from one counter on
 * NotesManager that all folders share. Each constructor either advances that counter for a new
 * note or raises it to the id of a loaded one, so notes created after loading get ids above every
 * loaded one. FolderId is the owning folder's id rather than record data.
 */
using System;

namespace ZALRELIN.Device.Backup {
    using Serialization;

    internal class NoteItem : DataItem<NoteItemRecord>, INoteItem {

        private NoteFolder owner;
        private NoteAttachmentList attachments;

        /// <summary>
        /// Takes the next note id: after loading notes 2 and 9 the counter is 9 and this note gets
        /// 10. Both timestamps are set to the same current local time.
        /// </summary>
        public NoteItem(NoteFolder owner, String title, String content) {
            this.owner = owner;
            this.Record.Id = ++owner.Owner.maxId;
            attachments = new NoteAttachmentList(this);
            this.Record.Title = title;
            this.Record.Content = content;
            this.Record.AddedTime = this.Record.ModifiedTime = DateTime.Now;
        }
        /// <summary>
        /// Attachments come from record.Attachments when it is present, and each is marked
        /// unchanged so that loading does not count as a change. A null Attachments leaves the list
        /// empty.
        /// </summary>
        public NoteItem(NoteFolder owner, NoteItemRecord record)
            : base(record) {
            this.owner = owner;
            if(record.Id > owner.Owner.maxId)
                owner.Owner.maxId = record.Id;

            attachments = new NoteAttachmentList(this);
            if(record.Attachments != null)
                foreach(NoteAttachmentRecord attachmentRecord in record.Attachments) {
                    NoteAttachment attachment = new NoteAttachment(this, attachmentRecord);
                    attachments.ListAdd(attachment);
                    attachment.AcceptChanges();
                }
        }

        #region IPersist Methods
        // Do nothing because note item cannot save as alone.
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState) {
            return new DummyAsyncTask(false, completed, userState, this);
        }
        #endregion

        #region IAssignable Members

        /// <summary>
        /// Copies editable text and timestamps only; Id, Snippet, Encryption, attachments and owner
        /// are left unchanged, and sources that are not INoteItem are ignored.
        /// </summary>
        public void Assign(object src) {
            INoteItem item = src as INoteItem;
            if(item != null) {
                Title = item.Title;
                Author = item.Author;
                Content = item.Content;
                AddedTime = item.AddedTime;
                ModifiedTime = item.ModifiedTime;
                Summary = item.Summary;
            }
        }
        #endregion

        public NoteFolder Owner {
            get { return owner; }
        }

        public DateTime AddedTime {
            get {
                return Record.AddedTime;
            }
            set {
                Record.AddedTime = value;
            }
        }
        public DateTime ModifiedTime {
            get {
                return Record.ModifiedTime;
            }
            set {
                Record.ModifiedTime = value;
            }
        }


        public String Author {
            get {
                return Record.Author;
            }
            set {
                Record.Author = value;
            }
        }
        public String Summary {
            get {
                return Record.Summary;
            }
            set {
                Record.Summary = value;
            }
        }
        public String Snippet {
            get {
                return Record.Snippet;
            }
            set {
                Record.Snippet = value;
            }
        }
        #region IMobileNamedItem Members

        public String Title {
            get {
                return Record.Title;
            }
            set {
                Record.Title = value;
            }
        }

        #endregion

        #region ICommonNote Members

        public String Content {
            get {
                return Record.Content;
            }
            set {
                Record.Content = value;
            }
        }

        public Boolean Encryption {
            get {
                return Record.Encryption;
            }
            set {
                Record.Encryption = value;
            }
        }


        #endregion

        #region IMobileSNoteItem Members

        /// <summary>
        /// Read from the owning folder, so it follows any change to that folder's id and cannot be
        /// set on the note.
        /// </summary>
        public Int32 FolderId {
            get {
                return owner.Id;
            }
        }

        /// <summary>
        /// Both Attachments properties return the same list; this one exposes it as
        /// INoteAttachmentList.
        /// </summary>
        INoteAttachmentList INoteItem.Attachments {
            get {
                return attachments;
            }
        }

        public NoteAttachmentList Attachments {
            get {
                return attachments;
            }
        }

        #endregion

        #region IDataItem<NoteItemRecord> Members

        /// <summary>
        /// Setting this does not touch the shared counter on NotesManager.
        /// </summary>
        public int Id {
            get {
                return Record.Id;
            }
            set {
                Record.Id = value;
            }
        }

        #endregion
    }
}
