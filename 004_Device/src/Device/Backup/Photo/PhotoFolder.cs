/*
 * Wraps one photo folder record together with the PhotoList of the photos in it. Both constructors
 * build the empty list and work out the folder's store medium once, from the device's storage
 * information and the folder path. AcceptChanges cascades from the folder to its photos, and the
 * thumbnail requests do no device work.
 */
using System.Drawing;
using ZALRELIN.Conversion;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Utility;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup{
	internal class PhotoFolder : MediaFolder<PhotoFolderRecord>, IPhotoFolder{
		private PhotoManager owner;
		private PhotoList list; 
		private StoreMedium storeMedium;
		public PhotoFolder(PhotoManager owner, long id, string path, MediaFolderCategory category) : base(path, category){
			this.owner = owner;
			this.list = new PhotoList(this);
			this.Record.Id = id;
            // Path is already set by the base constructor at this point, so the store medium comes
            // from the final path; later path changes do not update it.
            this.storeMedium = Util.GetStoreMedium(
                owner.Device.StorageInfos, this.Path);
		}
		public PhotoFolder(PhotoManager owner, PhotoFolderRecord record) : base(record){
			this.owner = owner;
			this.list = new PhotoList(this);
            this.storeMedium = Util.GetStoreMedium(
                owner.Device.StorageInfos, this.Path);
		}
		public override void AcceptChanges() {
			base.AcceptChanges();
			this.list.AcceptChanges();
		}
		#region Properties
		public PhotoManager Owner{
			get{
				return owner;
			}
		}

        protected override FileManager FileManager {
            get {
                return owner.Device.FileManager;
            }
        }

        IPhotoList IPhotoFolder.Items{
			get{
				return list;
			}
		}
		public PhotoList Items{
			get{
				return list;
			}
		}
		#endregion

		#region IPhotoFolder Members

		public object Id{
			get{
				return this.Record.Id;
			}
		}

		#endregion

		#region IMobileFolder Members

		public IAsyncTask GetThumbnail(IFileConsumer storage, 
            Size resolution, SyncCompletedHandler completed, object userState) {
			// Wraps the completed handler and userState in a DummyAsyncTask built with false.
			return new DummyAsyncTask(false, completed, userState);
		}
		public IAsyncTask SetThumbnail(IFileProvider provider, SyncCompletedHandler completed, object userState){
			return new DummyAsyncTask(false, completed, userState);
		}

		#endregion
        // 保存客户端: 媒体是否在外置盘
        internal StoreMedium StoreMedium {
            // Value computed in the constructor; PhotoList.Add copies it onto each new Photo.
            get {
                return this.storeMedium;
            }
        }
    }
}
