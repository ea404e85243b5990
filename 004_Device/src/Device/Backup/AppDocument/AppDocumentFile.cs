/*
 * One file held under an app document item. Its path comes from the base FileMedia, and it reaches
 * storage through the FileManager of the device that its item's manager belongs to.
 */
namespace ZALRELIN.Device.Backup
{
	using ZALRELIN.Device;
	using ZALRELIN.Device.Backup.Serialization;
	using ZALRELIN.Device.Base;

	internal class AppDocumentFile : FileMedia<AppDocumentFileRecord>, IAppDocumentFile
	{
		private AppDocumentItem owner;

		public AppDocumentFile(AppDocumentItem owner, string fullName) : base(fullName)
		{
			this.owner = owner;
		}

		public AppDocumentFile(AppDocumentItem owner, AppDocumentFileRecord record) : base(record)
		{
			this.owner = owner;
		}

		IAppDocumentItem IAppDocumentFile.Owner
		{
			get { return owner; }
		}

		public AppDocumentItem Owner
		{
			get { return owner; }
		}

		public override FileManager FileManager
		{
			get { return this.owner.Owner.Device.FileManager; }
		}
	}
}
