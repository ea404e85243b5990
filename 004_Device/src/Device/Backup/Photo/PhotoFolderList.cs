/*
 * Keeps the photo folders of one PhotoManager. New folders are numbered above the highest id seen,
 * and the camera folder is created on first request when none exists. The list also totals photo
 * counts and sizes across all folders.
 */
using System;
using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Utility;

namespace ZALRELIN.Device.Backup{
	internal class PhotoFolderList : DataItemList<PhotoFolder, IPhotoFolder>, IPhotoFolderList{
		private PhotoManager owner;
        private long maxId;

		public PhotoFolderList(PhotoManager owner){
			this.owner = owner;
		}
		protected override void OnAddItem(PhotoFolder item) {
			base.OnAddItem(item);
			// Raises maxId whenever an item passes through OnAddItem, e.g. folders with ids 1 and
			// 4 leave it at 4, so Add gives 5.
			if(item.Record.Id > maxId)
				maxId = item.Record.Id;
		}
		#region IPhotoFolderList Members

		public IPhotoFolder Add(string path, MediaFolderCategory category){
			// Backslashes become Unix separators before the folder is created. Find compares the
			// path as given, with current-culture case-insensitive matching and no such
			// conversion.
			path = UnixPath.ReplaceDirectorySeparatorChars(path);
			PhotoFolder folder = new PhotoFolder(owner, ++this.maxId, path, category);
			this.Add(folder);
			return folder;
		}

		public IPhotoFolder Find(string path){
			foreach (IPhotoFolder p in this)
				if(string.Equals(p.Path, path, StringComparison.CurrentCultureIgnoreCase))
					return p;
			return null;
		}

		public PhotoFolder CameraFolder{
			get{
				foreach (PhotoFolder folder in this) {
                    if (folder.Category == MediaFolderCategory.Camera) {
                        return folder;
                    }
                }
                // When there is no Camera-category folder, one is created at DCIM/Camera under the
                // card root and given the next id.
                PhotoFolder newFolder = new PhotoFolder(
                    owner, ++this.maxId, UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, 
                    "DCIM/Camera"), MediaFolderCategory.Camera);
                // 对于系统预留相册, 直接添加到列表, 暂不设置为已改变
                this.ListAdd(newFolder);
                newFolder.AcceptChanges();
				return newFolder;
			}
		}
		IPhotoFolder IPhotoFolderList.CameraFolder{
			get{
				return this.CameraFolder;
			}
		}
        public PhotoFolder Find(MediaFolderCategory category) {
            foreach (PhotoFolder folder in this) {
                if (folder.Category == category) {
                    return folder;
                }
            }
            return null;
        }
		public int PhotoCount{
			get{
				int count = 0;
				foreach(IPhotoFolder folder in this){
					count += folder.Items.Count;
				}
				return count;
			}
		}
		public long TotalSize {
            get {
                long size = 0;
                foreach (IPhotoFolder folder in this) {
                    // Each folder's items are cast to Photo; an item of another IPhoto type would
                    // raise InvalidCastException.
                    foreach (Photo p in folder.Items) {
                        size += p.Size;
                    }
                }
                return size;
            }
        }
		#endregion
	}
}
