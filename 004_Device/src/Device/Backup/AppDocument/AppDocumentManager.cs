/*
 * App document manager for a backup device. It owns the AppDocumentList and exposes it as Apps,
 * both through the interface and as the concrete type, and gives items access to the device. Its
 * capability members accept any file extension and report no encode parameters.
 */
namespace ZALRELIN.Device.Backup
{
	using ZALRELIN.Device;
	using ZALRELIN.Device.Backup.Serialization;
	using ZALRELIN.Device.Base;
	using ZALRELIN.Device.Misc;

	internal class AppDocumentManager : IAppDocumentManager
	{
		private BackupDevice device;
		private AppDocumentList documents;
        private static string[] supportFileExtensions = new string[] { "*" };

		public AppDocumentManager(BackupDevice device)
		{
			this.device = device;
			documents = new AppDocumentList(this);
		}
        #region IAppDocumentManager 成员

        public BackupDevice Device
		{
			get { return device; }
		}

		IAppDocumentList IAppDocumentManager.Apps
		{
			get { return documents; }
		}

		public AppDocumentList Apps
		{
			get { return documents; }
		}

        #endregion

        #region IMediaCapacitability 成员

        public string[] SupportFileExtensions
        {
            get { return supportFileExtensions; }
        }

        public IEncodeParams EncodeParams
        {
            get { return null; }
        }

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.UnLimitedEncode | MediaCapacitability.NeedAppendSuffix | MediaCapacitability.NeedConvertWP7File; }
        }

        #endregion
    }
}
