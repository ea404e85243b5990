/*
 * A plain data record, derived from DataRecord, that holds a contact's identifiers, display names,
 * description, contact type, flags and head-image list as public fields, with no logic of its own.
 */
using System;
using ZALRELIN.Device;
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    [Obfuscation( Feature = "renaming")]
    internal class WeChatContactRecord : DataRecord
    {
        [Obfuscation(Feature = "renaming")]
        public Int32 Id;
        [Obfuscation(Feature = "renaming")]
        public string UserName;
        [Obfuscation(Feature = "renaming")]
        public string WeChatId;
        [Obfuscation(Feature = "renaming")]
        public string Name;
        [Obfuscation(Feature = "renaming")]
        public string Alias;
        [Obfuscation(Feature = "renaming")]
        public string Description;
        [Obfuscation(Feature = "renaming")]
        public WechatContactType Type;
        /// <summary>
        /// An array field, so one contact can carry several head-image entries; nothing here sets
        /// or checks its length.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public string[] HeadImages;
        [Obfuscation(Feature = "renaming")]
        public int Flag;
        [Obfuscation(Feature = "renaming")]
        public int ImgStatus;
        [Obfuscation(Feature = "renaming")]
        public string EncodeName;
    }
}
