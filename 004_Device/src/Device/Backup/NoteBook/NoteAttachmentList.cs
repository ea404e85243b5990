/*
 * Models note attachments. Each NoteAttachment is a file record with an integer id and parent id,
 * and NoteAttachmentList hands out ids and looks attachments up by id. The list itself has nothing
 * to load or save, so both sync steps just report success.
 */
using System;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Utility;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup{
	internal class NoteAttachment :	FileMedia<NoteAttachmentRecord>, INoteAttachment{
		private NoteItem owner;
        private static readonly string basicPath = "NoteAttachments";
		public NoteAttachment(NoteItem owner, NoteAttachmentRecord record) : base(record){
			this.owner = owner;
		}
        public NoteAttachment(NoteItem owner, string fileName)
            : base(fileName)
        {
			this.owner = owner;
            // A new attachment gets the relative path NoteAttachments/<GUID as 32 hex digits
            // without hyphens>/<Record.FileName>, so attachments with the same file name get
            // separate folders. A null or empty fileName leaves Record.Path as the base set it.
            if (!string.IsNullOrEmpty(fileName)) {
                Record.Path = UnixPath.Combine(
                    basicPath, Guid.NewGuid().ToString("N"),
                    Record.FileName);
            }
        }
        public int Id {
            get { return Record.Id; }
            set { Record.Id = value; }
        }
        public int ParentId {
            get { return Record.ParentId; }
            set { Record.ParentId = value; }
        }
        public override FileManager FileManager {
            // Reaches the device's FileManager through the owning note item's chain of owners.
            get { return owner.Owner.Owner.Device.FileManager; }
        }
	}

	internal class NoteAttachmentList : ReadWriteSyncItemList<NoteAttachment, INoteAttachment>, INoteAttachmentList{
		private NoteItem owner;
        private int maxId;

		public NoteAttachmentList(NoteItem owner){
			this.owner = owner;
		}
		protected override bool OnLoad(AsyncTask task, object userState){
			//There is nothing to load.
			return true;
		}
		protected override bool OnSave(AsyncTask task, object userState){
			return true;
		}
		public INoteAttachment Add(string fileName) {
			NoteAttachment item = new NoteAttachment(owner, fileName);
			// Ids start at 1 for each list and rise only through Add; attachments already in the
			// list do not move the counter.
			item.Id = ++this.maxId;
			base.Add(item);
			return item;
		}
		public INoteAttachment Find(int id){
			foreach (NoteAttachment n in this) {
                if (n.Id == id)
                    return n;
            }
			return null;
		}
	}
}
