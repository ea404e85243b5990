/*
 * Builds the layered base types for file and media entries in a backup. ThumbnailMediaRecord
 * carries a thumbnail as bytes or as a path, and BaseMediaRecord adds title, media type, size,
 * times and storage medium. FileMediaRecord adds file name, extension, path and MIME type.
 * MediaRecord adds a category, and PlayableMediaRecord adds an id, a duration and artist, album,
 * genre and year fields.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup.Serialization
{
    // 备份与恢复的 文件 绝不可完全使用其他类型
    // 备份与恢复的 多媒体库 资料 不可使用本类型，视频、照片、音乐等类型必须继承多媒体基类：BaseMediaRecord
    class ThumbnailMediaRecord : DataRecord
    {
        [Obfuscation]
        public byte[] Thumbnail;
        [Obfuscation]
        public string ThumbnailPath;
    }

    class BaseMediaRecord : ThumbnailMediaRecord
    {
        [Obfuscation]
        public string Title;
        [Obfuscation]
        public MediaType MediaType;
        [Obfuscation]
        public long Size;
        [Obfuscation, DefaultValue(typeof(DateTime), "")]
        public DateTime AddedTime;
        [Obfuscation, DefaultValue(typeof(DateTime), "")]
        public DateTime ModifiedTime;
        [Obfuscation]
        public StoreMedium StoreMedium;
        /// <summary>
        /// Attributes is excluded from XML by XmlIgnore, so it is never written to or read back
        /// from a backup file.
        /// </summary>
        [XmlIgnore]
        public MediaAttributes Attributes;
    }

    class FileMediaRecord : BaseMediaRecord
    {
        [Obfuscation]
        public string FileName;
        [Obfuscation]
        public string Extension;
        [Obfuscation]
        public string Path;
        [Obfuscation]
        public string MimeType;
    }

    // 多媒体库里视频、照片、音乐等的基类
    class MediaRecord : FileMediaRecord
    {
        [Obfuscation]
        public MediaCategoryType Category;
    }

    // 多媒体库里含媒体信息的文件资源的基类,如视频、音乐等
    class PlayableMediaRecord : MediaRecord
    {
        [Obfuscation]
        public long Id;
        [Obfuscation]
        public double Duration;
        [Obfuscation]
        public string Artist;
        [Obfuscation]
        public string Album;
        [Obfuscation]
        public string Genre;
        /// <summary>
        /// With DefaultValue(0), XmlSerializer leaves Year out of the output when it is 0.
        /// </summary>
        [Obfuscation, DefaultValue(0)]
        public int Year;
    }
}
