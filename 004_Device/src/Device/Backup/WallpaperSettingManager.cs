/*
 * Holds a device backup's wallpaper settings. The settings manager is a ReadWriteSync whose load
 * and save run the wallpaper list's own load and save tasks inside the outer task. The list is
 * stored in "Wallpaper.list" through the device's FileManager, and each item is media with a
 * wallpaper type and kind.
 */
using System;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
    class WallpaperSettingManager : ReadWriteSync, IWallpaperSetting
    {
        BackupDevice device;
        WallpaperList wallpapers;

        internal WallpaperSettingManager(BackupDevice device)
        {
            this.device = device;
            this.wallpapers = new WallpaperList(this);
        }

        /// <summary>
        /// Builds the list's load task without a callback and runs it inside the current task; that
        /// nested result becomes this load's result.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            AsyncTask loadTask = this.wallpapers.GetLoadTask(null, null);
            return task.ExecuteTask(loadTask);
        }

        /// <summary>
        /// Same nesting as OnLoad, using the list's save task.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState)
        {
            AsyncTask saveTask = this.wallpapers.GetSaveTask(null, null, null);
            return task.ExecuteTask(saveTask);
        }

        #region IWallpaperSetting 成员

        public BackupDevice Device
        {
            get
            {
                return this.device;
            }
        }
        public IWallpaperList Items
        {
            get
            {
                return this.wallpapers;
            }
        }

        #endregion
    }

    class WallpaperList : ReadWriteSyncItemList<Wallpaper, IWallpaper>, IWallpaperList
    {
        WallpaperSettingManager owner;

        const string ListFileName = "Wallpaper.list";
        const string FileFolder = "Wallpapers";


        public WallpaperList(WallpaperSettingManager owner)
        {
            this.owner = owner;
        }

        #region IWallpaperList 成员

        /// <summary>
        /// A name without a directory goes into the Wallpapers folder under the card root, with
        /// invalid file-name characters replaced. For example, "sea.jpg" becomes the card root
        /// joined with Wallpapers/sea.jpg. A name that has a directory keeps its path, with invalid
        /// path characters replaced by '_'.
        /// </summary>
        IWallpaper IWallpaperList.Add(string fileName, WallpaperType category)
        {
            string saveFileName;

            if (string.IsNullOrEmpty(UnixPath.GetDirectoryName(fileName)))
            {
                saveFileName = UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, UnixPath.Combine(FileFolder, PathUtils.ReplaceFileNameInvalidChars(fileName)));
            }
            else
            {
                saveFileName = PathUtils.ReplacePathInvalidChars(fileName, '_');
            }

            Wallpaper wallpaper = new Wallpaper(owner, saveFileName, category);
            this.Add(wallpaper);
            return wallpaper;
        }

        #endregion

        /// <summary>
        /// Clears before reading and accepts each loaded item so that loading leaves no pending
        /// changes. A missing file gives an empty list.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            this.ListClear();
            WallpaperContent content = owner.Device.FileManager.LoadPList<WallpaperContent>(ListFileName);
            if (content != null)
            {
                foreach (WallpaperRecord record in content.Items)
                {
                    Wallpaper wallpaper = new Wallpaper(owner, record);
                    ListAdd(wallpaper);

                    wallpaper.AcceptChanges();
                }
            }

            return true;
        }

        /// <summary>
        /// Serializes every item's record. Changes are accepted only when the file write succeeds.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState)
        {
            WallpaperContent content = new WallpaperContent();
            content.Items = GetRecords<WallpaperRecord>();

            if (owner.Device.FileManager.SavePList(ListFileName, content))
            {
                AcceptChanges();
                return true;
            }
            return false;
        }
    }

    class Wallpaper : Media<WallpaperRecord>, IWallpaper
    {
        WallpaperSettingManager owner;

        public Wallpaper(WallpaperSettingManager owner, WallpaperRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The category parameter is stored as the record's Type; Kind is left as the record's
        /// default.
        /// </summary>
        public Wallpaper(WallpaperSettingManager owner, string fileName, WallpaperType type)
            : base(fileName)
        {
            this.owner = owner;
            this.Record.Type = type;
        }

        /// <summary>
        /// Copies Type and Kind only when the source implements IWallpaper, after the base media
        /// fields.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);

            if (source is IWallpaper)
            {
                IWallpaper w = (IWallpaper)source;

                Type = w.Type;
                Kind = w.Kind;
            }
        }

        public override FileManager FileManager
        {
            get
            {
                return owner.Device.FileManager;
            }
        }

        #region IWallpaper 成员

        public WallpaperType Type
        {
            get
            {
                return Record.Type;
            }
            set
            {
                Record.Type = value;
            }
        }

        public WallpaperKind Kind
        {
            get
            {
                return this.Record.Kind;
            }
            set
            {
                this.Record.Kind = value;
            }
        }

        #endregion
    }
}
