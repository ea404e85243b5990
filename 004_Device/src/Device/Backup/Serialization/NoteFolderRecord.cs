/*
 * A notes folder with its id, parent id, note items and a SmartJson string, on top of
 * BaseFolderRecord's title and category.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class NoteFolderRecord : BaseFolderRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public int ParentId;
        [Obfuscation]
        public NoteItemRecord[] Items;
        [Obfuscation]
        public string SmartJson;
    }
}
