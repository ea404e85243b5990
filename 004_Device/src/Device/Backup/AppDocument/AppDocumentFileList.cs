/*
 * In-memory list of the files under one app document item. AddFile builds each file's path inside
 * the item's sandbox folder, and AppDocumentList saves the list together with its item.
 */
namespace ZALRELIN.Device.Backup
{
	using System;
	using System.IO;
	using ZALRELIN.Device;
	using ZALRELIN.Device.Backup.Serialization;
	using ZALRELIN.Device.Base;
    using ZALRELIN.Device.Misc;

    internal class AppDocumentFileList : DataItemList<AppDocumentFile, IAppDocumentFile>, IAppDocumentFileList
	{
		private AppDocumentItem owner;

		public AppDocumentFileList(AppDocumentItem owner)
		{
			this.owner = owner;
		}
		
		/// <summary>
		/// Invalid path characters are first replaced with underscores. Sandbox abc and file
		/// notes.txt then give &lt;card root&gt;/AppDocuments/abc/notes.txt.
		/// </summary>
		public IAppDocumentFile AddFile(string fileName)
		{
			fileName = UnixPath.ReplacePathInvalidChars(fileName, '_');
            string path = UnixPath.Combine(owner.Owner.Device.StorageInfos.Card.RootPath,
                UnixPath.Combine("AppDocuments", owner.SandBoxName, fileName));
			AppDocumentFile file = new AppDocumentFile(owner, path);
			Add(file);
			return file;
		}

		/// <summary>
		/// Exact, case-sensitive comparison that returns the first matching file or null.
		/// </summary>
		public IAppDocumentFile Find(string path)
		{
			foreach (IAppDocumentFile item in this)
			{
                if (string.Equals(item.Path, path))
					return item;
			}
			return null;
		}
    }

}
