/*
 * Persists all note folders, their notes and attachments as one property-list file named
 * Notes.list through the device's file manager. Saving writes each level's live lists into the
 * records before the single write and accepts changes at every level only if the write succeeds.
 * Loading rebuilds folders and notes from the file. Folder ids come from maxId, which is kept
 * separately from the note-id counter on NotesManager.
 */
using System;

namespace ZALRELIN.Device.Backup {
    using Serialization;

    internal class NoteFolderList : Base.ReadWriteSyncItemList<NoteFolder, INoteFolder>, INoteFolderList {

        private const String NotesListName = "Notes.list";

        private NotesManager owner;

        public NoteFolderList(NotesManager owner) {
            this.owner = owner;
        }

        private int maxId = 0;
        protected override void OnAddItem(NoteFolder item) {
            base.OnAddItem(item);
            if(item.Id > maxId)
                maxId = item.Id;
        }
        /// <summary>
        /// The id is assigned after Add, from maxId + 1. E.g. with folders 1 and 3 loaded, the new
        /// folder gets 4 and the next one gets 5.
        /// </summary>
        public INoteFolder Add(string folderName) {
            NoteFolder folder = new NoteFolder(owner, folderName);
            Add(folder);
            folder.Id = ++maxId;
            return folder;
        }

        public INoteFolder Find(Int32 id) {
            foreach(NoteFolder folder in this) {
                if(folder.Id == id)
                    return folder;
            }
            return null;
        }

        /// <summary>
        /// Item and attachment records are set on each folder and note record before SavePList is
        /// called, so the written content carries all three levels.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState) {
            NotesContent content = new NotesContent();
            content.Folders = GetRecords<NoteFolderRecord>();
            foreach(NoteFolder folder in this) {
                folder.Record.Items = folder.Items.GetRecords<NoteItemRecord>();
                foreach(NoteItem item in folder.Items) {
                    item.Record.Attachments = item.Attachments.GetRecords<NoteAttachmentRecord>();
                }
            }

            bool ret = this.owner.Device.FileManager.SavePList(NotesListName, content);

            if(ret) {
                this.AcceptChanges();
                foreach(NoteFolder folder in this) {
                    folder.Items.AcceptChanges();
                    foreach(NoteItem item in folder.Items) {
                        item.Attachments.AcceptChanges();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Attachments are built by the NoteItem constructor from the item record. Each note is
        /// marked unchanged after it is added, and then its folder. Null content or null Folders
        /// gives an empty list and success.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState) {
            this.ListClear();
            NotesContent content = this.owner.Device.FileManager.LoadPList<Serialization.NotesContent>(NotesListName);
            if(content != null && content.Folders != null) {
                foreach(NoteFolderRecord record in content.Folders) {
                    NoteFolder folder = new NoteFolder(owner, record);
                    this.ListAdd(folder);

                    foreach(NoteItemRecord itemRecord in record.Items) {
                        NoteItem item = new NoteItem(folder, itemRecord);
                        folder.Items.ListAdd(item);
                        item.AcceptChanges();
                    }
                    folder.AcceptChanges();
                }
            }
            return true;
        }
    }
}
