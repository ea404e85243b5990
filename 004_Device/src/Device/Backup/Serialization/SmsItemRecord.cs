/*
 * One SMS item that extends MsgItemRecord with ids, an SMS type, a lock flag, a thread id, a MIME
 * type, raw payload bytes and attachment files. ThreadId ties the item to a thread by number.
 */
using System.Reflection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup.Serialization
{
    class SmsItemRecord : MsgItemRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string UID;
        [Obfuscation]
        public SmsType SmsType;
        [Obfuscation]
        public bool Locked;
        [Obfuscation]
        public int ThreadId;
        [Obfuscation]
        public string MimeType;
        [Obfuscation]
        public byte[] Payload;
        [Obfuscation]
        public SmsAttachmentRecord[] Attachments;
    }
}
