/*
 * Loads the photo favorite folders of a backup from one property list entry, through the photo
 * manager's device FileManager, and keeps them as FavoriteFolder items. Each folder keeps the
 * owning PhotoManager so it can reach that same FileManager.
 */
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
    /// <summary>The photo favorite folders ("Favorites.list"), loaded with the photos.</summary>
    internal class FavoriteFolderList : ReadSyncDataItemList<FavoriteFolder, IBaseFolder>, IFavoriteFolders
    {
        private const string FavoritesListName = "Favorites.list";

        private readonly PhotoManager owner;

        public FavoriteFolderList(PhotoManager owner)
        {
            this.owner = owner;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // A reload replaces the list; a missing or unreadable entry leaves it empty and still
            // returns true.
            ListClear();
            FavoriteContent content = owner.Device.FileManager.LoadPList<FavoriteContent>(FavoritesListName);
            if (content != null)
            {
                foreach (FavoriteFolderRecord record in content.Folders)
                {
                    FavoriteFolder folder = new FavoriteFolder(owner, record);
                    ListAdd(folder);
                    // AcceptChanges is called right after adding, so loaded folders start with no
                    // pending changes.
                    folder.AcceptChanges();
                }
            }
            return true;
        }
    }

    internal class FavoriteFolder : BaseFolder<FavoriteFolderRecord>, IBaseFolder
    {
        private readonly PhotoManager owner;

        public FavoriteFolder(PhotoManager owner, FavoriteFolderRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Resolved through owner on every read, so it follows whichever FileManager the device
        /// holds at that moment.
        /// </summary>
        protected override FileManager FileManager
        {
            get { return owner.Device.FileManager; }
        }
    }
}
