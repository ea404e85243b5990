/*
 * Gives the backup device's sound and wallpaper settings. Each manager is created on first access,
 * bound to the same device, and reused after.
 */
using System;

namespace ZALRELIN.Device.Backup
{
    /// <summary>The settings kept in a backup: sounds and wallpapers.</summary>
    internal class DeviceSettingManager : IDeviceSettings
    {
        private readonly BackupDevice device;
        private SoundSettingManager sound;
        private WallpaperSettingManager wallpaper;

        public DeviceSettingManager(BackupDevice device)
        {
            this.device = device;
        }

        public ISoundSetting Sound
        {
            // Built on the first read and cached in the field, so later reads return the same
            // instance.
            get { if (sound == null) sound = new SoundSettingManager(device); return sound; }
        }

        public IWallpaperSetting Wallpaper
        {
            get { if (wallpaper == null) wallpaper = new WallpaperSettingManager(device); return wallpaper; }
        }
    }
}
