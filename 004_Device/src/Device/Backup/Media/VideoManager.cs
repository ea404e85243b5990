/*
 * Keeps the videos of a backup device grouped in folders, stored as a property list named
 * Videos.list through the device's FileManager. VideoManager implements the ReadWriteSync load,
 * save and clear hooks. On load it rebuilds a VideoFolder for each folder record and a Video for
 * each item record inside it; on save it writes each folder's current videos back into its record.
 * VideoFolderList, VideoFolder and VideoList each hand out ids one above the highest seen.
 * Accepting changes on a folder also accepts its video list, and structural changes in a video
 * list mark an unchanged folder as modified.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;

using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.Backup
{
    class VideoManager : ReadWriteSync, IVideoManager
    {
        const string VideoListName = "Videos.list";

        BackupDevice device;
        VideoFolderList folders;
        StatItem statItem = new StatItem();

        public VideoManager(BackupDevice device)
        {
            this.device = device;
            this.folders = new VideoFolderList(this);
        }

        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            // A Synced manager skips the reload; the handlers are passed to a DummyAsyncTask built
            // with true. OnStatLoaded runs before completed because it comes first in the
            // multicast delegate.
            if (SyncState == SyncState.Synced)
                return new DummyAsyncTask(true, new SyncCompletedHandler(OnStatLoaded) + completed, userState);
            statItem.statState = SyncState.Syncing;
            return Load(new SyncCompletedHandler(OnStatLoaded) + completed, userState);
        }

        void OnStatLoaded(object sender, SyncCompletedEventArgs e)
        {
            if (e.IsSuccessCompleted)
            {
                // The count is the total number of videos across all folders, not the number of
                // folders.
                statItem.Count = folders.VideoCount;
                statItem.Size = folders.TotalSize;
                statItem.statState = SyncState.Synced;
                statItem.IsDirtied = false;
            }
            else
                statItem.statState = SyncState.Failed;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            VideoContent content = new VideoContent();
            // The folder records are gathered first, and each folder's Record.Items is then
            // refilled from its video list before the write.
            content.Folders = folders.GetRecords<VideoFolderRecord>();

            foreach (VideoFolder folder in this.Folders)
            {
                VideoFolderRecord folderRecord = folder.Record;
                folderRecord.Items = folder.Items.GetRecords<VideoRecord>();
            }

            bool succ = device.FileManager.SavePList(VideoListName, content);
            if (succ)
            {
                // VideoFolder.AcceptChanges also accepts its VideoList, so after a successful
                // write both folders and videos are accepted. On failure nothing is accepted and
                // false is returned.
                folders.AcceptChanges();
            }

            return succ;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // Clearing first means a null result from LoadPList leaves no folders, and the load
            // still returns true.
            folders.ListClear();

            VideoContent content = device.FileManager.LoadPList<VideoContent>(VideoListName);
            if (content != null)
            {
                foreach (VideoFolderRecord folderRecord in content.Folders)
                {
                    VideoFolder videoFolder = new VideoFolder(this, folderRecord);
                    folders.ListAdd(videoFolder);
                    // The folder is accepted before its videos are added, so each video is
                    // accepted on its own as it is loaded.
                    videoFolder.AcceptChanges();
                    foreach (VideoRecord videoRecord in folderRecord.Items)
                    {
                        Video video = new Video(videoFolder, videoRecord);
                        videoFolder.Items.ListAdd(video);
                        video.AcceptChanges();
                    }
                }
            }

            return true;
        }

        protected override bool OnClear(AsyncTask task, object userState)
        {
            folders.ListClear();
            return true;
        }

        public BackupDevice Device { get { return device; } }

        public IVideoFolderList Folders { get { return folders; } }

        /// <summary>
        /// Gives the same total as folders.VideoCount: the sum of the video counts of every folder.
        /// </summary>
        public int VideoCount
        {
            get
            {
                int c = 0;
                foreach (IVideoFolder folder in folders)
                    c += folder.Items.Count;
                return c;
            }
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        public IFavoriteFolders FavoriteFolders { get { return null; } }

        /// <summary>
        /// This static array is shared, and the property returns the same instance, so a caller's
        /// change affects every VideoManager.
        /// </summary>
        static string[] supportFileExtensions = new string[] { "*", "mp4", "3gp", "m4v", "mov", "m4p" };
        public string[] SupportFileExtensions { get { return supportFileExtensions; } }

        public IEncodeParams EncodeParams { get { return EPEncodeParams.Build(device.DeviceInfo.ScreenSize, MediaType.Video, MobilePlatformID.All); } }

        public MediaCapacitability Capacitabilities { get { return MediaCapacitability.Read | MediaCapacitability.Write | MediaCapacitability.StatLoad | MediaCapacitability.Clear; } }

        public bool StatFastLoad { get { return true; } }

        public IStatItem StatItem { get { return statItem; } }

        IAsyncTask IMobilePrepareSaveSync.ClearAll(SyncCompletedHandler callback, object userState)
        {
            return base.ClearAll(callback, userState);
        }

        IAsyncTask IMobilePrepareSaveSync.PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return base.PrepareSave(purpose, completed, userState);
        }

        IAsyncTask IMobilePrepareSaveSync.CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return base.CheckSave(purpose, completed, userState);
        }
    }

    class VideoFolderList : DataItemList<VideoFolder, IVideoFolder>, IVideoFolderList
    {
        VideoManager owner;
        /// <summary>
        /// Set from the largest folder record Id seen in OnAddItem. Add and CameraFolder use
        /// ++maxId, so with folders 1 and 4 present the next folder gets id 5.
        /// </summary>
        long maxId = 0;

        public VideoFolderList(VideoManager owner)
        {
            this.owner = owner;
        }

        protected override void OnAddItem(VideoFolder item)
        {
            base.OnAddItem(item);
            if (item.Record.Id > maxId)
                maxId = item.Record.Id;
        }

        #region IVideoFolderList Members

        public IVideoFolder Add(string path, MediaFolderCategory category)
        {
            // Directory separators are normalised before the folder is built, so folder paths use
            // the Unix form.
            path = UnixPath.ReplaceDirectorySeparatorChars(path);

            VideoFolder folder = new VideoFolder(this.owner, ++maxId, path, category);
            base.Add(folder);
            return folder;
        }

        /// <summary>
        /// Returns the first folder whose path matches with a current-culture, case-insensitive
        /// comparison, or null if there is none.
        /// </summary>
        public IVideoFolder Find(string path)
        {
            foreach (IVideoFolder folder in this)
                if (String.Equals(folder.Path, path, StringComparison.CurrentCultureIgnoreCase))
                    return folder;
            return null;
        }

        /// <summary>
        /// Reading this property can change the list. When no CameraRoll folder exists, one is
        /// created at &lt;card root&gt;/DCIM with a new id, added and accepted at once. Later reads
        /// then find it.
        /// </summary>
        public VideoFolder CameraFolder
        {
            get
            {
                foreach (VideoFolder folder in this)
                {
                    if (folder.Category == MediaFolderCategory.CameraRoll)
                        return folder;
                }

                VideoFolder cameraFolder = new VideoFolder(this.owner, ++maxId, UnixPath.Combine(this.owner.Device.StorageInfos.Card.RootPath, "DCIM"), MediaFolderCategory.CameraRoll);

                this.ListAdd(cameraFolder);
                cameraFolder.AcceptChanges();

                return cameraFolder;
            }
        }

        IVideoFolder IVideoFolderList.CameraFolder
        {
            get { return this.CameraFolder; }
        }

        /// <summary>
        /// Returns the first folder with the given category, or null if there is none.
        /// </summary>
        public VideoFolder Find(MediaFolderCategory category)
        {
            foreach (VideoFolder folder in this)
                if (folder.Category == category)
                    return folder;
            return null;
        }

        #endregion

        #region IMediaFolderList Members

        public int VideoCount
        {
            get
            {
                int c = 0;
                foreach (IVideoFolder folder in this)
                    c += folder.Items.Count;
                return c;
            }
        }

        /// <summary>
        /// Adds up the Size of every video in every folder; with no folders or no videos it returns
        /// 0.
        /// </summary>
        public long TotalSize
        {
            get
            {
                long size = 0;
                foreach (IVideoFolder folder in this)
                    foreach (Video video in folder.Items)
                        size += video.Size;
                return size;
            }
        }

        #endregion
    }

    class VideoFolder : MediaFolder<VideoFolderRecord>, IVideoFolder
    {
        VideoManager owner;
        VideoList list;
        /// <summary>
        /// Computed once in each constructor from the folder path; new videos copy it in
        /// VideoList.Add.
        /// </summary>
        StoreMedium storeMedium;

        public VideoFolder(VideoManager owner, long id, string path, MediaFolderCategory category)
            : base(path, category)
        {
            this.owner = owner;
            this.list = new VideoList(this);

            // Only the new-folder constructor sets the id; the record constructor takes the id
            // already in its record.
            Record.Id = id;
            storeMedium = Util.GetStoreMedium(owner.Device.StorageInfos, this.Path);
        }

        public VideoFolder(VideoManager owner, VideoFolderRecord record)
            : base(record)
        {
            this.owner = owner;
            this.list = new VideoList(this);
            storeMedium = Util.GetStoreMedium(owner.Device.StorageInfos, this.Path);
        }

        /// <summary>
        /// Accepting a folder also accepts its video list. OnSave relies on this after a successful
        /// write.
        /// </summary>
        public override void AcceptChanges()
        {
            base.AcceptChanges();
            this.list.AcceptChanges();
        }

        public VideoManager Owner { get { return owner; } }

        protected override FileManager FileManager { get { return owner.Device.FileManager; } }

        #region IVideoFolder Members

        IVideoList IVideoFolder.Items { get { return list; } }

        public VideoList Items { get { return this.list; } }

        #endregion

        #region IDataItem Members

        /// <summary>
        /// Returns the record's Id boxed as an object for the IDataItem contract.
        /// </summary>
        public object Id { get { return Record.Id; } }

        #endregion

        internal StoreMedium StoreMedium { get { return this.storeMedium; } }

        /// <summary>
        /// Produces no thumbnail; it only hands completed to a DummyAsyncTask built with false.
        /// </summary>
        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState);
        }
    }

    class VideoList : ObjectKeyMediaList<Video, IVideo>, IVideoList
    {
        VideoFolder folder;
        /// <summary>
        /// Tracked per folder from OnAddItem, so video ids are unique within one folder only.
        /// </summary>
        long maxId;

        public VideoList(VideoFolder folder)
        {
            this.folder = folder;
        }

        protected override void OnAddItem(Video item)
        {
            base.OnAddItem(item);
            if (item.Record.Id > maxId)
                maxId = item.Record.Id;
        }

        public IVideo Add(string destFileName)
        {
            return this.Add(destFileName, MediaCategoryType.Video);
        }

        public IVideo Add(string destFileName, MediaCategoryType category)
        {
            // The video file is placed directly in the folder, so "clip.mp4" in a folder at
            // /card/DCIM becomes /card/DCIM/clip.mp4 after invalid file-name characters are
            // replaced. The new video takes its store medium from the folder.
            string fullName = UnixPath.Combine(this.folder.Path, PathUtils.ReplaceFileNameInvalidChars(destFileName));
            Video video = new Video(this.folder, ++maxId, fullName, category);
            video.StoreMedium = folder.StoreMedium;

            base.Add(video);
            return video;
        }

        protected override void OnItemChanged(DataItemChangeEventArgs e)
        {
            base.OnItemChanged(e);

            // Create, Delete, Move and Clear change which videos the folder holds, so they mark
            // the folder modified, but only while it is UnChanged; any other folder state is left
            // alone. All other actions leave the folder untouched.
            switch (e.Action)
            {
                case DataItemAction.Create:
                case DataItemAction.Delete:
                case DataItemAction.Move:
                case DataItemAction.Clear:
                    if (this.folder.ItemState == DataItemState.UnChanged)
                        this.folder.SetModified();
                    break;
                default:
                    break;
            }
        }
    }

    class Video : PlayableMedia<VideoRecord>, IVideo
    {
        VideoFolder folder;

        /// <summary>
        /// Used on load: the record supplies all the values, and no store medium is set here.
        /// </summary>
        public Video(VideoFolder folder, VideoRecord record)
        {
            this.folder = folder;
            Record = record;
        }

        /// <summary>
        /// Used by VideoList.Add: the base constructor takes the path and category, then this
        /// constructor sets the id and marks the media as Video.
        /// </summary>
        public Video(VideoFolder folder, long id, string fullName, MediaCategoryType category)
            : base(fullName, category)
        {
            this.folder = folder;
            Record.Id = id;
            MediaType = MediaType.Video;
        }

        #region IDataItem Members

        /// <summary>
        /// Reaches the FileManager through the folder's owning manager and its device.
        /// </summary>
        public override FileManager FileManager { get { return folder.Owner.Device.FileManager; } }

        #endregion

        #region ISongItem Members

        public override void Assign(object source)
        {
            // After the base copy, the resolution is copied only when the source is an IVideo.
            base.Assign(source);

            IVideo video = source as IVideo;
            if (video != null)
            {
                this.Record.Resolution = video.Resolution;
            }
        }

        public Size Resolution { get { return Record.Resolution; } set { Record.Resolution = value; } }

        #endregion
    }
}
