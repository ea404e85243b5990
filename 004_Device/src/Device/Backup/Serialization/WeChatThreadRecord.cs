/*
 * A thread record extending MsgThreadRecord with head images, the StrRes and ByRes fields, and the
 * thread's messages as WeChatMsgRecord items.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    [Obfuscation(Feature = "renaming")]
    internal class WeChatThreadRecord : MsgThreadRecord
    {
        [Obfuscation(Feature = "renaming")]
        public string[] HeadImage;
        [Obfuscation(Feature = "renaming")]
        public string StrRes;
        [Obfuscation(Feature = "renaming")]
        public byte[] ByRes;
        [Obfuscation(Feature = "renaming")]
        public WeChatMsgRecord[] Items;
    }
}
