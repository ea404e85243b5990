using System;
using System.Drawing;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
    /// <summary>
    /// What the archive tells of the phone it was made from ("DeviceInfo.list"). Loading fails when the
    /// archive is missing; an archive without the entry is a phone about which nothing is known.
    /// </summary>
    internal class DeviceInfo : ReadSync, IDeviceInfo
    {
        private const string DeviceInfoFileName = "DeviceInfo.list";

        private readonly BackupDevice device;
        private readonly BackupBaseInfo baseInfo;
        private DeviceInfoContent content = new DeviceInfoContent();

        public DeviceInfo(BackupDevice device, BackupBaseInfo baseInfo)
        {
            this.device = device;
            this.baseInfo = baseInfo;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            if (baseInfo.Archive == null || !baseInfo.Archive.Exists)
                return false;
            content = device.FileManager.LoadPList<DeviceInfoContent>(DeviceInfoFileName) ?? new DeviceInfoContent();
            return true;
        }

        /// <summary>The platform the device is shown as: the phone's, or the backup's when unknown.</summary>
        public MobilePlatformID OSPlatform
        {
            get { return content.OSPlatform != MobilePlatformID.Unknown ? content.OSPlatform : baseInfo.OSPlatform; }
        }

        /// <summary>The platform of the phone the backup was made from, as recorded.</summary>
        public MobilePlatformID OriginalOSPlatform
        {
            get { return content.OSPlatform; }
        }

        public Version OSVersionCode
        {
            get
            {
                Version version;
                return Version.TryParse(content.OSVersionCode ?? string.Empty, out version) ? version : new Version(0, 0);
            }
        }

        public Size ScreenSize
        {
            get { return content.ScreenSize; }
        }

        public string Manufacturer
        {
            get { return string.IsNullOrEmpty(content.Manufacturer) ? baseInfo.Manufacturer : content.Manufacturer; }
        }
    }
}
