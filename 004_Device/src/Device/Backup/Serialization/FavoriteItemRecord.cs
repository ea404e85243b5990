/*
 * Links a favorites folder to a media entry by id, holding only FolderId and MediaId besides its
 * own Id.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class FavoriteItemRecord : DataRecord
    {
        [Obfuscation]
        public long Id;
        [Obfuscation]
        public long FolderId;
        [Obfuscation]
        public long MediaId;
    }
}
