/*
 * A message record extending MsgItemRecord with ids, a server id, the recipient's number and name,
 * and its attachments as WeChatAttachmentRecord entries, whose paths are built by that type's
 * From.
 */
using System;
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    [Obfuscation(Feature = "renaming")]
    internal class WeChatMsgRecord : MsgItemRecord
    {
        [Obfuscation(Feature = "renaming")]
        public int Id;
        [Obfuscation(Feature = "renaming")]
        public int TableId;
        [Obfuscation(Feature = "renaming")]
        public Int64 ServerId;
        [Obfuscation(Feature = "renaming")]
        public string ToNumber;
        [Obfuscation(Feature = "renaming")]
        public string ToName;
        [Obfuscation(Feature = "renaming")]
        public  WeChatAttachmentRecord[] Attachments;
    }
}
