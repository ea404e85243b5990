/*
 * An attachment file for an SMS item that adds its own long Id and a string UID.
 */
using System.Reflection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup.Serialization
{
    class SmsAttachmentRecord : MsgAttachmentRecord
    {
        [Obfuscation]
        public long Id;
        [Obfuscation]
        public string UID;
    }
}
