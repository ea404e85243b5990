/*
 * Holds the notes of one NoteFolder. Add creates a NoteItem bound to that folder, Find returns the
 * first note with the id or null, and FolderId reports the folder's id.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Utility;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.Backup{
	internal class NoteItemList : DataItemList<NoteItem, INoteItem>, INoteItemList{
		private NoteFolder owner;
		public NoteItemList(NoteFolder owner){
			this.owner = owner;
		}
		public INoteItem Add(string title, string content){
			NoteItem item = new NoteItem(owner, title, content);
			this.Add(item);
			return item;
		}
		public INoteItem Find(int id){
			foreach (INoteItem n in this)
				if(n.Id == id)
					return n;
			return null;
		}
		public int FolderId{
			get{
				return owner.Id;
			}
		}
	}
}
