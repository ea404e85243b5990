/*
 * A playlist stored as a folder record. It holds an id, parent id, type and play order,
 * SmartCriteria and SmartInfo as raw byte arrays, added and modified times, and its items. The
 * items refer to media by id and do not hold media records.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Backup.Serialization
{
    class PlaylistRecord : BaseFolderRecord
    {
        [Obfuscation]
        public long Id;
        [Obfuscation]
        public long ParentId;
        [Obfuscation]
        public PlaylistType Type;
        [Obfuscation, DefaultValue(0)]
        public int PlayOrder;
        [Obfuscation]
        public byte[] SmartCriteria;
        [Obfuscation]
        public byte[] SmartInfo;
        [Obfuscation, DefaultValue(typeof(DateTime), "")]
        public DateTime AddedTime;
        [Obfuscation, DefaultValue(typeof(DateTime), "")]
        public DateTime ModifiedTime;
        [Obfuscation]
        public PlaylistItemRecord[] Items;
    }
}
