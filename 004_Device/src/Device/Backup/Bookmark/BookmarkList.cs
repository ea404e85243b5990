/*
 * Holds the device's bookmarks, reads and writes them as the "Bookmark.list" plist through the
 * owner's device file manager, and hands out increasing ids to new bookmarks.
 */
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
	#region BookmarkList

	/// <summary>
	/// ブックマーク一覧コレクションクラス。
	/// </summary>
	class BookmarkList : ReadWriteSyncItemList<Bookmark, IBookmark>, IBookmarkList
	{
		private const string BookmarkListName = "Bookmark.list";

		private BookmarkManager owner;
		/// <summary>
		/// Highest bookmark id seen on load or handed out by Add; with loaded ids 3 and 7 it
		/// becomes 7, and the next Add gives 8.
		/// </summary>
		private int maxId;

		public BookmarkList(BookmarkManager manager)
		{
			this.owner = manager;
		}

		protected override bool OnSave(AsyncTask task, object userState)
		{
			BookmarkContent content = new BookmarkContent();

			content.Bookmarks = this.GetRecords<BookmarkRecord>();
			bool ret = this.owner.Device.FileManager.SavePList(BookmarkListName, content);
			// AcceptChanges runs only when the plist write succeeded; on failure false is returned
			// and no changes are accepted.
			if( ret )
				this.AcceptChanges();
			return ret;
		}

		protected override bool OnLoad(AsyncTask task, object userState)
		{
			this.ListClear();
			BookmarkContent content = this.owner.Device.FileManager.LoadPList<BookmarkContent>(BookmarkListName);
			// With no content the list stays empty, yet the load still reports success.
			if( content != null )
			{
				foreach( BookmarkRecord record in content.Bookmarks )
				{
					Bookmark item = new Bookmark(this.owner, record);
					if( item.Id > this.maxId )
						maxId = item.Id;
					this.ListAdd(item);
					item.AcceptChanges();
				}
			}
			return true;
		}

		#region IBookmarkList メンバ

		public IBookmark Add(string title, string url, int parentid, BookmarkType type)
		{
			Bookmark item = new Bookmark(this.owner, title, url, parentid, type);
			item.Id = ++this.maxId;
			this.Add(item);
			return item;
		}

		public IBookmark Find(int id)
		{
			foreach( IBookmark bookmark in this )
			{
				if( bookmark.Id == id )
					return bookmark;
			}
			return null;
		}
		#endregion
	}
	#endregion
}
