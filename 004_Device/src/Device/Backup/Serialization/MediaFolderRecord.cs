/*
 * Defines the folder base classes for backup: BaseFolderRecord holds a title, category and kind,
 * and MediaFolderRecord adds an id and a path.
 */
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup.Serialization
{
    // 备份与恢复的 文件夹 绝不可完全使用其他类型
    // 备份与恢复的 多媒体库 文件夹 不可使用本类型，视频、照片、音乐等类型必须继承多媒体文件夹基类
    class BaseFolderRecord : DataRecord
    {
        [Obfuscation]
        public string Title;
        [Obfuscation]
        public MediaFolderCategory Category;
        [Obfuscation]
        public MediaFolderKind Kind;
        /// <summary>
        /// XmlIgnore keeps Attributes out of the XML, so it is not written and is not restored on
        /// read.
        /// </summary>
        [XmlIgnore]
        public MediaAttributes Attributes;
    }

    // 多媒体库里 文件夹 的基类
    class MediaFolderRecord : BaseFolderRecord
    {
        [Obfuscation]
        public long Id;
        [Obfuscation]
        public string Path;
    }
}
