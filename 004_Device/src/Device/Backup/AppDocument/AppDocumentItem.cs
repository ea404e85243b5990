/*
 * An app's document container in a backup. It keeps the app id, name, sandbox name and root path
 * in an AppDocumentRecord and owns the list of the app's files. New items and assigned items get a
 * root path under the storage card's AppDocuments folder, and a sandbox name is generated when
 * none is given. Items loaded from a record keep their stored root path.
 */
namespace ZALRELIN.Device.Backup
{
    using System;
	using ZALRELIN.Device;
	using ZALRELIN.Device.Backup.Serialization;
	using ZALRELIN.Device.Base;
    using ZALRELIN.Device.Misc;
    
    internal class AppDocumentItem : ThumbnailMedia<AppDocumentRecord>, IAppDocumentItem
	{
        private AppDocumentManager owner;
        private AppDocumentFileList docs;
		/// <summary>
		/// Must match the literal used in AppDocumentFileList.AddFile, so that files land inside
		/// RootPath.
		/// </summary>
		private const string appDocsFolder = "AppDocuments";

		public AppDocumentItem(AppDocumentManager owner, AppDocumentRecord record) : base(record)
		{
			this.owner = owner;
			docs = new AppDocumentFileList(this);
		}

		/// <summary>
		/// Used for new items. The sandbox name may be empty, in which case InitRootPath creates
		/// one.
		/// </summary>
		public AppDocumentItem(AppDocumentManager owner, string appId, string appName, string sandboxName)
		{
			this.owner = owner;
			docs = new AppDocumentFileList(this);
			Record.AppId = appId;
			Record.AppName = appName;
            Record.SandBoxName = sandboxName;
            this.InitRootPath();
		}

        /// <summary>
        /// An empty sandbox name is replaced with a new GUID in N format (32 hex digits, no
        /// hyphens) and saved in the record, so the folder name stays fixed from then on.
        /// </summary>
        private void InitRootPath()
        {
            string sandboxName = SandBoxName;
            if (string.IsNullOrEmpty(sandboxName))
            {
                sandboxName = Record.SandBoxName = Guid.NewGuid().ToString("N");
            }
            Record.RootPath = UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, appDocsFolder, sandboxName);
        }

		/// <summary>
		/// Only non-empty source values overwrite the record, so an empty AppName keeps the current
		/// one. The root path is then recomputed from the resulting sandbox name.
		/// </summary>
		public override void Assign(object source)
		{
			base.Assign(source);

			IAppDocumentItem src = source as IAppDocumentItem;
			if(src != null)
			{
				string strvalue = src.AppId;
				if(!string.IsNullOrEmpty(strvalue))
				{
					Record.AppId = strvalue;
				}

				strvalue = src.AppName;
				if(!string.IsNullOrEmpty(strvalue))
				{
					Record.AppName = strvalue;
				}

                strvalue = src.SandBoxName;
                if (!string.IsNullOrEmpty(strvalue))
                {
                    Record.SandBoxName = strvalue;
                }

                this.InitRootPath();
			}
		}

		public AppDocumentManager Owner
		{
			get { return owner; }
		}

		public override FileManager FileManager
		{
			get { return this.owner.Device.FileManager; }
		}

		public string AppId
		{
			get { return Record.AppId; }
		}

		public string AppName
		{
			get { return Record.AppName; }
		}

		public string SandBoxName
		{
			get { return Record.SandBoxName; }
		}

		public string RootPath
		{
			get { return Record.RootPath; }
		}

        #region IAppDocumentItem 成员

        IAppDocumentFileList IAppDocumentItem.Documents
        {
            get { return docs; }
        }

        public AppDocumentFileList Documents
        {
            get { return docs; }
        }

        #endregion
    }
}
