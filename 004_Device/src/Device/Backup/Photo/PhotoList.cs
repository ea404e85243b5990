/*
 * Holds the photos of one PhotoFolder, builds new photos under the folder's path, and flags the
 * folder as modified when photos are added, removed or cleared.
 */
using System;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Utility;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.Backup{
	internal class PhotoList : ObjectKeyMediaList<Photo, IPhoto>, IPhotoList{
		private PhotoFolder folder;
		public PhotoList(PhotoFolder folder){
			this.folder = folder;
		}
		#region IPhotoList Members
    
		public IPhoto Add(string destFileName) {
			// Both the creation and the modification time are the local current time, and the
			// media type is Photo.
			DateTime now = DateTime.Now;
            return this.Add(destFileName, MediaType.Photo, now, now);
	    }
		public IPhoto Add(string destFileName, MediaType mediaType, DateTime createTime, DateTime modifiedTime) {
			// Invalid file-name characters are replaced before the name is joined to the folder
			// path.
			string fullName = UnixPath.Combine(this.folder.Path, 
                                PathUtils.ReplaceFileNameInvalidChars(destFileName));
			// Ids come from the manager-wide maxId, so photo ids are unique across all folders of
			// one PhotoManager, e.g. after loading a largest id of 12 the next photo gets 13.
			Photo item = new Photo(folder, ++folder.Owner.maxId, fullName, mediaType, createTime, modifiedTime);
            item.StoreMedium = folder.StoreMedium;
			this.Add(item);
			return item;
		}
    
		#endregion
    
		protected override void OnItemChanged(DataItemChangeEventArgs e) {
			base.OnItemChanged (e);
			switch (e.Action) {
				case DataItemAction.Add:
				case DataItemAction.Remove:
				case DataItemAction.Clear:
					// Only an unmodified folder is switched to modified; any other state is kept.
					if(folder.ItemState == DataItemState.UnModified){
						folder.SetModified();
					}
					break;
			}
		}
	}
}
