/*
 * A note attachment file that adds its own Id and a ParentId.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    // 笔记附属资料等相关
    class NoteAttachmentRecord : FileMediaRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public int ParentId;
    }
}
