/*
 * Has the same fields as AppDocumentRecord plus an extra DomainName string. It derives directly
 * from ThumbnailMediaRecord, not from AppDocumentRecord, and reuses AppDocumentFileRecord for its
 * documents.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class WeChatAppDocumentRecord : ThumbnailMediaRecord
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
        public string DomainName;
        [Obfuscation]
        public AppDocumentFileRecord[] Documents;
    }
}
