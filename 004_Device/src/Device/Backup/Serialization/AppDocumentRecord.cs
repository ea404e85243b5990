/*
 * Describes one app in an app-documents backup: its Id, AppId, name, sandbox name and root path,
 * and the document files stored under it, with a thumbnail inherited from ThumbnailMediaRecord.
 */
using System.Reflection;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Backup.Serialization
{
    class AppDocumentRecord : ThumbnailMediaRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string AppId;
        [Obfuscation]
        public string AppName;
        [Obfuscation]
        public string SandBoxName;
        [Obfuscation]
        public string RootPath;
        [Obfuscation]
        public AppDocumentFileRecord[] Documents;
    }
}
