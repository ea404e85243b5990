/*
 * Loads and saves the photo library of a backup device as one property-list file plus the favorite
 * folders, and caches a photo count and size statistic. OnLoad rebuilds every folder and photo
 * from the file, marks them unchanged, tracks the highest photo id in maxId for PhotoList.Add, and
 * then runs the favorites load. OnSave writes the folders with their photo records and accepts the
 * folder changes after a successful write. LoadStat reuses a finished load when it can and
 * otherwise starts a full load, and OnStatLoaded fills in the statistic.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Utility;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.Backup{
    /// <summary>
    /// 照片管理器
    /// </summary>
    internal class PhotoManager :
        ReadWriteSync, IPhotoManager
    {
        private BackupDevice device;
        private PhotoFolderList folders;
        private FavoriteFolderList favorites;
		private StatItem statItem = new StatItem();
		private const string PhotoListName = "Photos.list";

        /// <summary>
        /// Highest photo id known to this manager; PhotoList.Add increments it for every new photo
        /// in any folder.
        /// </summary>
        internal long maxId;

		public PhotoManager(BackupDevice device){
			this.device = device;
			folders = new PhotoFolderList(this);
			favorites = new FavoriteFolderList(this);
		}
		#region Load stat
		public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState) {
			// When the statistic is not dirty or the data is already loaded, no load is started; a
			// DummyAsyncTask built with true still routes through OnStatLoaded and then completed.
			if(statItem.IsDirtied == false || SyncState == SyncState.Loaded)
				return new DummyAsyncTask(true, OnStatLoaded + completed, userState);
			statItem.statState = SyncState.Loading;
			// The combined delegate runs OnStatLoaded before the caller's handler, so the
			// statistic is filled in by the time completed is called.
			return Load(OnStatLoaded + completed, userState);
		}
		void OnStatLoaded(object sender, SyncCompletedEventArgs e){
			// On success the count and size are recomputed from the loaded folders; on failure the
			// state goes back to None and IsDirtied is left as it was.
			if(e.IsSuccessCompleted){
				statItem.Count = folders.PhotoCount;
				statItem.Size = folders.TotalSize;
				statItem.statState = SyncState.Loaded;
				statItem.IsDirtied = false;
			}else{
				statItem.statState = SyncState.None;
			}
		}
		#endregion
		#region Sync load/save
		protected override bool OnLoad(AsyncTask task, object userState){
			//加载folder和photo信息
			folders.ListClear();
			favorites.ListClear();
			// A null content (no file) leaves both lists empty, and the load still succeeds.
			PhotoContent content = device.FileManager.LoadPList<PhotoContent>(PhotoListName);
			if(content != null){
				foreach(PhotoFolderRecord photoFolderInfo in content.Folders) {
					PhotoFolder photoFolder = new PhotoFolder(this, photoFolderInfo);
					folders.ListAdd(photoFolder);
					// Folders and photos go in through ListAdd and are then accepted, so loaded
					// data starts as unchanged.
					photoFolder.AcceptChanges();
					foreach(PhotoRecord photoInfo in photoFolderInfo.Items) {
						Photo photo = new Photo(photoFolder, photoInfo);
						if(photoInfo.Id > maxId)
							maxId = photoInfo.Id;
						photoFolder.Items.ListAdd(photo);
						photo.AcceptChanges();
					}
				}
			}
			// Favorites are loaded after the photo folders, through the current task.
			task.ExecuteTask(this.favorites.GetLoadTask(null, null));
			return true;
		}
		protected override bool OnSave(AsyncTask task, object userState){
			//保存
			PhotoContent content = new PhotoContent();
			content.Folders = this.folders.GetRecords<PhotoFolderRecord>();
			// Each folder's photo list is accepted before the write and its records are attached
			// to the folder record; folder changes are accepted only if SavePList succeeds.
			foreach(PhotoFolder folder in this.Folders){
				PhotoFolderRecord folderInfo = folder.Record;
                folder.Items.AcceptChanges();
                folderInfo.Items = folder.Items.GetRecords<PhotoRecord>();
			}

			bool saved = device.FileManager.SavePList(PhotoListName, content);
			if(saved) {
				this.folders.AcceptChanges();
			}
			return saved;
		}
		protected override bool OnClear(AsyncTask task, object userState){
			// Clears the photo folders only; the favorite folders list is not touched here.
			folders.ListClear();
			return true;
		}
		#endregion
		#region IPhotoManager Members

		public BackupDevice Device{
			get{
				return device;
			}
		}
		public IPhotoFolderList Folders{
			get{
				return folders;
			}
		}
		public int PhotoCount{
			get{
				int count = 0;
				foreach(IPhotoFolder folder in this.folders) {
					count += folder.Items.Count;
				}
				return count;
			}
		}

		public IFavoriteFolders FavoriteFolders{
			get{
				return favorites;
			}
		}

        public string[] SupportFileExtensions {
            get { return supportFileExtensions; }
        }
		/// <summary>
		/// The same static array is returned to every caller.
		/// </summary>
		private static string[] supportFileExtensions = 
            new string[]{"*", "jpg", "jpeg", "gif", "png"};
		public IEncodeParams EncodeParams{
			get{
				// Built anew on each read from the device's screen size.
				return EPEncodeParams.Build(
                    device.DeviceInfo.ScreenSize, MediaType.Photo, MobilePlatformID.BackupDevice);
			}
		}
        public MediaCapacitability Capacitabilities {
            get { return MediaCapacitability.Accessible | 
                        MediaCapacitability.Editable    | 
                        MediaCapacitability.StatAccessible; }
        }

        /// <summary>
        /// These explicit interface members forward to the same-named methods of this class.
        /// </summary>
        IAsyncTask IMobilePrepareSaveSync.ClearAll(SyncCompletedHandler callback, object userState) {
            return ClearAll(callback, userState);
        }
        IAsyncTask IMobilePrepareSaveSync.PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState) {
            return PrepareSave(purpose, completed, userState);
        }
        IAsyncTask IMobilePrepareSaveSync.CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState) {
            return CheckSave(purpose, completed, userState);
        }

        public IStatItem StatItem{
			get{
				return statItem;
			}
		}
		#endregion
		}
	}
