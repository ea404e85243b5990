/*
 * A favorites folder with its ids, a cover media id and a subclass, plus the items filed in it,
 * while the title and category come from BaseFolderRecord.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class FavoriteFolderRecord : BaseFolderRecord
    {
        [Obfuscation]
        public long Id;
        [Obfuscation]
        public long DefaultFolderId;
        [Obfuscation]
        public long CoverMediaId;
        [Obfuscation]
        public FavoriteSubClass SubClass;
        [Obfuscation]
        public FavoriteItemRecord[] Items;
    }
}
