/*
 * Holds the list of backed-up applications and saves it as one plist, Apps.list, through the
 * device's FileManager. Loading rebuilds AppItem objects from the stored records and tracks the
 * highest Id, so Add can hand out the next one. Package files go in an Apps folder under the
 * storage card root. IsInstalled checks that same path in the device archive.
 */
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Misc;

namespace ZALRELIN.Device.Backup
{
    internal class AppItemList : ReadWriteSyncItemList<AppItem, IDeviceAppItem>, IAppItemList
    {
        private const string AppsListName = "Apps.list";
        private const string appsFolder = "Apps";
        private AppManager owner;
        /// <summary>
        /// Highest Id seen by OnLoad or handed out by Add. It is only ever raised.
        /// </summary>
        private int maxId;
        

        public AppItemList(AppManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Changes are accepted and the list marked fully read only when the plist write succeeds.
        /// After a failed write they stay pending.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState)
        {
            AppContent content = new AppContent();
            content.Applications = GetRecords<AppRecord>();
            bool ret = owner.Device.FileManager.SavePList(AppsListName, content);
            if (ret)
            {
                AcceptChanges();
                this.syncState = SyncState.FullRead;
            }
            return ret;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            this.ListClear();
            AppContent content = owner.Device.FileManager.LoadPList<AppContent>(AppsListName);
            if (content != null && content.Applications != null)
            {
                foreach (AppRecord item in content.Applications)
                {
                    AppItem newItem = new AppItem(owner, item);
                    if (newItem.Id > maxId) maxId = newItem.Id;
                    ListAdd(newItem);
                    newItem.AcceptChanges();
                }
            }
            return true;
        }

        #region IAppItemList 成员

        /// <summary>
        /// If the loaded ids are 3 and 7, the next added item gets Id 8.
        /// </summary>
        public IDeviceAppItem Add(string fileName)
        {
            AppItem newitem = new AppItem(owner, PackagePath(fileName));
            this.Add(newitem);
            newitem.Id = ++maxId;
            return newitem;
        }

        /// <summary>
        /// Returns false for a source that is not an IFileSystemInfo or that has an empty name.
        /// Otherwise it checks the archive for a file at the path Add would use.
        /// </summary>
        public bool IsInstalled(IFileProvider source)
        {
            IFileSystemInfo provider = source as IFileSystemInfo;
            if (provider != null)
            {
                string name = provider.Name;
                if (!string.IsNullOrEmpty(name))
                    return owner.Device.Archive.GetFileInfo(PackagePath(name)).Exists;
            }
            return false;
        }

        /// <summary>
        /// Keeps only the file name, replaces invalid characters, and places it under &lt;card
        /// root&gt;/Apps, so /tmp/Game.apk becomes &lt;card root&gt;/Apps/Game.apk.
        /// </summary>
        private string PackagePath(string fileName)
        {
            fileName = PathUtils.ReplaceFileNameInvalidChars(UnixPath.GetFileName(fileName));
            return UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, UnixPath.Combine(appsFolder, fileName));
        }

        /// <summary>
        /// Scans the whole list without stopping, so when package names repeat the last match is
        /// returned. Returns null when nothing matches.
        /// </summary>
        public IDeviceAppItem Find(string packageName)
        {
            IDeviceAppItem ret = null;
            foreach (IDeviceAppItem item in this)
            {
                if (item.PackageName == packageName)
                    ret = item;
            }
            return ret;
        }
        #endregion
    }
}
