/*
 * Root of a wallpaper backup, where Items holds one WallpaperRecord per wallpaper.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class WallpaperContent
    {
        [Obfuscation]
        public WallpaperRecord[] Items;
    }
}
