/*
 * A wallpaper media file with its own long Id, a WallpaperType and a WallpaperKind.
 */
using System;
using System.Xml.Serialization;
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class WallpaperRecord : MediaRecord
    {
        [Obfuscation]
        public long Id;
        [Obfuscation]
        public WallpaperType Type;
        [Obfuscation]
        public WallpaperKind Kind;
    }
}
